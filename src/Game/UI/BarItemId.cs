namespace Game.UI
{
    /// <summary>
    /// Tags of the navigation bar items (UIBarItem.Tag).
    /// </summary>
    public static class BarItemId
    {
        public const int BACK = 1;
        public const int MONEY = 2;
        public const int RATING = 3;
        public const int SHOP = 4;
        public const int SETTINGS = 5;
        public const int QUEST = 6;
    }
}
