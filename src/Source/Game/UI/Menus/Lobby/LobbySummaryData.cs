/*
 * Plain data for a lobby summary: match result text, mode icon, mode and map names, five stat
 * boxes of one shape, plus gold, deaths, assists and accuracy.
 */
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{

    /// <summary>
    /// Round, previous career and career values, all floats, plus a NewBest flag.
    /// </summary>
    public struct LobbySummaryBoxData
    {
        public float Round;
        public bool NewBest;
        public float PreviousCareer;
        public float Career;
    }
    public struct LobbySummaryData
    {
        public string MatchResult;
        public Sprite ModeIcon;
        public string GameMode;
        public string MapName;
        public LobbySummaryBoxData Score;
        public LobbySummaryBoxData Kills;
        public LobbySummaryBoxData KillDeathRatio;
        public LobbySummaryBoxData Streak;
        public LobbySummaryBoxData Medals;

        public int Gold;
        public int Deaths;
        public int Assists;
        public float Accuracy;
    }
}
