using System.Runtime.InteropServices;

namespace Steamworks {
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(3414)]
	public struct AddAppDependencyResult_t {
		public const int k_iCallback = 3414;
		public EResult m_eResult;
		///<summary>
		/// published file id that is being added as a dependency
		///</summary>
		public PublishedFileId_t m_nPublishedFileId;
		///<summary>
		/// The app id the dependency is being added to
		///</summary>
		public AppId_t m_nAppID;    //The Application that is being Updated with a new Dependency.
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(3412)]
	public struct AddUGCDependencyResult_t {
		public const int k_iCallback = 3412;
		public EResult m_eResult;
		///<summary>
		/// The collection that is getting the child added to it
		///</summary>
		public PublishedFileId_t m_nPublishedFileId;
		///<summary>
		/// The item being added to the collection
		///</summary>
		public PublishedFileId_t m_nChildPublishedFileId;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(1021)]
	public struct AppProofOfPurchaseKeyResponse_t {
		public const int k_iCallback = 1021;
		public EResult m_eResult;
		public uint m_nAppID;
		public uint m_cchKeyLength;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 240)]
		public string m_rgchKey;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(210)]
	public struct AssociateWithClanResult_t {
		public const int k_iCallback = 210;
		public EResult m_eResult;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(705)]
	public struct CheckFileSignature_t {
		public const int k_iCallback = 705;
		public ECheckFileSignature m_eCheckFileSignature;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[CallbackIdentity(335)]
	public struct ClanOfficerListResponse_t {
		public const int k_iCallback = 335;
		public CSteamID m_steamIDClan;
		public int m_cOfficers;
		public byte m_bSuccess;
	}
}
