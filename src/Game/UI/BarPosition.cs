namespace Game.UI
{
    /// <summary>
    /// Navigation bar groups, by the tag of the bar item whose parent is the group.
    /// </summary>
    public enum BarPosition
    {
        LeftMain = 1,
        Middle = 2,
        RightMain = 5,
    }
}
