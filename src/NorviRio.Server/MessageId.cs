using NorviRio.Core;

namespace NorviRio.Server
{
	/// <summary>
	/// Ids of the messages the server names for its traffic log (the same ids the client uses).
	/// </summary>
	public enum MessageId : ushort
	{
		PlayerInput = Neon.Core.BuiltInMessageTypes.PlayerInput,
		Chat = MsgType.MsgPlayerChat,
		ChatFilter = MsgType.MsgPlayerChatWindowToggled,
	}
}
