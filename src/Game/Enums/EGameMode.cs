namespace Game
{
	/// <summary>
	/// Match mode; the game has no mode to choose yet.
	/// </summary>
	public enum EGameMode
	{
	}
}
