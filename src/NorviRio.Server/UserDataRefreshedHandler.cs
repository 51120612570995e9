namespace NorviRio.Server
{
	/// <summary>
	/// Called when the users of a room have been refreshed from the platform.
	/// </summary>
	public delegate void UserDataRefreshedHandler(bool success);
}
