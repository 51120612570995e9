/*
 * Holds one cached clan record: the clan data, whether it is the full version, its last update
 * time and, optionally, the set of member user IDs. SetClan overwrites these fields, and
 * ForceStale resets the update time to zero.
 */
using System.Collections.Generic;
using Source.Core.WebServices.Data;

namespace Source.Core.Caches
{
    public sealed class RemoteClanData
    {
        public RemoteClanData()
        {
            Members = new HashSet<int>();
        }

        public bool IsFullClan { get; private set; }

        public bool HasMemberList { get; private set; }

        public ClanData Clan { get; private set; }

        public HashSet<int> Members { get; private set; }

        public long LastUpdatedTime { get; private set; }

        public void SetClan(ClanData clan, bool isFullClan, long updateTime, ProfileData[] members)
        {
            Clan = clan;
            IsFullClan = isFullClan;
            LastUpdatedTime = updateTime;

            // A null array leaves the previous member set and HasMemberList as they were. A
            // non-null array, even an empty one, replaces the set and marks the list as present.
            if (members != null)
            {
                HasMemberList = true;
                Members = new HashSet<int>();

                for (var i = 0; i < members.Length; i++)
                {
                    Members.Add(members[i].UserID);
                }
            }
        }

        /// <summary>
        /// This overload never touches Members or HasMemberList, so a member list loaded earlier is
        /// kept.
        /// </summary>
        public void SetClan(ClanData clan, bool isFullClan, long updateTime)
        {
            Clan = clan;
            IsFullClan = isFullClan;
            LastUpdatedTime = updateTime;
        }

        public void ForceStale()
        {
            LastUpdatedTime = 0;
        }
    }
}
