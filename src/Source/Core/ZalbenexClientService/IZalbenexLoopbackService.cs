using Source.Core.NeonService;

namespace Source.Core.ZalbenexClientService
{
	/// <summary>
	/// The game server run inside the client for offline matches, and the connect tokens to join it.
	/// </summary>
	public interface IZalbenexLoopbackService
	{
		void Start();

		byte[] GetConnectToken(int roomID = -1);
		byte[] GetConnectToken(string addressv4, string addressv6, int port, int timeout = 10, int roomID = -1);
		byte[] GetConnectToken(string addressV4, string addressV6, int port, CustomGameParameters customGameParams, int timeout = 10);
	}
}
