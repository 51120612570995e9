/*
 * Registers the client's signal types and service singletons with the dependency-injection
 * container when the installer runs. InstallBindings holds all the logic: it first binds several
 * dozen signal classes with BindSelf, grouped under network, client service, game, lobby, custom
 * game, CTF, matchmaking, avatar and purchasing headings, then binds services and controllers with
 * Bind and AsSingle. Two service bindings pair an interface with a separate concrete class, and
 * four are flagged NonLazy. The installer keeps no state of its own; every registration lands in
 * the container passed in.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Installers;
using Source.Game.Gameplay;
using Source.Game.Objects;
using Source.Game.Objects.GameMode;
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Lobby;
using Source.Core.Purchasing;

namespace Source.Core.ZalbenexClientService
{
    public sealed class ZalbenexServiceInstaller : MonoInstaller
    {
        #region Ctor

        /// <summary>
        /// Parameterless constructor; the installer has no fields, so all work happens in
        /// InstallBindings.
        /// </summary>
        public ZalbenexServiceInstaller() { }

        #endregion

        #region Methods

        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            // Signal bindings

            // Network
            container.BindSelf<PostGameTickSignal>();
            // Each BindSelf call takes only the signal class as its type argument, with no
            // separate requested type as the service bindings further down use.
            container.BindSelf<ArenaLoadedSignal>();
            container.BindSelf<MapChangedSignal>();

            container.BindSelf<RequestJoinSignal>();
            container.BindSelf<RequestSpectateSignal>();
            container.BindSelf<RequestTeamChangeSignal>();
            container.BindSelf<RequestLoadoutSignal>();
            container.BindSelf<LoadoutConfirmedSignal>();

            container.BindSelf<SendChatMessageSignal>();
            container.BindSelf<SendChatWindowToggledSignal>();

            container.BindSelf<PowerUpHUDOccupiedSpaceChangedSignal>();

            // Client service
            container.BindSelf<PostJoinRoomSignal>();
            container.BindSelf<JoinRequestGrantedSignal>();
            container.BindSelf<JoinRequestDeniedSignal>();
            container.BindSelf<SpectateRequestGrantedSignal>();
            container.BindSelf<SpectateRequestDeniedSignal>();

            // Game
            container.BindSelf<SpreeStartedSignal>();
            container.BindSelf<SpreeEndedSignal>();
            container.BindSelf<GameKillAwardSignal>();
            container.BindSelf<GameMedalSignal>();

            container.BindSelf<PawnKilledSignal>();
            container.BindSelf<PlayerDamagedSignal>();
            container.BindSelf<LocalPawnHitSignal>();

            container.BindSelf<GameStateChangedSignal>();
            container.BindSelf<TeamScoreChangedSignal>();
            container.BindSelf<GameTimerChangedSignal>();
            container.BindSelf<GameModeChangedSignal>();
            container.BindSelf<RoundStatsReceivedSignal>();

            container.BindSelf<BountyAvailableSignal>();
            container.BindSelf<BountyCompletedSignal>();
            container.BindSelf<BountyLostSignal>();

            container.BindSelf<LocalPawnCreatedSignal>();
            container.BindSelf<LocalPawnDestroyedSignal>();
            container.BindSelf<ProjectileDestroyedSignal>();
            container.BindSelf<PlayerShotFiredSignal>();
            container.BindSelf<AirstrikeStartedSignal>();

            container.BindSelf<PickupSpawnedSignal>();
            container.BindSelf<PickupDespawnedSignal>();
            container.BindSelf<PickupSpawnScheduledSignal>();
            container.BindSelf<PickupSpawnsCancelledSignal>();

            container.BindSelf<JumperHitSignal>();

            container.BindSelf<ChatMessageReceivedSignal>();
            container.BindSelf<ChatWindowToggledSignal>();

            container.BindSelf<PlayerCreatedSignal>();
            container.BindSelf<PlayerDestroyedSignal>();
            container.BindSelf<SpectateListChangedSignal>();
            container.BindSelf<LoadoutChangedSignal>();

            // Lobby signals
            container.BindSelf<SendMapVoteCandidateRequestSignal>();
            container.BindSelf<SendMapVoteSignal>();

            container.BindSelf<MapVotesUpdatedSignal>();
            container.BindSelf<MapVoteCandidateResponseSignal>();

            container.BindSelf<PredictedProjectileSpawnedSignal>();

            container.BindSelf<PerkActivatedSignal>();
            container.BindSelf<PlayerReadinessesChangedSignal>();
            container.BindSelf<CustomGameHostChangedSignal>();

            // Custom games
            container.BindSelf<JoinCustomGameFailedSignal>();

            // CTF
            container.BindSelf<BombDroppedSignal>();
            container.BindSelf<BombPickedUpSignal>();
            container.BindSelf<BombScoredSignal>();
            container.BindSelf<BombResetSignal>();

            // Matchmaking
            container.BindSelf<MatchmakingJoinedSignal>();
            // Declared in this namespace as a Signal<int>.
            container.BindSelf<MatchmakingSearchStateUpdatedSignal>();

            // Avatar
            container.BindSelf<AvatarChangeConfirmedSignal>();
            container.BindSelf<AvatarChangedMessageReceivedSignal>();

            // Purchasing
            container.BindSelf<PurchaseSuccessSignal>();
            container.BindSelf<PurchaseFailureSignal>();
            container.BindSelf<PurchaseDeferredSignal>();

            container.BindSelf<PurchaseInitializeAnalyticsSignal>();
            container.BindSelf<PurchaseAuthorizedAnalyticsSignal>();
            container.BindSelf<PurchaseFinalizedAnalyticsSignal>();

            // Services and controllers
            container.Bind<ZalbenexClientLoadouts>().AsSingle<ZalbenexClientLoadouts>().NonLazy();
            container.Bind<ArenaLoader>().AsSingle<ArenaLoader>().NonLazy();
            // Consumers ask for IZalbenexClientService and receive ZalbenexClientService; this and
            // the loopback binding are the only ones whose requested type differs from the class
            // supplied.
            container.Bind<IZalbenexClientService>().AsSingle<ZalbenexClientService>().NonLazy();
            // Unlike the client service above, the loopback binding has no NonLazy call.
            container.Bind<IZalbenexLoopbackService>().AsSingle<ZalbenexLoopbackService>();

            // MatchmakingService, ClientPhysics, GameModeFacade and CustomGameContext are bound
            // without NonLazy; only ZalbenexClientLoadouts, ArenaLoader, ZalbenexClientService and
            // CustomGameInviteController carry it.
            container.Bind<MatchmakingService>().AsSingle<MatchmakingService>();
            container.Bind<ClientPhysics>().AsSingle<ClientPhysics>();

            container.Bind<GameModeFacade>().AsSingle<GameModeFacade>();

            // Custom game invites
            container.Bind<CustomGameInviteController>().AsSingle<CustomGameInviteController>().NonLazy();
            container.Bind<CustomGameContext>().AsSingle<CustomGameContext>();
            // FriendInvitedSignal is the one signal registered through Bind and AsSingle, with
            // itself as both type arguments, instead of BindSelf.
            container.Bind<FriendInvitedSignal>().AsSingle<FriendInvitedSignal>();
        }

        #endregion
    }
}
