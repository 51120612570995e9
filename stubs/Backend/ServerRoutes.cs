// Stands in for the game's web backend: the endpoints of the dedicated game servers (/server/*). A server
// authenticates with the key of the settings and gets a server token; it checks its players' user tokens (the ones
// /account/access issued) and reports its rooms, which get ids and room codes (that /game/join by code uses), and
// its players' rounds, which it applies to the users.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;

namespace Backend
{
    public static class ServerRoutes
    {
        private const int ValorWon = 25;
        private const int ValorLost = 15;

        public static void Register(Routes routes)
        {
            routes.Open("/server/authenticate", call =>
            {
                if ((string)call.Data["server_key"] != call.Backend.Settings.GameServer.ServerKey)
                {
                    throw new Refusal(401, 401, "Invalid server key");
                }

                int serverID = call.State.NextServerID++;
                call.State.Servers[serverID] = call.Backend.NewToken();
                Console.WriteLine("  game server {0} authenticated (version {1})", serverID, call.Data["game_version"]);
                return new ServerAuthenticateResponse { Data = new ServerAuthenticateData { ServerID = serverID, ServerToken = call.State.Servers[serverID] } };
            });
            routes.Open("/server/users/authenticate", call =>
            {
                Server(call);
                var users = new List<ServerUserData>();
                foreach (JToken entry in call.Body["data"] ?? new JArray())
                {
                    Account user;
                    try
                    {
                        user = call.Backend.Authenticate(entry["auth"]);
                    }
                    catch (Refusal)
                    {
                        Console.WriteLine("  user {0} refused: invalid user token", entry["auth"]?["user_id"]);
                        continue;
                    }

                    users.Add(ServerData(call, user));
                    Console.WriteLine("  user {0} ({1}) approved for room {2}", user.UserID, user.Data.Profile.Alias, entry["room_id"]);
                    call.Backend.Push.Play(user.UserID, (int)entry["room_id"]);
                }

                return new ServerAuthenticateUsersResponse { Data = users };
            });
            routes.Open("/server/users/disconnect", call =>
            {
                Server(call);
                int[] userIDs = call.Body["data"]?.ToObject<int[]>() ?? new int[0];
                Console.WriteLine("  users disconnected: {0}", string.Join(", ", userIDs));
                foreach (int userID in userIDs)
                {
                    call.Backend.Push.Play(userID, null);
                }

                return new Response();
            });
            routes.Open("/server/users/results", Results);
            routes.Open("/server/rooms/create", CreateRooms);
            routes.Open("/server/rooms/update", call =>
            {
                Server(call);
                JToken data = call.Body["data"];
                RoomRecord room = Room(call, (int)data["room_id"]);
                room.GameModeID = (int)data["game_mode_id"];
                room.MapID = (int)data["map_id"];
                room.Humans = (int)data["human_count"];
                room.State = (int)data["state"];
                return new Response();
            });
            routes.Open("/server/rooms/destroy", call =>
            {
                Server(call);
                foreach (JToken entry in call.Body["data"] ?? new JArray())
                {
                    call.State.Rooms.Remove((int)entry["room_id"]);
                    Console.WriteLine("  room {0} destroyed", entry["room_id"]);
                    ExpireInvites(call, (int)entry["room_id"]);
                }

                return new Response();
            });
        }

        /// <summary>
        /// The server that the request's "auth" (server_id, server_token) names.
        /// </summary>
        private static int Server(Call call)
        {
            JToken auth = call.Body["auth"];
            int serverID = (int?)auth?["server_id"] ?? 0;
            if (!call.State.Servers.TryGetValue(serverID, out string token) || token != (string)auth["server_token"])
            {
                throw new Refusal(401, 401, "Invalid server token");
            }

            return serverID;
        }

        /// <summary>
        /// The game invites to a room that is gone leave the inbox, and their users hear that they expired.
        /// </summary>
        private static void ExpireInvites(Call call, int roomID)
        {
            foreach (Account user in call.State.Users.Values)
            {
                if (user.Inbox.RemoveAll(m => m.Type == InviteType.GameInviteReceived && m.Presence != null && m.Presence.RoomID == roomID) > 0)
                {
                    call.Backend.Push.Send(user.UserID, InviteType.GameInviteExpired, new GameInviteExpiredData { RoomID = roomID });
                }
            }
        }

        public static RoomRecord Room(Call call, int roomID)
        {
            if (!call.State.Rooms.TryGetValue(roomID, out RoomRecord room))
            {
                throw new Refusal(200, 404, "No room " + roomID);
            }

            return room;
        }

        private static object CreateRooms(Call call)
        {
            int serverID = Server(call);
            var created = new List<ServerRoomInfo>();
            foreach (JToken entry in call.Body["data"] ?? new JArray())
            {
                var info = entry.ToObject<ServerCreateRoomInfo>();
                int roomID = call.State.NextRoomID++;
                var room = new RoomRecord
                {
                    ServerID = serverID, Code = (10000 + roomID).ToString(), PlaylistID = info.PlaylistID, GameModeID = info.GameModeID, MapID = info.MapID,
                    HostID = info.HostID, MaxPlayers = info.MaxPlayers, IsPrivate = info.IsPrivate, IsCustom = info.IsCustom
                };
                call.State.Rooms[roomID] = room;
                Console.WriteLine("  room {0} (code {1}) of server {2}: playlist {3}, mode {4}, map {5}", roomID, room.Code, serverID, info.PlaylistID, info.GameModeID, info.MapID);
                if (call.State.UserRooms.ContainsKey(info.HostID))
                {
                    // The new custom game's host, approved before its room was created
                    call.Backend.Push.Play(info.HostID, roomID);
                }

                created.Add(new ServerRoomInfo
                {
                    RoomID = roomID, RoomName = info.RoomName, RoomCode = room.Code, PlaylistID = info.PlaylistID, GameModeID = info.GameModeID,
                    MapID = info.MapID, HostID = info.HostID, MinPlayers = info.MinPlayers, MaxPlayers = info.MaxPlayers, MaxSpectators = info.MaxSpectators,
                    IsPrivate = info.IsPrivate ? 1 : 0, IsCustom = info.IsCustom ? 1 : 0, AllowSpectators = info.AllowSpectators
                });
            }

            return new ServerCreateRoomsResponse { Data = created };
        }

        /// <summary>
        /// Each user's round, applied as the profile's fields name it: the score to the XP (with the level of the catalog's
        /// levels that the XP reaches), valor in a ranked playlist's round (won or lost), the totals, bests and averages, the
        /// round's K/D as the newest of kd_round1..5, the win/loss history (newest first), the seconds played to the total time,
        /// each directive's progress in the round to the user's active directive of that id (completed once it reaches the
        /// catalog's amount for its difficulty), each challenge's progress by what it counts (its asset names the round's field:
        /// challenge_kills, challenge_assists), the round's medals to the user's medals (the most earned the top medal), the kills
        /// to the user's weapons that made them (the one with the most kills the top weapon), each kill's score (the playlist's
        /// room config's xp_base) to the XP of the weapon's type (with the level of its weapon_goals that the XP reaches), and
        /// a bounty won: a box of the bounty's pack (the full box's) in the first empty slot. Answers each user's valor change and
        /// inventory updates.
        /// </summary>
        private static object Results(Call call)
        {
            Server(call);
            var rewards = new List<ServerUserRewardData>();
            foreach (JToken entry in call.Body["data"] ?? new JArray())
            {
                var result = entry.ToObject<ServerUserResultInfo>();
                Account user = call.Backend.User(result.UserID);
                ProfileData profile = user.Data.Profile;
                Updates updates = call.Backend.Updates(user);
                int valor = profile.Valor;
                int games = profile.TotalGames + 1;
                float kd = result.Deaths == 0 ? result.Kills : result.Kills / (float)result.Deaths;

                int xp = profile.XP + result.Score;
                updates.Set("profile.xp", xp)
                    .Set("profile.level_id", call.Backend.Catalog.All("levels").Where(l => (int)l["xp_required"] <= xp).Max(l => (int)l["id"]));
                JObject playlist = call.Backend.Catalog.Find("playlists", result.PlaylistID);
                if (playlist != null && (bool)playlist["is_ranked"] && !result.Tie)
                {
                    updates.Set("profile.valor", Math.Max(0, valor + (result.Won ? ValorWon : -ValorLost)));
                }

                updates.Set("profile.total_games", games)
                    .Set("profile.total_time", profile.TotalTime + result.TimePlayed)
                    .Set("profile.total_score", profile.TotalScore + result.Score)
                    .Set("profile.total_wins", profile.TotalWins + (result.Won ? 1 : 0))
                    .Set("profile.total_losses", profile.TotalLosses + (!result.Won && !result.Tie ? 1 : 0))
                    .Set("profile.total_ties", profile.TotalTies + (result.Tie ? 1 : 0))
                    .Set("profile.winloss_history", (result.Tie ? "T" : result.Won ? "W" : "L") + profile.WinLossHistory)
                    .Set("profile.total_kills", profile.TotalKills + result.Kills)
                    .Set("profile.total_deaths", profile.TotalDeaths + result.Deaths)
                    .Set("profile.total_suicides", profile.TotalSuicides + result.Suicides)
                    .Set("profile.total_assists", profile.TotalAssists + result.Assists)
                    .Set("profile.total_medals", profile.TotalMedals + result.Medals)
                    .Set("profile.best_score", Math.Max(profile.BestScore, result.Score))
                    .Set("profile.best_kills", Math.Max(profile.BestKills, result.Kills))
                    .Set("profile.best_deaths", Math.Max(profile.BestDeaths, result.Deaths))
                    .Set("profile.best_suicides", Math.Max(profile.BestSuicides, result.Suicides))
                    .Set("profile.best_assists", Math.Max(profile.BestAssists, result.Assists))
                    .Set("profile.best_medals", Math.Max(profile.BestMedals, result.Medals))
                    .Set("profile.best_killstreak", Math.Max(profile.BestKillStreak, result.BestKillStreak))
                    .Set("profile.best_kdratio", Math.Max(profile.BestKDRatio, kd))
                    .Set("profile.best_accuracy", Math.Max(profile.BestAccuracy, result.Accuracy))
                    .Set("profile.avg_score", profile.TotalScore / (float)games)
                    .Set("profile.avg_kills", profile.TotalKills / (float)games)
                    .Set("profile.avg_deaths", profile.TotalDeaths / (float)games)
                    .Set("profile.avg_medals", profile.TotalMedals / (float)games)
                    .Set("profile.avg_killstreak", (profile.AverageKillStreak * (games - 1) + result.BestKillStreak) / games)
                    .Set("profile.avg_accuracy", (profile.AverageAccuracy * (games - 1) + result.Accuracy) / games)
                    .Set("profile.kd_round5", profile.KillDeathRound4)
                    .Set("profile.kd_round4", profile.KillDeathRound3)
                    .Set("profile.kd_round3", profile.KillDeathRound2)
                    .Set("profile.kd_round2", profile.KillDeathRound1)
                    .Set("profile.kd_round1", kd);

                foreach (AssignedDirectiveData progress in result.Directives.Where(d => d.ProgressAmount > 0))
                {
                    AssignedDirectiveData directive = user.Data.Directives.FirstOrDefault(d => d.ID == progress.ID && d.IsActive);
                    if (directive != null)
                    {
                        string path = "directives(" + directive.ID + ")";
                        updates.Set(path + ".progress_amount", directive.ProgressAmount + progress.ProgressAmount)
                            .Set(path + ".completed", directive.ProgressAmount >= call.Backend.DirectiveGoal(directive));
                    }
                }

                foreach (UserChallengeData challenge in user.Data.Challenges)
                {
                    string counts = ((string)call.Backend.Catalog.Get("challenges", challenge.ID)["asset"]).Substring("challenge_".Length);
                    updates.Set("challenges(" + challenge.ID + ").progress_amount", challenge.ProgressAmount + ((int?)entry[counts] ?? 0));
                }

                foreach (UserMedalData earned in result.MedalAmounts)
                {
                    updates.Set("medals(" + earned.ID + ").amount", (user.Data.Medals.FirstOrDefault(m => m.ID == earned.ID)?.Amount ?? 0) + earned.Amount);
                }

                if (result.MedalAmounts.Length > 0)
                {
                    updates.Set("profile.top_medal", user.Data.Medals.OrderByDescending(m => m.Amount).First().ID);
                }

                int xpPerKill = playlist != null ? (int)call.Backend.Catalog.Get("room_configs", (int)playlist["config_id"])["xp_base"] : 0;
                foreach (PlayerWeaponData kills in result.WeaponKills)
                {
                    PlayerWeaponData weapon = user.Data.Weapons.FirstOrDefault(w => w.ID == kills.ID);
                    if (weapon != null)
                    {
                        updates.Set("weapons(" + weapon.ID + ").weapon_kills", weapon.WeaponKills + kills.WeaponKills)
                            .WeaponXP((int)call.Backend.Catalog.Get("weapons", weapon.ID)["weapon_type_id"], kills.WeaponKills * xpPerKill);
                    }
                }

                PlayerWeaponData top = user.Data.Weapons.OrderByDescending(w => w.WeaponKills).FirstOrDefault();
                if (top != null && top.WeaponKills > profile.TopWeaponKills)
                {
                    updates.Set("profile.top_weapon", top.ID).Set("profile.top_weapon_kills", top.WeaponKills);
                }

                BountySlot box = user.Data.BountySlots.FirstOrDefault(s => s.IsFull);
                BountySlot empty = user.Data.BountySlots.FirstOrDefault(s => !s.IsFull);
                if (result.KilledBounty && empty != null)
                {
                    updates.Set("bounty_slots(" + empty.SlotID + ").is_full", true)
                        .Set("bounty_slots(" + empty.SlotID + ").pack_id", box != null ? box.PackID : call.Backend.Settings.NewAccount.BountyPackID);
                }

                rewards.Add(new ServerUserRewardData { UserID = user.UserID, ValorDelta = profile.Valor - valor, InventoryUpdates = updates.ToArray() });
                Console.WriteLine("  user {0} played a round of playlist {1}: score {2}, {3} kills, valor {4:+0;-0;+0}", user.UserID, result.PlaylistID, result.Score, result.Kills, profile.Valor - valor);
            }

            return new ServerUserResultsResponse { Data = rewards };
        }

        /// <summary>
        /// A player's data as the game server reads it: the profile (the admin flag too), the clan, the loadouts, a bounty box waiting, the
        /// active directives.
        /// </summary>
        private static ServerUserData ServerData(Call call, Account user)
        {
            ProfileData profile = user.Data.Profile;
            BountySlot box = user.Data.BountySlots.FirstOrDefault(s => s.IsFull);
            return new ServerUserData
            {
                IsAdmin = profile.IsAdmin ? 1 : 0, UserID = user.UserID, Alias = profile.Alias, LevelID = profile.LevelID, XP = profile.XP, Valor = profile.Valor, BadgeID = profile.BadgeID,
                AvatarID = profile.AvatarID, PerkID = profile.PerkID,
                Clan = call.State.Clans.TryGetValue(profile.ClanID, out ClanRecord clan) ? clan.Clan : null,
                HasBounty = box != null,
                BountyRarity = box != null ? box.PackID : 0,
                BountyTime = box != null ? box.ReadyBy : 0,
                DirectiveIDs = user.Data.Directives.Where(d => d.IsActive).Select(d => d.ID).ToArray(),
                Loadout = user.Data.Loadouts.Select(l => new UserLoadoutData { ID = l.ID, PrimaryID = l.PrimaryID, SecondaryID = l.SecondaryID }).ToList()
            };
        }
    }
}
