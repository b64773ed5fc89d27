namespace Game
{
	/// <summary>
	/// Touch steering scheme; stored by number in the player's settings.
	/// </summary>
	public enum EControlsMode
	{
		SplitScreen,
		Swipe,
		MultiTouch,
	}
}
