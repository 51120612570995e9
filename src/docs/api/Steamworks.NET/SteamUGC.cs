using System.Runtime.InteropServices;

namespace Steamworks {
	public enum AudioPlayback_Status {
		AudioPlayback_Undefined = 0,
		AudioPlayback_Playing = 1,
		AudioPlayback_Paused = 2,
		AudioPlayback_Idle = 3,
	};
	public enum EBroadcastUploadResult {
		k_EBroadcastUploadResult_None = 0,  // broadcast state unknown
		k_EBroadcastUploadResult_OK = 1,  // broadcast was good, no problems
		k_EBroadcastUploadResult_InitFailed = 2,  // broadcast init failed
		k_EBroadcastUploadResult_FrameFailed = 3,  // broadcast frame upload failed
		k_EBroadcastUploadResult_TimeOut = 4,  // broadcast upload timed out
		k_EBroadcastUploadResult_BandwidthExceeded = 5,  // broadcast send too much data
		k_EBroadcastUploadResult_LowFPS = 6,  // broadcast FPS too low
		k_EBroadcastUploadResult_MissingKeyFrames = 7,  // broadcast sending not enough key frames
		k_EBroadcastUploadResult_NoConnection = 8,  // broadcast client failed to connect to relay
		k_EBroadcastUploadResult_RelayFailed = 9,  // relay dropped the upload
		k_EBroadcastUploadResult_ServerShutDown = 10,  // game server connection failure
		k_EBroadcastUploadResult_ContentTooSmall = 11,  // The content being uploaded is too small. Stream cannot proceed
	};
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(334)]
	public struct AvatarImageLoaded_t {
		public const int k_iCallback = 334;
		public CSteamID m_steamID; // steamid the avatar has been loaded for
		public int m_iImage; // the image index of the now loaded image
		public int m_iWide; // width of the loaded image
		public int m_iTall; // height of the loaded image
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(4604)]
	public struct BroadcastUploadStart_t {
		public const int k_iCallback = 4604;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(4605)]
	public struct BroadcastUploadStop_t {
		public const int k_iCallback = 4605;
		public EBroadcastUploadResult m_eResult;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct CallbackMsg_t {
		public int m_hSteamUser;		// Specific user to whom this callback applies.
		public int m_iCallback;			// Callback identifier.  (Corresponds to the k_iCallback enum in the callback structure.)
		public System.IntPtr m_pubParam;        // Points to the callback structure
		public int m_cubParam;			// Size of the data pointed to by m_pubParam
	}
}


#pragma warning restore 1591
