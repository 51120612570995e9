/*
 * Supplies season reward data for tests from values edited in the Unity inspector. The private
 * serializable payload and reward classes hold the fields, and each read of LastSeasonData copies
 * them into a fresh PendingRewardPayload with a new Reward array.
 */
using System.Linq;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using SBM;
using UnityEngine;

namespace Source.Test.UI
{
    public class TestSeasonContext : SBMBehaviour, ISeasonContext
    {
        [SerializeField]
        private TestPendingRewardPayload _seasonData = null!;

        public PendingRewardPayload LastSeasonData 
        { 
            get
            {
                // A new payload and reward array are built on every read, so a caller that changes
                // the returned object does not affect later reads.
                return ConvertSeasonData();
            }
            // Assignments are discarded, so the property always reports the serialized
            // _seasonData.
            set
            {
            } 
        }

        private PendingRewardPayload ConvertSeasonData()
        {
            // Rewards must be assigned, because Select on a null array throws
            // ArgumentNullException; an empty array gives an empty Rewards array.
            return new PendingRewardPayload
            {
                Type = _seasonData.Type,
                SeasonID = _seasonData.SeasonID,
                SeasonName = _seasonData.SeasonName,
                Valor = _seasonData.Valor,
                Ranking = _seasonData.Ranking,
                Rewards = _seasonData.Rewards.Select(r => new Reward{ Type = r.Type, ID = r.ID, Amount = r.Amount}).ToArray(),
            };
        }

        [System.Serializable]
        private class TestPendingRewardPayload
        {
            [SerializeField]
            public string Type = null!;
            [SerializeField]
            public int SeasonID = default;
            [SerializeField]
            public string SeasonName = null!;
            [SerializeField]
            public int Valor = default;
            [SerializeField]
            public string Ranking = null!;
            [SerializeField]
            public TestReward[] Rewards = null!;
        }

        [System.Serializable]
        private class TestReward
        {
            [SerializeField]
            public string Type = null!;
            [SerializeField]
            public int ID = default;
            [SerializeField]
            public int Amount = default;
        }

    }
}
