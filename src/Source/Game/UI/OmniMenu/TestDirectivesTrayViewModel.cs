/*
 * Stands in for a directives view model using an inspector list. Both difficulty and directive ID
 * index that list starting from 1. Skip availability is judged against ServerTime and a configured
 * timestamp. Refresh, collect and skip each store the handler and answer five seconds later with a
 * successful response through Unity's Invoke. Each delayed answer reads the handler stored when it
 * fires, so overlapping requests all answer the most recent handler.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using Newtonsoft.Json;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.WebServices.Data;
using Source.Core.Caches;
using Source.Core.Tweens;
using Source.Core.WebServices.Payloads.Server;
using System.Collections.Generic;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Login;
using Source.Core.WebServices.Payloads;
using UnityEngine;
using System;

namespace Source.Game.UI.OmniMenu
{
    public class TestDirectivesTrayViewModel : SBMBehaviour, IDirectivesTrayViewModel
    {
        [Serializable]
        public class TestDirectiveEntry
        {
            public string Description;
            public string Asset;
            public int TargetAmount;
            public int ProgressAmount;
            public bool IsCollected;
            public int TimeUntilNextDirective;
        }

        [SerializeField]
        private bool _isActionable;

        [SerializeField]
        private bool _canSkipDirective;

        [SerializeField]
        private List<TestDirectiveEntry> _directives;

        /// <summary>
        /// Server timestamp after which skipping is allowed. With server time 9001,
        /// TimeUntilNextSkip is 41 and CanSkipDirective is false.
        /// </summary>
        [SerializeField]
        private int _nextSkipTime = 9042;

        private ResponseHandler<DirectiveResponse> _onAPIResponse;

        public bool IsActionable
        {
            get { return _isActionable; }
        }

        public bool CanSkipDirective
        {
            get
            {
                long serverNow;
                // The result of TryGetServerTime is not checked; the comparison uses whatever
                // value it writes out.
                ServerTime.TryGetServerTime(out serverNow);
                return serverNow > _nextSkipTime;
            }
        }

        public int TimeUntilNextSkip
        {
            get
            {
                long serverNow;
                ServerTime.TryGetServerTime(out serverNow);
                // Turns negative once the skip time has passed. The long difference is narrowed to
                // int.
                return (int)(_nextSkipTime - serverNow);
            }
        }

        [Inject]
        private ServerTime ServerTime { get; set; }

        public AssignedDirectiveData GetAssignedDirective(int difficulty)
        {
            // Difficulty is 1-based, so difficulty 1 reads _directives[0]. The directive ID is set
            // equal to the difficulty, so GetDirectiveData with that ID returns the same entry.
            TestDirectiveEntry entry = _directives[difficulty - 1];
            return new AssignedDirectiveData()
            {
                Difficulty = difficulty,
                ID = difficulty,
                IsActive = true,
                IsCollected = entry.IsCollected,
                ProgressAmount = entry.ProgressAmount,
                NextDirectiveTime = entry.TimeUntilNextDirective
            };
        }

        public DirectiveData GetDirectiveData(int directiveID)
        {
            TestDirectiveEntry entry = _directives[directiveID - 1];

            // All three amounts get the same target.
            return new DirectiveData()
            {
                Amount1 = entry.TargetAmount,
                Amount2 = entry.TargetAmount,
                Amount3 = entry.TargetAmount,
                Description = entry.Description,
                Asset = entry.Asset,
                ID = directiveID
            };
        }

        public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
        {
            _onAPIResponse = onResponse;
            // Runs Response after a 5 second delay, looked up by method name.
            Invoke(nameof(Response), 5.0f);
        }

        public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _onAPIResponse = onResponse;
            Invoke(nameof(Response), 5.0f);
        }

        public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _onAPIResponse = onResponse;
            Invoke(nameof(Response), 5.0f);
        }

        void Response()
        {
            var response = new DirectiveResponse()
            {
                InventoryUpdate = new InventoryUpdate[1]
            };

            response.Initialize(true, 200);

            // Does nothing if no handler was given.
            _onAPIResponse?.Invoke(response);
        }
    }
}
