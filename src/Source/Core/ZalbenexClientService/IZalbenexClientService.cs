using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Robots.Client;

namespace Source.Core.ZalbenexClientService
{
    /// <summary>
    /// The client side of a match: the game instance that runs the received state, its players and their facades, and the room's data.
    /// </summary>
    public interface IZalbenexClientService
    {
        ReadOnlyCollection<BasePlayerController> Players { get; }

        ReadOnlyCollection<PawnFacade> PawnFacades { get; }
        ReadOnlyCollection<PlayerFacade> PlayerFacades { get; }
        ReadOnlyCollection<NeonRobotFacade> RobotFacades { get; }

        PawnFacade LocalPlayerFacade { get; }
        BasePlayerController LocalPlayer { get; }

        AABB2D MapBounds { get; }
        NorviRioCore GameInstance { get; }

        bool Connected { get; }

        int RoomID { get; }

        List<string> SpectatorNames { get; }
        string RoomCode { get; }

        int MaxPlayers { get; }
        bool IsRejoining { get; }
        GameTeam RejoinTeam { get; }

        bool LocalPlayerHasJoined { get; }

        float Timestep { get; }

        BasePlayerController GetPlayer(int playerID);
    }
}
