/*
 * Declares what a game mode entity provides for a round: its phase, timer, scores and item
 * spawners, and calls for players joining, leaving and dying. The room refuses joins once State is
 * GameOver, uses IsTeamBased to pick GetWinningTeam or GetWinningPlayer, and calls Teardown when
 * it stops.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// A game mode entity: the rules of a round (phases, scores, spawns, winners).
	/// </summary>
	public interface IGameMode : ILogicalEntity
	{
		event GameStateHandler GameStateChanged;

		GameState State { get; }
		double GameTimer { get; }
		int MapID { get; set; }
		GameMode ModeInfo { get; set; }
		bool IsTeamBased { get; }
		int Team1Score { get; }
		int Team2Score { get; }
		List<ItemSpawner> ItemSpawners { get; }

		void OnPlayerAdded(BasePlayerController player);
		void OnPlayerRemoved(BasePlayerController player);
		void OnPlayerDied(PlayerDeathInfo info);
		void EnableAITasks(BotPlayerController bot);
		PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player);
		float GetRespawnTime(BasePlayerController player);
		/// <summary>
		/// The room treats GameTeam.None as a tie.
		/// </summary>
		GameTeam GetWinningTeam();
		BasePlayerController GetWinningPlayer(out bool isTie);
		void BeginStarting();
		void EndGame();
		void AddGameTime(float seconds);
		void Teardown();
	}
}
