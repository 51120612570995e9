/*
 * Plain data containers for the scoreboard. MatchStats holds the layout and a list of teams, and
 * each team holds its players.
 */
using Source.Game.UI.Scoreboard;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Gameplay
{
    public class MatchStats
    {
        public bool                         IsInitialized;
        public ScoreboardViewLayout      Layout;
        public List<MatchTeamStats>         Teams;

        public MatchStats()
        {
            Teams = new List<MatchTeamStats>();
        }

        /// <summary>
        /// Clear empties the existing Teams list instead of replacing it, so code holding that list
        /// sees it empty. Layout goes back to FreeForAll.
        /// </summary>
        public void Clear()
        {
            IsInitialized = false;
            Layout = ScoreboardViewLayout.FreeForAll;
            Teams.Clear();
        }
    }

    public class MatchTeamStats
    {
        public int ListIndex;
        public Color Color;
        public string Title;
        /// <summary>
        /// The team score is stored as display text, while MatchPlayerStats.Score is an int.
        /// </summary>
        public string Score;
        public List<MatchPlayerStats>   Players;

        public MatchTeamStats()
        {
            Players = new List<MatchPlayerStats>();
        }
    }

    public class MatchPlayerStats
    {
        public int Index;
        public int BadgeID;
        public int Rank;
        public Color BackgroundColor;
        public Color TextColor;
        public string Name;
        public int Level;
        public int Score;
        public int Kills;
        public int Deaths;
        public int Assists;
        public string ClanName;
        public int ClanTagSymbol;
        public int ClanTagColor1;
        public int ClanTagColor2;
    }
}
