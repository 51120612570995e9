/*
 * Awards medals when a player dies on the server. OnPlayerDied runs a series of independent checks
 * on the death info, so one death can grant several medals to the killer, the victim or assisting
 * players. Kill-spree starts and ends are also broadcast as network messages. The only state kept
 * between deaths is the first-blood flag, which Reset clears; the three temporary lists are
 * reusable buffers.
 */
using System.Collections.Generic;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;

namespace NorviRio.Core
{
    /// <summary>
    /// Utility handler for special conditions on player deaths (killsprees, long shots, etc). These are captured server side and broadcast to clients.
    /// </summary>
    public sealed class MedalManager
    {
        /// <summary>
        /// The distance to consider something a longshot
        /// </summary>
        public const float LONGSHOT_DISTANCE = 32.0f;
        /// <summary>
        /// The distance sqr to consider something a longshot
        /// </summary>
        public const float LONGSHOT_DISTANCE_SQR = LONGSHOT_DISTANCE * LONGSHOT_DISTANCE;


        /// <summary>
        /// These lists are reused on every death rather than reallocated, and each is cleared
        /// before it is filled.
        /// </summary>
        private NorviRioCore _gameInstance;
        private List<BasePlayerController> _tempRecentKillers;
        private List<BasePlayerController> _tempRecentAssistants;
        private List<PlayerKillInfo> _tempRecentKills;

        /// <summary>
        /// True once first blood has been awarded, and stays set until Reset.
        /// </summary>
        private bool _firstBlood;

        public MedalManager(NorviRioCore game)
        {
            _gameInstance = game;

            _tempRecentKillers = new List<BasePlayerController>();
            _tempRecentAssistants = new List<BasePlayerController>();
            _tempRecentKills = new List<PlayerKillInfo>();

            _firstBlood = false;
        }

        public void Reset()
        {
            _firstBlood = false;
        }

        public void OnPlayerDied(PlayerDeathInfo info)
        {
            // A kill counts as a suicide when its projectile's weapon has type ID 0; deaths
            // without a projectile are never treated as suicides here.
            bool isSuicide = false;
            if (info.Projectile != null)
                isSuicide = info.Projectile.WeaponInfo.WeaponTypeID == 0;

            // First blood requires an in-progress state, so kills during Skirmish cannot claim it.
            if (_gameInstance.GameMode.State.IsInProgress() && 
                _firstBlood == false &&
                info.Instigator != null)
            {
                _firstBlood = true;
                _gameInstance.GiveMedal(info.Instigator, AwardMedalType.FirstBlood);
                _gameInstance.GiveMedal(info.Victim, AwardMedalType.BadLuck);
            }

            // killsprees
            if(info.Instigator != null)
            {
                // The flag makes message 18 go out once, the first time the streak reaches 3 or
                // more while the player is not already on a spree. The message carries the player
                // ID and the streak as one byte.
                if(info.Instigator.IsOnKillSpree == false && info.Instigator.KillStreak >= 3)
                {
                    info.Instigator.IsOnKillSpree = true;
                    DataWriter dw = _gameInstance.Engine.ServerContext.BeginMessage(18);
                    dw.WriteUInt16(info.Instigator.PlayerID);
                    dw.WriteByte((byte)info.Instigator.KillStreak);
                    _gameInstance.Engine.ServerContext.EndMessage(dw, QoSChannel.Ordered);
                }

                // Spree medals fire only at the exact streak values, so a streak of 7 grants
                // nothing.
                if (info.Instigator.KillStreak == 3)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.KillingSpree);
                }
                else if (info.Instigator.KillStreak == 6)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Rampage);
                }
                else if (info.Instigator.KillStreak == 10)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Unstoppable);
                }
                else if (info.Instigator.KillStreak == 15)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Massacre);
                }
                else if (info.Instigator.KillStreak == 20)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Supernatural);
                }
                else if (info.Instigator.KillStreak == 25)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Doomslayer);
                }
            }

            // kill spree breaking
            if (info.Victim.IsOnKillSpree)
            {
                // Message 19 carries the victim's ID, a flag for whether a killer exists, and that
                // killer's ID when one does; only a killer earns Killjoy.
                info.Victim.IsOnKillSpree = false;
                DataWriter dw = _gameInstance.Engine.ServerContext.BeginMessage(19);
                dw.WriteUInt16(info.Victim.PlayerID);

                if (info.Instigator != null)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Killjoy);
                    dw.WriteBool(true);
                    dw.WriteUInt16(info.Instigator.PlayerID);
                }
                else
                {
                    dw.WriteBool(false);
                }

                _gameInstance.Engine.ServerContext.EndMessage(dw, QoSChannel.Ordered);
            }
            
            if (info.Projectile != null && info.Instigator != null && !isSuicide)
            {
                // The projectile must have travelled at least 32 units from its start (squared
                // 1024). Exploding weapons earn HailMary and others Longshot.
                if ((info.Projectile.StartPos - info.Projectile.Position).SquareMagnitude >= LONGSHOT_DISTANCE_SQR)
                {
                    if (info.Projectile.WeaponInfo.IsExploding)
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.HailMary);
                    else
                    {
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Longshot);
                    }
                }
            }

            _tempRecentAssistants.Clear();
            // Players who damaged the victim are gathered with 2.0 as the window argument. The
            // killer and null entries are skipped, and assist medals fire only at assist streaks
            // of exactly 3, 6 and 10.
            info.Victim.GetDamagers(_tempRecentAssistants, 2.0f);
            for (int i = 0; i < _tempRecentAssistants.Count; ++i)
            {
                BasePlayerController player = _tempRecentAssistants[i];
                if (player == null || player == info.Instigator)
                    continue;

                switch(player.AssistStreak)
                {
                    case 3:
                        _gameInstance.GiveMedal(player, AwardMedalType.Assistant);
                        break;
                    case 6:
                        _gameInstance.GiveMedal(player, AwardMedalType.Accomplice);
                        break;
                    case 10:
                        _gameInstance.GiveMedal(player, AwardMedalType.FriendsWithBenefits);
                        break;
                }
            }

            // stuck to victim
            if (info.Projectile != null && info.Instigator != null && !isSuicide &&
                info.Projectile.WeaponInfo.IsSticky && info.Projectile.StuckEntity == info.Victim.ControlledEntity)
            {
                _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Stuck);
            }

            // trick shot! (killed 2 people in one shot)
            if (info.Instigator != null && info.Projectile != null && !isSuicide)
            {
                // Only a projectile whose KillCount equals exactly 2 qualifies. Sticky weapons
                // earn TrickShot, otherwise penetrating ones earn Skewered, and any other weapon
                // earns Clusterluck.
                if(info.Projectile.KillCount == 2)
                {
                    if (info.Projectile.WeaponInfo.IsSticky)
                    {
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.TrickShot);
                    } else if (info.Projectile.WeaponInfo.IsPenetrating)
                    {
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Skewered);
                    } else
                    {
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Clusterluck);
                    }
                }
            }

            // hot potato
            if (info.Instigator != null && info.Projectile != null &&
                info.Projectile.WeaponInfo.IsSticky &&
                info.Projectile.StuckEntity == info.Instigator.ControlledEntity)
            {
                // Here the sticky projectile is stuck to the killer's own entity: if the victim
                // owns that projectile the killer earns HotPotato, otherwise AssistedSuicide.
                if(info.Projectile.Owner == info.Victim)
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.HotPotato);
                }
                else
                {
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.AssistedSuicide);
                }
            }

            // from the grave
            if(info.Instigator != null && info.Instigator.ControlledEntity != null &&
                (info.Instigator.ControlledEntity as IDamageable).IsAlive == false &&
                (_gameInstance.Engine.NetworkTime - (info.Instigator.ControlledEntity as IDamageable).TimeDied) <= 0.25)
            {
                // Granted when the killer's entity is dead and died no more than 0.25 of network
                // time before this death.
                _gameInstance.GiveMedal(info.Instigator, AwardMedalType.FromTheGrave);
            }

            if (info.Instigator != null && !isSuicide)
            {
                // ConsecutiveKills maps 1 to DoubleKill through 6 to Grindhouse; values above 6
                // grant nothing.
                switch (info.Instigator.ConsecutiveKills)
                {
                    case 1:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.DoubleKill);
                        break;
                    case 2:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.TripleKill);
                        break;
                    case 3:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.UltraKill);
                        break;
                    case 4:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Bloodbath);
                        break;
                    case 5:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Medieval);
                        break;
                    case 6:
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Grindhouse);
                        break;
                }
            }

            // MindTheGap needs a death with no killer and exactly 3 consecutive suicides on the
            // victim.
            if(info.Instigator == null && info.Victim.ConsecutiveSuicides == 3)
            {
                _gameInstance.GiveMedal(info.Victim, AwardMedalType.MindTheGap);
            }

            if(info.Victim != null && info.Instigator != null)
            {
                _tempRecentKillers.Clear();
                info.Victim.GetRecentKillers(_tempRecentKillers);

                // The first three recent killers must all be this killer, and the killer must not
                // already be the victim's nemesis. The killer then becomes the nemesis, so the
                // pair is not awarded again while that link stands.
                if (_tempRecentKillers.Count >= 3 && info.Instigator != info.Victim.Nemesis && info.Instigator == _tempRecentKillers[0] &&
                    _tempRecentKillers[0] == _tempRecentKillers[1] && _tempRecentKillers[1] == _tempRecentKillers[2])
                {
                    _gameInstance.GiveMedal(info.Victim, AwardMedalType.BadBlood);
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Nemesis);
                    info.Victim.Nemesis = info.Instigator;
                }

                // Killing one's own nemesis clears that link and earns Payback.
                if (info.Instigator.Nemesis == info.Victim)
                {
                    info.Instigator.Nemesis = null;
                    _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Payback);
                }
            }

            if (info.Instigator != null)
            {
                CharacterEntity characterEntity = info.Victim.ControlledEntity as CharacterEntity;
                if (characterEntity != null)
                {
                    var time = _gameInstance.Engine.NetworkTime;
                    var spawnResetTime = characterEntity.ScheduleRespawnTime;
                    // TooSoon goes to a victim killed less than 4.0 after its character's
                    // ScheduleRespawnTime, for example scheduled at 100 and killed at 103.
                    if (time - spawnResetTime < 4.0)
                    {
                        _gameInstance.GiveMedal(info.Victim, AwardMedalType.TooSoon);
                    }
                }
            }

            if (info.Instigator != null)
            {
                _tempRecentKills.Clear();
                // The medal needs exactly 3 kills within the 2.0 window, each made with a non-null
                // incendiary weapon; any other kill in the set stops the award.
                info.Instigator.GetKills(_tempRecentKills, 2.0f);
                if (_tempRecentKills.Count == 3)
                {
                    bool allIncendiary = true;
                    for (int i = 0; i < _tempRecentKills.Count; ++i)
                    {
                        if (_tempRecentKills[i].Weapon != null)
                        {
                            if (_tempRecentKills[i].Weapon.IsIncendiary)
                                continue;
                        }
                        allIncendiary = false;
                        break;
                    }
                    if (allIncendiary == true)
                        _gameInstance.GiveMedal(info.Instigator, AwardMedalType.PorkChopSandwhiches);
                }
            }
        }
    }
}
