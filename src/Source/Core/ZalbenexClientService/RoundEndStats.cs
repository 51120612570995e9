/*
 * Serializable data holder for the end of a round. It holds the round result and its counters,
 * such as kills, score, accuracy and valor change, along with bounty flags and a set of Previous
 * values: gold, XP, level, weapon types, bounties, and the averages and bests recorded before the
 * round.
 */
using System;
using System.Collections.Generic;
using Source.Core.WebServices.Data;

namespace Source.Core.ZalbenexClientService;

[Serializable]
public sealed class RoundEndStats
{
    public RoundResult RoundResult;

    public int Kills;
    public int Deaths;
    public int Assists;
    public int Suicides;
    public int Medals;
    public int Score;
    public int Accuracy;
    public int BestKillStreak;

    public int ValorDelta;

    public bool HasBounty;
    public bool KilledBounty;

    public int PreviousGold;
    public int PreviousXP;
    public int PreviousLevelID;

    /// <summary>
    /// Neither dictionary has an initializer, so both stay null until something assigns them.
    /// </summary>
    public Dictionary<int, PlayerWeaponType> PreviousWeaponTypes;
    public Dictionary<int, BountySlot> PreviousBounties;
    public float PreviousAverageScore;
    public float PreviousAverageKills;
    public float PreviousAverageDeaths;
    public float PreviousAverageKillDeathRatio;
    public float PreviousAverageKillStreak;
    public float PreviousAverageMedals;
    public int PreviousBestScore;
    public int PreviousBestKills;
    public float PreviousBestKillDeathRatio;
    public int PreviousBestKillStreak;
    public int PreviousBestMedals;
}
