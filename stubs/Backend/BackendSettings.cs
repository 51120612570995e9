// Stands in for the game's web backend: its configuration (what a new account starts with, the seasons), read
// from BackendSettings.json next to the program or the file given with --settings.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Backend
{
    public sealed class BackendSettings
    {
        public NewAccountSettings NewAccount = new NewAccountSettings();
        public List<SeasonSettings> Seasons = new List<SeasonSettings>();
        public GameServerSettings GameServer = new GameServerSettings();

        public static BackendSettings Load(string file)
        {
            return File.Exists(file) ? JsonConvert.DeserializeObject<BackendSettings>(File.ReadAllText(file)) : new BackendSettings();
        }
    }

    public sealed class NewAccountSettings
    {
        public int Gold;
        public int Paragon;
        public int Valor;
        public int PrimaryID;
        public int SecondaryID;
        public int AvatarID;
        public int PerkID;
        public int BadgeID;
        public int BountyPackID;
        public int BountySlots;
        public int[] WeaponIDs = new int[0];
        public int[] AvatarIDs = new int[0];
        public int[] PerkIDs = new int[0];
        public int[] BadgeIDs = new int[0];
        public int DirectiveMinutes;
        public int DirectiveSkipMinutes;
        public int ChromaWeaponID;

        /// <summary>
        /// The challenges and directives a new account has, with their progress (the client's shapes).
        /// </summary>
        public UserChallengeData[] Challenges = new UserChallengeData[0];
        public AssignedDirectiveData[] Directives = new AssignedDirectiveData[0];
    }

    /// <summary>
    /// The dedicated game server: the key it authenticates with, where clients reach it, and the protocol and private
    /// key of its connect tokens (the same values as in the server's own settings).
    /// </summary>
    public sealed class GameServerSettings
    {
        public string ServerKey;
        public string IPv4;
        public string IPv6;
        public int Port;
        public ulong ProtocolID;
        public string PrivateKey;
        public int TokenTimeoutSeconds;
    }

    public sealed class SeasonSettings
    {
        public int ID;
        public string Name;
        public long Start;
        public long End;
        public int MinValor;
        public int RewardGold;
    }
}
