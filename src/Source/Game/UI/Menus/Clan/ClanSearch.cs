/*
 * Lets the player search for clans by name: pressing the search button sends the input text to a
 * remote search, and the callback passes the results to the clan list. Empty input gets a short
 * blocking message instead of a request. The button listener is added in Awake and removed in
 * OnDestroy.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Clan;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanSearch : SBMBehaviour
    {
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private BlockingMessage Message { get; set; }

        [SerializeField] private ClanList _clanList;
        [SerializeField] private TMPro.TMP_InputField _inputField;
        [SerializeField] private PressedButton _searchButton;

        protected override void Awake()
        {
            base.Awake();

            if (_searchButton != null)
            {
                _searchButton.onClick.AddListener(OnSearchPressed);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_searchButton != null)
            {
                _searchButton.onClick.RemoveListener(OnSearchPressed);
            }

            RemoteCache = null;
            Message = null;
        }

        private void OnSearchPressed()
        {
            // Only null or empty text is rejected, so whitespace-only input is still sent.
            if (!string.IsNullOrEmpty(_inputField.text))
            {
                RemoteCache.SearchClan(_inputField.text, OnSearched);
            }
            else
            {
                Message.Display("Please enter a clan name", 1.5f);
            }
        }

        private void OnSearched(SearchClanResponse response)
        {
            // A failed response leaves the list as it was and shows no message.
            if (response.Success)
            {
                // Populate is still called after this message, so it also receives a null or empty
                // array.
                if (response.Data.Clans == null || response.Data.Clans.Length == 0)
                {
                    Message.Display("No clans found", 1.5f);
                }

                _clanList.Populate(response.Data.Clans);
            }
        }
    }
}
