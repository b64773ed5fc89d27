namespace Game
{
	/// <summary>
	/// Transport a game server packet came by.
	/// </summary>
	public enum EPacketType
	{
		Tcp,
		Udp,
	}
}
