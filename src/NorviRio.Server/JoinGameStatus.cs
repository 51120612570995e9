namespace NorviRio.Server
{
	/// <summary>
	/// Why a join request was refused (sent as a byte in MsgJoinRequestResponse).
	/// </summary>
	public enum JoinGameStatus : byte
	{
		Approved,
		RoomFull,
		AlreadyJoined,
		GameOver,
		RoomClosed,
	}
}
