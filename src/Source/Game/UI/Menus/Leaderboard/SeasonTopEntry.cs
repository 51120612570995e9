/*
 * Displays one previous season winner as "rank. alias" followed by valor. A null profile leaves
 * both texts unchanged.
 */
using Source.Core.WebServices.Responses.User;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonTopEntry : SBM.SBMBehaviour
    {
        [SerializeField]
        private TMP_Text _name;

        [SerializeField]
        private TMP_Text _score;

        public void Populate(UserProfile userProfile)
        {
            if (userProfile != null)
            {
                if (_name != null)
                {
                    _name.text = $"{userProfile.rank}. {userProfile.Alias}";
                }

                if (_score != null)
                {
                    _score.text = userProfile.Valor.ToString();
                }
            }
        }
    }
}
