// Stands in for the game's web backend: its database. Users (each with the client's UserData shape), the device
// and MIDATOR logins that map to them, clans and seasons; kept in memory and, when a file is named, as JSON there.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Backend
{
    public sealed class BackendState
    {
        public int NextUserID = 1;
        public int NextClanID = 1;
        public int NextMessageID = 1;
        public int NextServerID = 1;
        public int NextRoomID = 1;

        /// <summary>
        /// The game servers that authenticated (their tokens), and the rooms they run.
        /// </summary>
        public Dictionary<int, string> Servers = new Dictionary<int, string>();
        public Dictionary<int, RoomRecord> Rooms = new Dictionary<int, RoomRecord>();

        /// <summary>
        /// The room of each user whom a game server approved and has not disconnected (0 while it names none: a new
        /// custom game's, until the room of its host is created).
        /// </summary>
        public Dictionary<int, int> UserRooms = new Dictionary<int, int>();

        /// <summary>
        /// The guest account of each device ("device_type:device_id").
        /// </summary>
        public Dictionary<string, int> Devices = new Dictionary<string, int>();

        /// <summary>
        /// MIDATOR accounts by their id (the email they were registered with).
        /// </summary>
        public Dictionary<string, MidatorAccount> Midator = new Dictionary<string, MidatorAccount>();

        public Dictionary<int, Account> Users = new Dictionary<int, Account>();

        public Dictionary<int, ClanRecord> Clans = new Dictionary<int, ClanRecord>();

        /// <summary>
        /// The seasons that have ended and were paid out (their ids).
        /// </summary>
        public List<int> EndedSeasons = new List<int>();

        public static BackendState Load(string file)
        {
            if (file != null && File.Exists(file))
            {
                return JsonConvert.DeserializeObject<BackendState>(File.ReadAllText(file));
            }

            return new BackendState();
        }

        public void Save(string file)
        {
            if (file != null)
            {
                File.WriteAllText(file, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }
    }

    public sealed class Account
    {
        public int UserID;
        public string Token;
        public string MidatorID;

        /// <summary>
        /// The user's own data (profile, inventory, loadouts, progress); friends, clan and inbox are filled when sent.
        /// </summary>
        public UserData Data;

        public List<int> Friends = new List<int>();
        public List<InboxData> Inbox = new List<InboxData>();

        /// <summary>
        /// Rewards not collected yet (a season's results), as /user/rewards hands them out.
        /// </summary>
        public List<PendingRewardData> Rewards = new List<PendingRewardData>();

        public bool ChromaCollected;
    }

    public sealed class MidatorAccount
    {
        public string ID;
        public int UserID;
        public string Code;
        public List<string> Tokens = new List<string>();
    }

    public sealed class RoomRecord
    {
        public int ServerID;
        public string Code;
        public int PlaylistID;
        public int GameModeID;
        public int MapID;
        public int HostID;
        public int MaxPlayers;
        public bool IsPrivate;
        public bool IsCustom;
        public int Humans;
        public int State;
    }

    public sealed class ClanRecord
    {
        public ClanData Clan;

        /// <summary>
        /// Users who asked to join, and users the clan invited.
        /// </summary>
        public List<int> Requests = new List<int>();
        public List<int> Invites = new List<int>();
    }
}
