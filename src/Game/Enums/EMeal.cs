namespace Game
{
	/// <summary>
	/// Kind of meal on the map; the numbers are the server's meal boost ids.
	/// </summary>
	public enum EMeal
	{
		Energy = 0,
		Mass,
		Magnet,
		Spikes,
		Shield,
		Stealth,
	}
}
