// Stands in for the game's web backend: the leaderboard (/leaderboard/current-season: the season of the settings,
// users ranked by valor, clans by their members' valor) and the seasons' results, which /user/rewards hands out once
// a season has ended.
using System.Linq;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Backend
{
    public static class LeaderboardRoutes
    {
        public static void Register(Routes routes)
        {
            routes.User("/leaderboard/current-season", CurrentSeason);
            routes.User("/user/rewards", call =>
            {
                EndSeasons(call.Backend);
                Updates updates = call.Backend.Updates(call.User);
                foreach (PendingRewardData reward in call.User.Rewards)
                {
                    foreach (Reward gold in reward.ParsePayload().Rewards.Where(r => r.Type == "gold"))
                    {
                        updates.Gold(gold.Amount);
                    }
                }

                var answer = new PendingRewardsResponse
                {
                    Data = new PendingRewardCollection { Items = call.User.Rewards.ToArray(), InventoryUpdates = updates.ToArray() }
                };
                call.User.Rewards.Clear();
                return answer;
            });
        }

        private static Account[] Ranked(Service backend)
        {
            return backend.State.Users.Values.OrderByDescending(u => u.Data.Profile.Valor).ThenBy(u => u.UserID).ToArray();
        }

        /// <summary>
        /// The season going on (the first of the settings' seasons not ended yet, else the last one).
        /// </summary>
        private static SeasonSettings Current(Service backend)
        {
            return backend.Settings.Seasons.FirstOrDefault(s => s.End > Service.Now) ?? backend.Settings.Seasons.LastOrDefault() ?? new SeasonSettings { Name = "Season" };
        }

        private static UserProfile Entry(Service backend, Account user, int rank)
        {
            ProfileData profile = user.Data.Profile;
            ClanData clan = backend.State.Clans.TryGetValue(profile.ClanID, out ClanRecord record) ? record.Clan : null;
            return new UserProfile
            {
                rank = rank, Valor = profile.Valor, UserID = profile.UserID, ClanID = profile.ClanID, Alias = profile.Alias, LevelID = profile.LevelID,
                BadgeID = profile.BadgeID, AvatarID = profile.AvatarID, Tag = clan?.tag, TagSymbol = clan?.TagSymbol ?? 0,
                TagColor1 = clan?.TagColor1 ?? 0, TagColor2 = clan?.TagColor2 ?? 0
            };
        }

        private static object CurrentSeason(Call call)
        {
            SeasonSettings season = Current(call.Backend);
            Account[] ranked = Ranked(call.Backend);
            ClanData[] clans = call.State.Clans.Values.Select(c => call.Backend.WithMembers(c).Clan).OrderByDescending(c => c.Valor).ToArray();
            SeasonSettings previous = call.Backend.Settings.Seasons.LastOrDefault(s => s.End <= Service.Now);

            return new CurrentSeasonResponse
            {
                Data = new LeaderboardData
                {
                    Valor = call.User.Data.Profile.Valor,
                    SeasonData = new SeasonData
                    {
                        ID = season.ID, Name = season.Name, Snippet = season.Name, Description = season.Name, StartDate = season.Start, EndDate = season.End,
                        MinValor = season.MinValor, PreviousWinners = previous != null ? ranked.Take(3).Select((u, i) => Entry(call.Backend, u, i + 1)).ToArray() : new UserProfile[0]
                    },
                    Users = ranked.Select((u, i) => Entry(call.Backend, u, i + 1)).ToArray(),
                    Clans = clans.Select((c, i) => new ClanProfile
                    {
                        rank = i + 1, Valor = c.Valor, ClanID = c.ClanID, Name = c.Name, MemberAmount = c.MemberAmount, Tag = c.tag,
                        TagSymbol = c.TagSymbol, TagColor1 = c.TagColor1, TagColor2 = c.TagColor2
                    }).ToArray()
                }
            };
        }

        /// <summary>
        /// Pays out each season that has ended: every user at or above its minimum valor gets the season's result
        /// (rank, valor, the gold reward) as a pending reward.
        /// </summary>
        public static void EndSeasons(Service backend)
        {
            foreach (SeasonSettings season in backend.Settings.Seasons.Where(s => s.End <= Service.Now && !backend.State.EndedSeasons.Contains(s.ID)))
            {
                backend.State.EndedSeasons.Add(season.ID);
                Account[] ranked = Ranked(backend);
                for (int i = 0; i < ranked.Length; i++)
                {
                    ProfileData profile = ranked[i].Data.Profile;
                    if (profile.Valor < season.MinValor)
                    {
                        continue;
                    }

                    var result = new PendingRewardPayload
                    {
                        Type = "season", SeasonID = season.ID, SeasonName = season.Name, Valor = profile.Valor, Ranking = "#" + (i + 1),
                        Rewards = new[] { new Reward { Type = "gold", Amount = season.RewardGold } }
                    };
                    ranked[i].Rewards.Add(new PendingRewardData { ID = backend.State.NextMessageID++, Payload = JsonConvert.SerializeObject(result) });
                }

                System.Console.WriteLine("  season {0} ended: results for {1} users", season.ID, ranked.Length);
            }
        }
    }
}
