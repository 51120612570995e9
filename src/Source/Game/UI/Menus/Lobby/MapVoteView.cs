/*
 * Shows the map vote choices in the lobby and their live vote counts. GetMaps fires a candidate
 * request. The response signal fills the vote buttons in order, each with the upper-cased map and
 * mode names and sprites from the map thumbnail and game mode atlases. Buttons beyond the
 * candidate count stay hidden from Awake. Pressing a button fires its array index through
 * SendMapVoteSignal, and the first press is remembered as the local vote. Each vote update then
 * sets every button's count and marks the remembered button.
 */
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class MapVoteView : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Thumbnail sprite names are this prefix plus the map name with its spaces removed; for
        /// example, a map "Red Canyon" looks up "MapThumbRedCanyon".
        /// </summary>
        private const string MapThumbAtlasPrefix = "MapThumb";
        
        [SerializeField] 
        private MapVoteButton[] _voteButtons;

        private SendMapVoteCandidateRequestSignal _sendMapVoteCandidateRequestSignal;
        private MapVoteCandidateResponseSignal _mapVoteCandidateResponseSignal;

        private SendMapVoteSignal _sendMapVoteSignal;
        private MapVotesUpdatedSignal _mapVotesUpdatedSignal;

        private IDataService _dataService;
        private IGameModeSpriteAtlas _gameModeAtlas;
        private MapThumbAtlas _mapThumbAtlas;

        [Inject]
        private SendMapVoteCandidateRequestSignal SendMapVoteCandidateRequestSignal { set => _sendMapVoteCandidateRequestSignal = value; }

        [Inject] 
        private MapVoteCandidateResponseSignal MapVoteCandidateResponseSignal { set => _mapVoteCandidateResponseSignal = value; }

        [Inject] 
        private SendMapVoteSignal SendMapVoteSignal { set => _sendMapVoteSignal = value; }

        [Inject] 
        private MapVotesUpdatedSignal MapVotesUpdatedSignal { set => _mapVotesUpdatedSignal = value; }

        [Inject] 
        private IDataService DataService { set => _dataService = value; }

        [Inject] 
        private IGameModeSpriteAtlas GameModeAtlas { set => _gameModeAtlas = value; }
        
        [Inject]
        private MapThumbAtlas MapThumbAtlas { set => _mapThumbAtlas = value; }

        /// <summary>
        /// -1 means no local vote yet. Only the first press sets it; later presses still send votes
        /// but keep the first index.
        /// </summary>
        private int _localVoteIndex = -1;

        /// <summary>
        /// Subscribes to each button, resets it to zero votes without the local mark, and hides it
        /// until a candidate arrives for its index.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < _voteButtons.Length; i++)
            {
                _voteButtons[i].VotePressed += OnVotePressed;
                _voteButtons[i].SetVotes(0, false);
                
                _voteButtons[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Registers for candidate responses and vote updates. Any other dependency that is missing
        /// is only logged.
        /// </summary>
        public void Initialize()
        {
            if(_mapVoteCandidateResponseSignal != null)
            {
                _mapVoteCandidateResponseSignal.Register(OnMapVoteCandidatesReceived);
            }
            else
            {
                LogError($"{nameof(_mapVoteCandidateResponseSignal)} is null!");
            }
            
            if(_mapVotesUpdatedSignal != null)
            {
                _mapVotesUpdatedSignal.Register(OnVotesUpdated);
            }
            else
            {
                LogError($"{nameof(_mapVotesUpdatedSignal)} is null!");
            }
            
            if(_sendMapVoteSignal == null)
            {
                LogError($"{nameof(_sendMapVoteSignal)} is null!");
            }

            if(_mapVotesUpdatedSignal == null)
            {
                LogError($"{nameof(_mapVotesUpdatedSignal)} is null!");
            }
            
            if(_dataService == null)
            {
                LogError($"{nameof(_dataService)} is null!");
            }

            if(_gameModeAtlas == null)
            {
                LogError($"{nameof(_gameModeAtlas)} is null!");
            }
            
            if(_mapThumbAtlas == null)
            {
                LogError($"{nameof(_mapThumbAtlas)} is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_mapVoteCandidateResponseSignal != null)
            {
                _mapVoteCandidateResponseSignal.UnRegister(OnMapVoteCandidatesReceived);
            }
            
            if(_mapVotesUpdatedSignal != null)
            {
                _mapVotesUpdatedSignal.UnRegister(OnVotesUpdated);
            }

            int c = _voteButtons.Length;
            for (int i = 0; i < c; i++)
            {
                _voteButtons[i].VotePressed -= OnVotePressed;
            }

            _sendMapVoteCandidateRequestSignal = null;
            _mapVoteCandidateResponseSignal = null;
            _sendMapVoteSignal = null;
            _mapVotesUpdatedSignal = null;
            _dataService = null;
            _gameModeAtlas = null;
            _mapThumbAtlas = null;
        }

        /// <summary>
        /// Does nothing if the request signal was not injected.
        /// </summary>
        public void GetMaps()
        {
            if(_sendMapVoteCandidateRequestSignal != null)
            {
                _sendMapVoteCandidateRequestSignal.Fire();
            }
        }

        private void OnMapVoteCandidatesReceived(MapVoteCandidate[] candidates)
        {
            // Candidates beyond the number of buttons are ignored, and buttons beyond the number
            // of candidates stay hidden.
            int c = Mathf.Min(candidates.Length, _voteButtons.Length);
            
            for(int i = 0; i < c; i++)
            {
                var candidate = candidates[i];
                var button = _voteButtons[i];

                var map = _dataService.GetMap(candidate.MapID);
                var mode = _dataService.GetGameMode(candidate.ModeID);
                
                string mapThumbName = MapThumbAtlasPrefix + map.Name.Replace(" ", string.Empty);
                Sprite mapSprite = _mapThumbAtlas.GetSprite(mapThumbName);
                
                Sprite modeSprite = _gameModeAtlas.GetGameModeSprite(mode.Asset);
                
                _voteButtons[i].gameObject.SetActive(true);
                button.SetMap(map.Name.ToUpper(), mapSprite, mode.Name.ToUpper(), modeSprite);
            }
        }

        private void OnVotePressed(MapVoteButton button)
        {
            if(_sendMapVoteSignal != null)
            {
                // The vote is identified by the button's position in _voteButtons, matching the
                // index used for that candidate.
                int voteIndex = System.Array.IndexOf(_voteButtons, button);
                _sendMapVoteSignal.Fire(voteIndex);

                if(_localVoteIndex == -1)
                {
                    _localVoteIndex = voteIndex;
                }
            }
        }

        /// <summary>
        /// Counts are matched to buttons by index. For example, votes [3, 1] with a local vote
        /// index of 0 show 3 with the local mark on button 0 and 1 on button 1.
        /// </summary>
        private void OnVotesUpdated(int[] votes)
        {
            int c = Mathf.Min(votes.Length, _voteButtons.Length);
            
            for(int i = 0; i < c; i++)
            {
                _voteButtons[i].SetVotes(votes[i], i == _localVoteIndex);
            }
        }
    }
}
