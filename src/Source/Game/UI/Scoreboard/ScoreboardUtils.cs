/*
 * Stateless helpers shared by scoreboard code: pick a row background colour from team membership,
 * resolve a player's badge sprite through the data service, and map a team flag value to a list
 * index.
 */
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.Objects.Players.Client;
using UnityEngine;

namespace Source.Game.UI.Scoreboard
{
    public static class ScoreboardUtils
    {
        public static void SetTeamColor(CustomColors customColors, ScoreboardEntryView element, bool isTeamBased, NorviRio.Core.GameTeam team, NorviRio.Core.GameTeam localPlayerTeam)
        {
            Color color;
            if (isTeamBased)
            {
                // In team modes, the local player's team uses the first team colour and every
                // other team uses the second, so an opponent's rows always get ScoreboardTeam2
                // even when there are more than two teams.
                if (team == localPlayerTeam)
                {
                    color = customColors.ScoreboardTeam1;
                }
                else
                {
                    color = customColors.ScoreboardTeam2;
                }
            }
            else
            {
                // The colour is computed even for a null element but is only applied when the
                // element exists.
                color = customColors.DarkGrey;
            }

            if (element != null)
            {
                element.BackgroundColor = color;
            }
        }

        public static Sprite GetBadge(IDataService dataService, IBadgeAtlas badgeAtlas, PlayerFacade facade)
        {
            Sprite result = null;
            if (facade != null && dataService != null)
            {
                // The badge record is fetched by ID first, and the sprite comes from that record's
                // Asset; a missing facade, data service or record gives null.
                var badge = dataService.GetBadge(facade.BadgeID);
                if (badge != null)
                {
                    result = badgeAtlas.GetSprite(badge.Asset);
                }
            }
            return result;
        }

        /// <summary>
        /// Tests the team flags in the order A, B, C, D and returns the first match, so a value
        /// with both B and C set gives 1. A value with no flags set also gives 0, the same as team
        /// A.
        /// </summary>
        public static int GetScoreboardListIndex(NorviRio.Core.GameTeam team)
        {
            int index = 0;
            if ((team & NorviRio.Core.GameTeam.A) > 0)
            {
                index = 0;
            }
            else if ((team & NorviRio.Core.GameTeam.B) > 0)
            {
                index = 1;
            }
            else if ((team & NorviRio.Core.GameTeam.C) > 0)
            {
                index = 2;
            }
            else if ((team & NorviRio.Core.GameTeam.D) > 0)
            {
                index = 3;
            }
            return index;
        }
    }
}
