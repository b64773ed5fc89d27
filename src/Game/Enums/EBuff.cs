namespace Game
{
	/// <summary>
	/// Buff a player carries; the numbers are the server's boost ids.
	/// </summary>
	public enum EBuff
	{
		None = 0,
		Mass,
		Magnet,
		Spikes,
		Shield,
		Stealth,
	}
}
