/*
 * Advances each human player's per-round directive progress in non-custom games, in response to
 * four game events: a death, a medal, an assist and the end of a round. Each handler walks the
 * player's RoundDirectiveProgresses array. It skips empty slots and slots of other archetypes,
 * then uses the slot's Subtype and RequirementID to decide whether the event counts, and if so
 * adds one to Progress in place. Archetype/subtype pairs that a handler cannot judge are logged as
 * errors and earn no progress. OnRoundOver resolves the round's winner once and passes it to a
 * per-player step.
 */
using System;
using System.Collections.Concurrent;
using Source.Core.WebServices.Data;

using SBM.WebServices.Data;


namespace NorviRio.Core
{
    public static class DirectiveManager
    {
        /// <summary>
        /// Counts the death event toward Journeyman directives of the player found in
        /// deathInfo.Instigator. Subtype None counts every such event. GameModeType,
        /// WeaponAffiliation and WeaponType count only when the current mode or the death's weapon
        /// matches the slot's RequirementID.
        /// </summary>
        public static void OnPlayerDied(NorviRioCore gameInstance, PlayerDeathInfo deathInfo)
        {
            // Custom games never track directives, so every handler here returns at once for them.
            if (gameInstance.IsCustom)
                return;

            BasePlayerController victim = deathInfo.Instigator;
            // A missing instigator or a non-human controller has no directives to update.
            if (victim == null || !victim.IsHuman)
                return;

            RoundDirectiveProgress[] roundDirectiveProgresses = victim.RoundDirectiveProgresses;
            for (int progressIndex = 0; progressIndex < roundDirectiveProgresses.Length; ++progressIndex)
            {
                // DirectiveID -1 marks an unused slot in the fixed-size progress array.
                if (roundDirectiveProgresses[progressIndex].DirectiveID == -1)
                    continue;

                if (roundDirectiveProgresses[progressIndex].Archetype != DirectiveArchetype.Journeyman)
                    continue;

                DirectiveSubtype subtype = roundDirectiveProgresses[progressIndex].Subtype;
                bool shouldIncrement = false;
                switch (subtype)
                {
                    case DirectiveSubtype.None:
                    {
                        shouldIncrement = true;
                        break;
                    }
                    case DirectiveSubtype.GameModeType:
                    {
                        // For example, a slot with RequirementID 3 advances only while the running
                        // mode's ModeInfo.ID is also 3.
                        shouldIncrement = (gameInstance.GameMode.ModeInfo.ID == roundDirectiveProgresses[progressIndex].RequirementID);
                        break;
                    }
                    case DirectiveSubtype.WeaponAffiliation:
                    {
                        // RequirementID 1 selects primary weapons; any other value selects
                        // non-primary ones.
                        bool isPrimary = (roundDirectiveProgresses[progressIndex].RequirementID == 1);
                        // If WeaponInfo or WeaponType is null, the lifted comparison of a null
                        // bool? with a bool yields false, so the event does not count.
                        shouldIncrement = (deathInfo.WeaponInfo?.WeaponType?.IsPrimary == isPrimary);
                        break;
                    }
                    case DirectiveSubtype.WeaponType:
                    {
                        // A null WeaponInfo gives a null ID, which never equals RequirementID, so
                        // there is no progress.
                        shouldIncrement = (deathInfo.WeaponInfo?.WeaponTypeID == roundDirectiveProgresses[progressIndex].RequirementID);
                        break;
                    }
                    case DirectiveSubtype.DamageType:
                    {
                        // DamageType has no meaning for this archetype here; it is logged and the
                        // slot is left unchanged.
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(victim, roundDirectiveProgresses[progressIndex].Archetype, roundDirectiveProgresses[progressIndex].Subtype));
                        break;
                    }
                    default:
                    {
                        // A subtype value outside the enum's known cases is logged with its raw
                        // value, and no progress is made.
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{(nameof(RoundDirectiveProgress.Subtype))} is unrecognized: {roundDirectiveProgresses[progressIndex].Subtype}");
                        break;
                    }
                }
                if (shouldIncrement)
                {
                    // The increment goes through the array index, so the stored element itself
                    // changes rather than a local copy.
                    ++roundDirectiveProgresses[progressIndex].Progress;
                }
            }
        }

        /// <summary>
        /// Counts a medal toward Champion directives. Subtype None counts any medal, DamageType
        /// counts only the medal whose enum value equals RequirementID, and the weapon and mode
        /// subtypes are logged as incompatible.
        /// </summary>
        public static void OnMedalGiven(NorviRioCore gameInstance, BasePlayerController medalAwardee, AwardMedalType medal)
        {
            if (gameInstance.IsCustom)
                return;

            if (!medalAwardee.IsHuman)
                return;

            RoundDirectiveProgress[] roundDirectiveProgresses = medalAwardee.RoundDirectiveProgresses;
            for (int progressIndex = 0; progressIndex < roundDirectiveProgresses.Length; ++progressIndex)
            {
                if (roundDirectiveProgresses[progressIndex].DirectiveID == -1)
                    continue;

                if (roundDirectiveProgresses[progressIndex].Archetype != DirectiveArchetype.Champion)
                    continue;

                DirectiveSubtype subtype = roundDirectiveProgresses[progressIndex].Subtype;
                bool shouldIncrement = false;
                switch (subtype)
                {
                    case DirectiveSubtype.None:
                    {
                        shouldIncrement = true;
                        break;
                    }
                    case DirectiveSubtype.GameModeType:
                    case DirectiveSubtype.WeaponAffiliation:
                    case DirectiveSubtype.WeaponType:
                    {
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(medalAwardee, roundDirectiveProgresses[progressIndex].Archetype, roundDirectiveProgresses[progressIndex].Subtype));
                        break;
                    }
                    case DirectiveSubtype.DamageType:
                    {
                        // For example, a medal whose underlying int is 4 advances only slots with
                        // RequirementID 4.
                        shouldIncrement = ((int)medal == roundDirectiveProgresses[progressIndex].RequirementID);
                        break;
                    }
                    default:
                    {
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{(nameof(RoundDirectiveProgress.Subtype))} is unrecognized: {roundDirectiveProgresses[progressIndex].Subtype}");
                        break;
                    }
                }
                if (shouldIncrement)
                {
                    ++roundDirectiveProgresses[progressIndex].Progress;
                };
            }
        }

        /// <summary>
        /// Counts an assist toward Ally directives. Only subtype None can advance; every other
        /// known subtype is logged as an incompatible pairing.
        /// </summary>
        public static void OnAssist(NorviRioCore gameInstance, BasePlayerController assistant)
        {
            if (gameInstance.IsCustom)
                return;

            if (!assistant.IsHuman)
                return;

            RoundDirectiveProgress[] roundDirectiveProgresses = assistant.RoundDirectiveProgresses;
            for (int progressIndex = 0; progressIndex < roundDirectiveProgresses.Length; ++progressIndex)
            {
                if (roundDirectiveProgresses[progressIndex].DirectiveID == -1)
                    continue;

                if (roundDirectiveProgresses[progressIndex].Archetype != DirectiveArchetype.Ally)
                    continue;

                DirectiveSubtype subtype = roundDirectiveProgresses[progressIndex].Subtype;
                bool shouldIncrement = false;
                switch (subtype)
                {
                    case DirectiveSubtype.None:
                    {
                        shouldIncrement = true;
                        break;
                    }
                    case DirectiveSubtype.GameModeType:
                    case DirectiveSubtype.WeaponAffiliation:
                    case DirectiveSubtype.WeaponType:
                    case DirectiveSubtype.DamageType:
                    {
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(assistant, roundDirectiveProgresses[progressIndex].Archetype, roundDirectiveProgresses[progressIndex].Subtype));
                        break;
                    }
                    default:
                    {
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{(nameof(RoundDirectiveProgress.Subtype))} is unrecognized: {roundDirectiveProgresses[progressIndex].Subtype}");
                        break;
                    }
                }
                if (shouldIncrement)
                {
                    ++roundDirectiveProgresses[progressIndex].Progress;
                };
            }
        }

        /// <summary>
        /// Resolves the winner once for the whole round, then gives every player in
        /// gameInstance.Players the same result.
        /// </summary>
        public static void OnRoundOver(NorviRioCore gameInstance)
        {
            if (gameInstance.IsCustom)
                return;

            IGameMode gameMode = gameInstance.GameMode;

            bool isTeamBased = gameMode.IsTeamBased;
            // Only one of the two winner values is meaningful. Team modes leave winningPlayer
            // null, and other modes leave winningTeam as GameTeam.None.
            GameTeam winningTeam = isTeamBased ? gameMode.GetWinningTeam() : GameTeam.None;
            BasePlayerController winningPlayer = isTeamBased ? null : gameMode.GetWinningPlayer(out bool wasTied);

            var players = gameInstance.Players;
            for (int playerIndex = 0; playerIndex < players.Count; ++playerIndex)
            {
                OnRoundOverForPlayer(gameInstance, players[playerIndex], gameMode, isTeamBased, winningTeam, winningPlayer);
            }
        }

        /// <summary>
        /// Handles Commander and Soldier directives at round end. Subtype None or a matching
        /// GameModeType qualifies. Commander then always advances by one, while Soldier advances
        /// only if the player won: on the winning team in team modes, or as the winning player
        /// otherwise.
        /// </summary>
        private static void OnRoundOverForPlayer(NorviRioCore gameInstance, BasePlayerController player, IGameMode gameMode, bool isTeamBased, GameTeam winningTeam, BasePlayerController winningPlayer)
        {
            if (!player.IsHuman)
                return;

            RoundDirectiveProgress[] roundDirectiveProgresses = player.RoundDirectiveProgresses;
            for (int progressIndex = 0; progressIndex < roundDirectiveProgresses.Length; ++progressIndex)
            {
                if (roundDirectiveProgresses[progressIndex].DirectiveID == -1)
                    continue;

                DirectiveArchetype archetype = roundDirectiveProgresses[progressIndex].Archetype;
                DirectiveSubtype subtype = roundDirectiveProgresses[progressIndex].Subtype;

                // Any archetype other than Commander or Soldier skips the subtype evaluation
                // entirely for this slot.
                switch (archetype)
                {
                    case DirectiveArchetype.Commander:
                    case DirectiveArchetype.Soldier:
                    {
                        // continue to next switch statement
                        break;
                    }
                    default:
                    {
                        continue;
                    }
                }

                bool shouldIncrement = false;
                switch (subtype)
                {
                    case DirectiveSubtype.None:
                    {
                        shouldIncrement = true;
                        break;
                    }
                    case DirectiveSubtype.GameModeType:
                    {
                        shouldIncrement = (gameMode.ModeInfo.ID == roundDirectiveProgresses[progressIndex].RequirementID);
                        break;
                    }
                    case DirectiveSubtype.WeaponAffiliation:
                    case DirectiveSubtype.WeaponType:
                    case DirectiveSubtype.DamageType:
                    {
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(player, archetype, subtype));
                        break;
                    }
                    default:
                    {
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{(nameof(RoundDirectiveProgress.Subtype))} is unrecognized: {subtype}");
                        break;
                    }
                }
                if (shouldIncrement)
                {
                    if (archetype == DirectiveArchetype.Soldier)
                    {
                        // For example, in a free-for-all where another player won, a qualifying
                        // Soldier slot stays unchanged, but a Commander slot still gains one.
                        if ((isTeamBased ? player.CompareTeam(winningTeam) : (player == winningPlayer)))
                        {
                            roundDirectiveProgresses[progressIndex].Progress += 1;
                        }
                    }
                    else
                    {
                        roundDirectiveProgresses[progressIndex].Progress += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the error text that names the player's UserID and the archetype/subtype pair that
        /// no handler could evaluate.
        /// </summary>
        static string GenerateIncompatibleTypesMessage(BasePlayerController player, DirectiveArchetype archetype, DirectiveSubtype subtype)
        {
            return $"Player {player.UserID} has incompatible type pair: {nameof(DirectiveArchetype)}.{archetype} and {nameof(DirectiveSubtype)}.{subtype}";
        }
    }
}
