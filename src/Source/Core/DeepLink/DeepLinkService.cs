using System;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Game.UI.Menus;
using UnityEngine;

namespace Source.Core.DeepLink
{
    /// <summary>
    /// Makes the URL the OS opens the game with (at its start, or while it runs) the pending deep link, which the menus
    /// follow once Home shows: "scheme://Screen[/context]" a screen (a Profile's player alias, a Clan's name, else an
    /// ID), "scheme://game/ROOMCODE" a game's room, "scheme://razer" the Razer popup.
    /// </summary>
    public sealed class DeepLinkService : IInitialize, IDisposable
    {
        const string GameLink = "game";
        const string RazerLink = "razer";

        readonly DeepLinkContext _deepLinkContext;
        readonly ISBMLog _logger;

        public DeepLinkService(DeepLinkContext deepLinkContext, ISBMLog logger)
        {
            _deepLinkContext = deepLinkContext;
            _logger = logger;
        }

        public void Initialize()
        {
            Application.deepLinkActivated += OnDeepLinkActivated;

            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                OnDeepLinkActivated(Application.absoluteURL);
            }
        }

        public void Dispose()
        {
            Application.deepLinkActivated -= OnDeepLinkActivated;
        }

        void OnDeepLinkActivated(string url)
        {
            Uri uri;
            string[] path = Uri.TryCreate(url, UriKind.Absolute, out uri)
                ? Uri.UnescapeDataString(uri.Host + uri.AbsolutePath).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];
            string name = path.Length > 0 ? path[0].ToLowerInvariant() : string.Empty;
            string context = path.Length > 1 ? path[1] : null;
            ScreenId screen;
            bool isScreen = Enum.TryParse(name, true, out screen);
            int id;

            _deepLinkContext.ScreenDeepLink = isScreen ? new ScreenDeepLink
            {
                ID = screen,
                TransitionType = ScreenTransitionType.Scroll,
                Context = screen == ScreenId.Profile || screen == ScreenId.Clan || !int.TryParse(context, out id) ? (object)context : id
            } : null;
            _deepLinkContext.GameDeepLink = name == GameLink && context != null ? new GameDeepLink { RoomCode = context } : null;
            _deepLinkContext.OpenRazerPopup = name == RazerLink;
            _deepLinkContext.HasPendingDeeplink = isScreen || _deepLinkContext.GameDeepLink != null || _deepLinkContext.OpenRazerPopup;

            if (!_deepLinkContext.HasPendingDeeplink)
            {
                _logger.LogWarning("Unknown deep link: {0}", url);
            }
        }
    }
}
