namespace NorviRio.Server
{
	/// <summary>
	/// Whether a client can be added to a room.
	/// </summary>
	public enum RequestJoinError
	{
		None,
		RoomFull,
		RoomClosed,
	}
}
