/*
 * Collects one match's statistics for the local player and serializes them to compact JSON under
 * short property names. A MatchTelemetry holds three loadouts, each with a primary and a secondary
 * weapon. The loadout fields must be set, normally through SetLoadouts, before Spawn, Kill or Die
 * run, because those methods dereference the loadouts without null checks. SelectLoadout chooses
 * which loadout Spawn and Die count against. Die records the time alive since the last Spawn, and
 * ToJson folds those times into an average. TypeSummaries groups weapon counters by weapon type,
 * and Reset clears the per-match counters.
 */
using System;
using System.Collections.Generic;
using NorviRio.Core;
using Newtonsoft.Json;

namespace Source.Core.ThirdParty.Telemetry
{
    public class MatchTelemetry
    {
        [JsonProperty(PropertyName = "f")] public int Finished;

        [JsonProperty(PropertyName = "m")] public string Map;

        [JsonProperty(PropertyName = "c")] public int IsCustom;

        [JsonProperty(PropertyName = "t1S")] public int T1Score;

        [JsonProperty(PropertyName = "t2S")] public int T2Score;

        [JsonProperty(PropertyName = "j")] public int Joined;

        [JsonProperty(PropertyName = "l1")] public MatchLoadoutTelemetry LoadoutOne;

        [JsonProperty(PropertyName = "l2")] public MatchLoadoutTelemetry LoadoutTwo;

        [JsonProperty(PropertyName = "l3")] public MatchLoadoutTelemetry LoadoutThree;

        [JsonProperty(PropertyName = "pK")] public int PerkKills;

        /// <summary>
        /// True only when all three loadouts are set, which Spawn, Kill and Die need to avoid a
        /// null dereference.
        /// </summary>
        [JsonIgnore] public bool HasLocalPlayerLoadouts => LoadoutOne != null && LoadoutTwo != null && LoadoutThree != null;

        /// <summary>
        /// Fields from here down start at -1 to mean "not recorded". Reset restores -1 only for
        /// TimeLeftStart, TimeLeftEnd, AvgKillTime and Spawns.
        /// </summary>
        [JsonProperty(PropertyName = "tLS")] public double TimeLeftStart = -1d;

        [JsonProperty(PropertyName = "tLE")] public double TimeLeftEnd = -1d;

        [JsonProperty(PropertyName = "t")] public int Team = -1;

        [JsonProperty(PropertyName = "pL")] public int PlayerLvl = -1;

        [JsonProperty(PropertyName = "pLD")] public int PlayerLvlDelta = -1;

        [JsonProperty(PropertyName = "v")] public int Valor = -1;

        [JsonProperty(PropertyName = "vD")] public int ValorDelta = -1;

        [JsonProperty(PropertyName = "hB")] public int HadBounty = -1;

        [JsonProperty(PropertyName = "kB")] public int KilledBounty = -1;

        [JsonProperty(PropertyName = "bP")] public int BountyPackId = -1;

        [JsonProperty(PropertyName = "p")] public int PerkId = -1;

        [JsonProperty(PropertyName = "aKT")] public float AvgKillTime = -1f;

        [JsonProperty(PropertyName = "md")] public int Mode = -1;

        [JsonIgnore] public bool IsSpectating = true;

        [JsonIgnore] public GameState LastGameState;

        [JsonIgnore] public int LeftSec = -1;

        [JsonIgnore] public int Spawns = -1;

        /// <summary>
        /// Holds references to the same weapon objects the loadouts hold, so counters bumped
        /// through the loadouts show up here for TypeSummaries.
        /// </summary>
        private MatchWeaponTelemetry[] _weapons;
        private DateTime _spawnTime;
        /// <summary>
        /// Defaults to 0, so spawns and deaths go to loadout one until SelectLoadout is called.
        /// </summary>
        private int _loadoutIdx;
        /// <summary>
        /// Milliseconds alive before each death, averaged in ToJson.
        /// </summary>
        private List<int> _killTimes;

        private bool _hadBounty;

        public MatchTelemetry() {
            _killTimes = new List<int>();
        }

        public void SetLoadouts(MatchLoadoutTelemetry one, MatchLoadoutTelemetry two, MatchLoadoutTelemetry three) {
            LoadoutOne = one;
            LoadoutTwo = two;
            LoadoutThree = three;

            // Built from the loadouts passed in, so assigning the loadout fields directly without
            // calling this leaves the array out of date.
            _weapons = new[] {
                LoadoutOne.Primary,
                LoadoutOne.Secondary,
                LoadoutTwo.Primary,
                LoadoutTwo.Secondary,
                LoadoutThree.Primary,
                LoadoutThree.Secondary
            };
        }

        public void Spawn() {
            // A value of -1 means no spawn yet, so the first spawn sets 1 instead of incrementing
            // to 0.
            if (Spawns == -1)
                Spawns = 1;
            else
                Spawns++;

            _spawnTime = DateTime.Now;

            // An index outside 0 to 2 still updates the spawn count and time but credits no
            // loadout picks.
            switch (_loadoutIdx) {
                case 0:
                    LoadoutOne.Picks += 1;
                    LoadoutOne.Primary.Picks += 1;
                    LoadoutOne.Secondary.Picks += 1;
                    break;

                case 1:
                    LoadoutTwo.Picks += 1;
                    LoadoutTwo.Primary.Picks += 1;
                    LoadoutTwo.Secondary.Picks += 1;
                    break;

                case 2:
                    LoadoutThree.Picks += 1;
                    LoadoutThree.Primary.Picks += 1;
                    LoadoutThree.Secondary.Picks += 1;
                    break;
            }
        }

        public void Kill(int id) {
            // Slots are checked in order, so if two slots share an id only the first is credited.
            // An id matching no weapon counts as a perk kill.
            if (LoadoutOne.Primary.Id == id)
                LoadoutOne.Primary.Kills++;
            else if (LoadoutOne.Secondary.Id == id)
                LoadoutOne.Secondary.Kills++;
            else if (LoadoutTwo.Primary.Id == id)
                LoadoutTwo.Primary.Kills++;
            else if (LoadoutTwo.Secondary.Id == id)
                LoadoutTwo.Secondary.Kills++;
            else if (LoadoutThree.Primary.Id == id)
                LoadoutThree.Primary.Kills++;
            else if (LoadoutThree.Secondary.Id == id)
                LoadoutThree.Secondary.Kills++;
            else
                PerkKills++;
        }

        public void Die() {
            // Time since the most recent Spawn. It feeds AvgKillTime.
            _killTimes.Add((int)(DateTime.Now - _spawnTime).TotalMilliseconds);

            switch (_loadoutIdx) {
                case 0:
                    LoadoutOne.Deaths += 1;
                    LoadoutOne.Primary.Deaths += 1;
                    LoadoutOne.Secondary.Deaths += 1;
                    break;

                case 1:
                    LoadoutTwo.Deaths += 1;
                    LoadoutTwo.Primary.Deaths += 1;
                    LoadoutTwo.Secondary.Deaths += 1;
                    break;

                case 2:
                    LoadoutThree.Deaths += 1;
                    LoadoutThree.Primary.Deaths += 1;
                    LoadoutThree.Secondary.Deaths += 1;
                    break;
            }
        }

        public void SelectLoadout(int loadoutIdx) {
            _loadoutIdx = loadoutIdx;
        }

        public string ToJson() {
            // With no deaths recorded, AvgKillTime keeps its current value, which is -1 after
            // Reset.
            if (_killTimes.Count > 0) {
                float sum = 0;
                for (var i = 0; i < _killTimes.Count; i++) {
                    var time = _killTimes[i];
                    // This is a running mean. For times 1000 and 3000, sum is 1000 after the first
                    // step, then 1000 + (3000 - 1000) / 2 = 2000.
                    sum += (time - sum) / (i + 1);
                }
                AvgKillTime = sum;
            }

            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only counters are cleared. Map, scores, Team, levels, bounty fields and weapon ids are
        /// left unchanged for the caller to overwrite.
        /// </summary>
        public void Reset() {
            TimeLeftStart = -1d;
            TimeLeftEnd = -1d;
            AvgKillTime = -1f;
            Spawns = -1;
            PerkKills = 0;

            LoadoutOne?.Reset();
            LoadoutTwo?.Reset();
            LoadoutThree?.Reset();

            _killTimes = new List<int>();
        }

        /// <summary>
        /// Merges the six weapons by TypeId and sums picks, deaths and kills. Lvl and LvlDelta come
        /// from the first weapon seen with each type. ItemSummary is a class, so the += lines
        /// update the entry stored in the dictionary. With no loadouts set, the result is an empty
        /// array.
        /// </summary>
        public ItemSummary[] TypeSummaries() {
            var output = new Dictionary<int, ItemSummary>();

            if (_weapons != null && _weapons.Length > 0)
                for (var i = 0; i < _weapons.Length; i++) {
                    var weapon = _weapons[i];
                    var typeId = weapon.TypeId;
                    ItemSummary sum;

                    if (output.TryGetValue(typeId, out sum)) {
                        sum.Spawns += weapon.Picks;
                        sum.Deaths += weapon.Deaths;
                        sum.Kills += weapon.Kills;
                    } else {
                        output.Add(typeId, new ItemSummary {
                            ID = weapon.TypeId,
                            Spawns = weapon.Picks,
                            Deaths = weapon.Deaths,
                            Kills = weapon.Kills,
                            Lvl = weapon.Lvl,
                            LvlDelta = weapon.LvlDelta
                        });
                    }
                }

            // The order follows the dictionary's enumeration of its values.
            var arr = new ItemSummary[output.Count];
            output.Values.CopyTo(arr, 0);
            return arr;
        }

        /// <summary>
        /// Team 1 wins when T1Score is higher. Any other Team value, including -1, is treated as
        /// the other side. For example, Team 2 with scores 3 to 5 gives t1Better false, so the
        /// result is "W".
        /// </summary>
        public string WinLossTie() {
            if (T1Score == T2Score)
                return "T";

            var t1Better = T1Score > T2Score;
            return (Team == 1 ? t1Better : !t1Better) ? "W" : "L";
        }
    }

    public class MatchLoadoutTelemetry
    {
        [JsonProperty(PropertyName = "p")] public int Picks;

        [JsonProperty(PropertyName = "d")] public int Deaths;

        /// <summary>
        /// Both weapons are created up front, so they are non-null unless replaced.
        /// </summary>
        [JsonProperty(PropertyName = "pW")] public MatchWeaponTelemetry Primary = new MatchWeaponTelemetry();

        [JsonProperty(PropertyName = "sW")] public MatchWeaponTelemetry Secondary = new MatchWeaponTelemetry();

        public void Reset() {
            Picks = 0;
            Deaths = 0;
            Primary.Reset();
            Secondary.Reset();
        }
    }

    public class MatchWeaponTelemetry
    {
        [JsonProperty(PropertyName = "i")] public int Id;

        [JsonProperty(PropertyName = "tI")] public int TypeId;

        [JsonProperty(PropertyName = "k")] public int Kills;

        [JsonProperty(PropertyName = "l")] public int Lvl;

        [JsonProperty(PropertyName = "lD")] public int LvlDelta;

        /// <summary>
        /// Picks and Deaths are left out of the JSON and are read by TypeSummaries.
        /// </summary>
        [JsonIgnore] public int Picks;

        [JsonIgnore] public int Deaths;

        /// <summary>
        /// Id, TypeId, Lvl and LvlDelta are kept so the same weapon objects can be reused in the
        /// next match.
        /// </summary>
        public void Reset() {
            Kills = 0;
            Picks = 0;
            Deaths = 0;
        }
    }

    /// <summary>
    /// Totals for one weapon type as produced by TypeSummaries. Spawns holds the summed weapon
    /// Picks.
    /// </summary>
    public class ItemSummary
    {
        public int ID;

        public int Spawns;

        public int Deaths;

        public int Kills;

        public int Lvl;

        public int LvlDelta;
    }
}
