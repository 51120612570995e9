/*
 * Groups GameState values for callers. In progress covers Progress, Overtime and SuddenDeath,
 * gameplay adds Skirmish to these, and overtime covers Overtime and SuddenDeath.
 */
using Source.Core.WebServices.Data;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using System;

namespace NorviRio.Core
{
    /// <summary>
    /// Helpers to utilize GameState more
    /// </summary>
    public static class GameStateExtensions
    {
        public static bool IsInProgress(this GameState state)
        {
            return state == GameState.Progress || state == GameState.Overtime || state == GameState.SuddenDeath;
        }

        public static bool IsGameplay(this GameState state)
        {
            return state == GameState.Skirmish || state == GameState.Progress || state == GameState.Overtime || state == GameState.SuddenDeath;
        }

        public static bool IsOvertime(this GameState state)
        {
            return state == GameState.Overtime || state == GameState.SuddenDeath;
        }

        public static byte ToMatchmakerPhase(this GameState state)
        {
            // The matchmaker phase is 1 while in progress, 2 at GameOver and 0 for every other
            // state, Skirmish included.
            if (state.IsInProgress())
                return 1;

            if (state == GameState.GameOver)
                return 2;

            return 0;
        }

    }
}
