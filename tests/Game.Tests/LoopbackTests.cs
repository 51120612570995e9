using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using NorviRio.Core;
using NorviRio.Data;
using NorviRio.Server;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoopbackTests
    {
        private const float FrameTime = 1f / 60f;

        private static string Manifest()
        {
            return SimulationTests.Manifest(
                ("GameModeFFA", new GameModeFFA()),
                ("GameModeTDM", new GameModeTDM()),
                ("PlayerController", new BasePlayerController()),
                ("BotPlayerController", new BotPlayerController()),
                ("PlayerCharacter", new CharacterEntity { ServerInputBufferMin = 2, ServerInputBufferMax = 8 }),
                ("ProjectileTemplate", new ProjectileEntity()));
        }

        // The arenas of the shipped playlists' maps: a floor with a spawn point above it.
        private static void WriteArenas(IDataService data)
        {
            foreach (int mapID in new[] { 1, 2 })
            {
                SceneInfo scene = SimulationTests.SmallScene();
                scene.Anchors.Add(new PlayerSpawnAnchor { Position = new Vector2D(-5f, 4f) });
                SimulationTests.WriteArena(data.GetMap(mapID), scene);
            }
        }

        // A token as the loopback service makes one: user id, empty user token (offline), join as player, any room.
        private static byte[] ConnectToken(ulong protocolID, byte[] key, int port, int userID)
        {
            byte[] userData = new byte[256];
            using (ByteArrayReaderWriter w = ByteArrayReaderWriter.Get(userData))
            {
                w.Write(userID);
                w.Write(0);
                w.Write((ushort)0);
                w.Write(-1);
            }
            var endpoints = new[] { new IPEndPoint(IPAddress.IPv6Loopback, port), new IPEndPoint(IPAddress.Loopback, port) };
            return new TokenFactory(protocolID, key).GenerateConnectToken(endpoints, -1, 10, (ulong)userID, (ulong)userID, userData);
        }

        // The local player's controls: running right or standing still.
        private sealed class Controls : IInputDevice
        {
            public bool Right;
            public bool IsControllerConnected => false;
            public float Angle => 0f;
            public bool IsFiring => false;
            public PlayerInputState GetInput() => new PlayerInputState { MoveRight = Right };
        }

        // The frame loop: the network (in Host.RunFrame), then the client as its services run each
        // frame: the message queue, the network clock, the game's fixed steps while connected.
        private sealed class ClientLoop
        {
            public GameClient Client;
            public NorviRioCore Game;
            private float _accumulator;

            public void Run(Func<bool> done, int maxFrames)
            {
                for (int i = 0; i < maxFrames && !done(); i++)
                {
                    Host.RunFrame(FrameTime);
                    Client.PumpMessageQueue();
                    Client.NetworkTime += FrameTime;
                    if (Game == null || Client.Status != ConnectionStatus.Connected)
                        continue;
                    Game.Engine.NetworkTime = Client.NetworkTime;
                    float step = 1f / Game.Tickrate;
                    for (_accumulator += FrameTime; _accumulator >= step; _accumulator -= step)
                        Game.Tick(step);
                }
            }
        }

        [Fact]
        public void ClientJoinsAServerRoomAndFollowsItsEntities()
        {
            IDataService data = new DataService();
            WriteArenas(data);
            string manifest = Manifest();
            ulong protocolID = 0x4E52;
            byte[] key = RandomNumberGenerator.GetBytes(32);
            var server = new ZalbenexServer(1, 30, null, data, true, 1, manifest, protocolID, key, "127.0.0.1", string.Empty, 0,
                0, null, null, 0, new StorageService(), new CallbackDispatcher(), new SBMLog("server"), null, null);
            server.Start(false);
            try
            {
                var client = new GameClient(false);
                client.EntityTable.LoadTypes(manifest);
                var controls = new Controls();
                var loop = new ClientLoop { Client = client };
                int roomID = -1;
                bool connected = false;
                ushort playerID = 0;
                client.OnConnected += () => connected = true;
                client.OnJoinedRoom += (state, reader) =>
                {
                    NorviRioCore game = new NorviRioCore(data, new StorageService(), client, controls, new SBMLog("client"), null);
                    reader.SetState(state);
                    roomID = reader.ReadInt32();
                    game.LoadConfig(reader.ReadInt32());
                    game.Tickrate = reader.ReadByte();
                    game.LoadMap(reader.ReadInt32());
                    loop.Game = game;
                };
                client.OnEntitySpawned += e => loop.Game.Register((GameEntity)e);
                client.AddMessageListener(MsgType.MsgJoinRequestResponse, reader =>
                {
                    Assert.True(reader.ReadBool());
                    playerID = reader.ReadUInt16();
                    loop.Game.SetLocalPlayer(playerID);
                });
                // What the pawn's snapshots say its owner should correct to
                var corrections = new List<float>();
                client.OnPreSnapshotReceived += (e, prev, next) =>
                {
                    if (next is CharacterEntityNetState s && s.IsOwner)
                        corrections.Add(s.CorrectionPosX);
                };

                client.Connect(ConnectToken(protocolID, key, server.Server.Port, 7));
                loop.Run(() => loop.Game != null, 10);
                Assert.True(connected);
                Assert.Equal(ConnectionStatus.Connected, client.Status);
                var room = (ZalbenexRoom)server.Server.Rooms.Single(r => r.Clients.Count == 1);
                Assert.Equal(room.RoomID, roomID);
                // The game mode came with the room, which left its idle state once the client was in it
                Assert.Contains(client.NetworkedEntities, e => e is IGameMode);
                loop.Run(() => room.GameInstance.GameMode.State != GameState.Idle, 10);
                Assert.Equal(GameState.Skirmish, room.GameInstance.GameMode.State);

                // Joining the match and picking a loadout: the player and its pawn are created on the client, owned by it
                DataWriter w = client.BeginMessage(MsgType.MsgJoinRequest);
                w.WriteBits((byte)GameTeam.None, 4);
                client.EndMessage(w, QoSChannel.Reliable);
                loop.Run(() => playerID != 0, 10);
                w = client.BeginMessage(MsgType.MsgLoadout);
                w.WriteUInt16(playerID);
                w.WriteByte(0);
                client.EndMessage(w, QoSChannel.Reliable);
                CharacterEntity pawn = null;
                loop.Run(() => (pawn = client.NetworkedEntities.OfType<CharacterEntity>().FirstOrDefault(p => p.IsOwner)) != null, 10);
                Assert.NotNull(pawn);
                // A bot makes up the playlist's minimum of players, and plays with a pawn of its own
                BotPlayerController bot = client.NetworkedEntities.OfType<BotPlayerController>().Single();
                Assert.Contains(client.NetworkedEntities, e => e is CharacterEntity c && !c.IsOwner && c.Owner == bot);
                BasePlayerController player = client.NetworkedEntities.OfType<BasePlayerController>().Single(p => !(p is BotPlayerController));
                Assert.Equal(room.GetPlayer(room.Clients[0]).PlayerID, playerID);
                Assert.Equal(playerID, player.PlayerID);
                Assert.True(player.IsOwner);
                Assert.Same(pawn, player.ControlledEntity);

                // Standing, then running right: the server moves the pawn, and the snapshots bring it back
                var serverPawn = (CharacterEntity)room.GameInstance.Engine.FindByID(pawn.NetworkID);
                loop.Run(() => false, 60);
                float start = serverPawn.Position.X;
                controls.Right = true;
                loop.Run(() => false, 60);
                Assert.True(serverPawn.Position.X > start + 1f, $"server pawn at {serverPawn.Position.X}, started at {start}");
                Assert.InRange(corrections.Last(), start + 1f, serverPawn.Position.X);
                Assert.InRange(pawn.Position.X, start + 1f, serverPawn.Position.X + 1f);

                client.Disconnect();
                loop.Run(() => room.Clients.Count == 0, 5);
                Assert.Empty(room.Clients);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
