/*
 * Runs a map vote. It builds up to three mode-and-map candidates from the playlist, records one
 * vote index per player, and picks the choice with the most votes. CreateVoteChoices must run
 * before GetVotes or SelectHighestVote, because it allocates the tally array those methods read.
 * Candidates come from the playlist's comma-separated mode IDs crossed with each mode's
 * comma-separated map list. Every pick is removed from that pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorviRio.Core.Utils;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public sealed class MapVotingController
    {
        public const int MAX_VOTE_CANDIDATES = 3;

        private List<MapVoteCandidate> _voteChoices;
        private Dictionary<int, int> _playerVotes;
        private int[] _tempVotes;
        private Playlist _playlist;
        private NorviRioCore _gameInstance;
        private GameMode _lastMode;

        public MapVotingController(NorviRioCore gameInstance, Playlist playlist, GameMode mode, Map map)
        {
            _gameInstance = gameInstance;
            _playlist = playlist;
            _lastMode = mode;

            _voteChoices = new List<MapVoteCandidate>();
            _playerVotes = new Dictionary<int, int>();
        }

        public List<MapVoteCandidate> VoteChoices => _voteChoices;

        public MapVoteCandidate SelectHighestVote()
        {
            // Ties and an empty tally go to the lowest index, because only a strictly higher count
            // replaces the current best. Votes {2, 2, 1} select choice 0, and with no votes at all
            // choice 0 wins.
            var votes = GetVotes();
            int highestVote = 0;
            int highestIdx = 0;
            for (int i = 0; i < votes.Length; i++)
            {
                if (votes[i] > highestVote)
                {
                    highestVote = votes[i];
                    highestIdx = i;
                }
            }

            return _voteChoices.Count > highestIdx ? _voteChoices[highestIdx] : default(MapVoteCandidate);
        }

        public void CreateVoteChoices()
        {
            _voteChoices.Clear();
            var modeIDs = _playlist.GameModeList.Split(',').Select(int.Parse);
            var candidates = modeIDs.SelectMany(m =>
                    _gameInstance.GameData.GetGameMode(m).MapList.Split(',').Select(g => new MapVoteCandidate()
                    {
                        ModeID = m,
                        MapID = int.Parse(g),
                    }))
                .ToList();

            var rng = new Random();

            // The first choice always comes from the last mode played. This throws if that mode
            // has no candidate in the pool, because GetCandidateForMode then indexes an empty
            // list.
            _voteChoices.Add(GetCandidateForMode(candidates, rng, _lastMode.ID));

            bool first = true;
            while (_voteChoices.Count < MAX_VOTE_CANDIDATES && candidates.Count > 0)
            {
                // Each round shuffles the modes and takes at most one candidate per mode. The
                // first round skips the last mode so other modes are offered first; later rounds
                // allow any mode that still has candidates.
                modeIDs = modeIDs.OrderBy(m => rng.Next());
                foreach (var m in modeIDs)
                {
                    if (_voteChoices.Count == MAX_VOTE_CANDIDATES || candidates.Count == 0)
                    {
                        break;
                    }

                    if (first && m == _lastMode.ID)
                    {
                        continue;
                    }

                    if (!candidates.Any(c => c.ModeID == m))
                    {
                        continue;
                    }

                    _voteChoices.Add(GetCandidateForMode(candidates, rng, m));
                }

                first = false;
            }

            // The tally array matches the number of choices, which is fewer than three when the
            // pool runs out.
            _tempVotes = new int[_voteChoices.Count];
        }

        public void SetVote(int playerID, int voteIndex)
        {
            // Only a player's first vote counts. ClearVote must run before a new vote can replace
            // it.
            if (!_playerVotes.ContainsKey(playerID))
            {
                _playerVotes[playerID] = voteIndex;
            }
        }

        public void ClearVote(int playerID)
        {
            if (_playerVotes.ContainsKey(playerID))
            {
                _playerVotes.Remove(playerID);
            }
        }

        /// <summary>
        /// Recounts from the stored votes on every call into one reused array, so a returned array
        /// is overwritten by the next call. Indexes at or past the choice count are ignored.
        /// </summary>
        public int[] GetVotes()
        {
            for (var i = 0; i < _tempVotes.Length; i++)
            {
                _tempVotes[i] = 0;
            }

            foreach (var playerVote in _playerVotes)
            {
                if (playerVote.Value < _tempVotes.Length)
                {
                    _tempVotes[playerVote.Value] = _tempVotes[playerVote.Value] + 1;
                }
            }

            return _tempVotes;
        }

        private static MapVoteCandidate GetCandidateForMode(List<MapVoteCandidate> remainingCandidates, Random rng,
            int modeID)
        {
            // Picks uniformly among the remaining candidates for that mode.
            var candidatesForMode = remainingCandidates.Where(c => c.ModeID == modeID).ToList();
            var idx = rng.Next(0, candidatesForMode.Count);
            var candidate = candidatesForMode[idx];

            remainingCandidates.Remove(candidate);
            return candidate;
        }
    }
}
