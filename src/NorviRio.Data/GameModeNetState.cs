/*
 * Carries the match-wide state of a game mode: host, mode and map identifiers, phase, game time
 * and two team scores. The full and delta encodings mirror each other. The scores travel only when
 * IsTeamBased is set, and in the delta path they are delta-encoded only when prev was also
 * team-based; otherwise they are written in full. Instances are pooled per type through Get and
 * Dispose.
 */
using Neon.Core.Utils;
using Neon.Core.IO;
using System;

namespace NorviRio.Data
{
    [System.Serializable]
    public class GameModeNetState : LogicalEntityNetState
    {
        public int CustomGameHostUserID;
        public int GameModeID;
        public uint GamePhase;
        public double GameTime;
        public int MapID;
        public bool IsTeamBased;
        public short Team1Score;
        public short Team2Score;

        /// <summary>
        /// Copies each field by hand into a pooled instance, so a new field must be added here as
        /// well as to all four wire methods.
        /// </summary>
        public new GameModeNetState CloneDirect()
        {
            GameModeNetState n = GameModeNetState.Get();
            n.CustomGameHostUserID = this.CustomGameHostUserID;
            n.GameModeID = this.GameModeID;
            n.GamePhase = this.GamePhase;
            n.GameTime = this.GameTime;
            n.MapID = this.MapID;
            n.IsTeamBased = this.IsTeamBased;
            n.Team1Score = this.Team1Score;
            n.Team2Score = this.Team2Score;
            return n;
        }

        public override ISerializable Clone()
        {
            return CloneDirect();
        }

        public static new GameModeNetState Get()
        {
            return ObjectPool<GameModeNetState>.Get();
        }
        
        public override void Dispose()
        {
            ObjectPool<GameModeNetState>.Return(this);
        }

        public override void Serialize(IDataWriter writer)
        {
            base.Serialize(writer);
            writer.WriteVarInt32(CustomGameHostUserID);
            writer.WriteVarInt32(GameModeID);
            // A full snapshot writes only 4 bits of GamePhase, so the phase must stay within 0–15
            // to read back unchanged. The delta path carries it as a full uint delta instead.
            writer.WriteBits(GamePhase, 4);
            writer.WriteDouble(GameTime);
            writer.WriteVarInt32(MapID);
            writer.WriteBool(IsTeamBased);
            // When IsTeamBased is clear, no scores are written, and Deserialize leaves Team1Score
            // and Team2Score at their previous values.
            if (IsTeamBased) {
                writer.WriteVarInt16(Team1Score);
                writer.WriteVarInt16(Team2Score);
            }
        }

        public override void Deserialize(DataReader reader)
        {
            base.Deserialize(reader);
            CustomGameHostUserID = reader.ReadVarInt32();
            GameModeID = reader.ReadVarInt32();
            GamePhase = reader.ReadBits(4);
            GameTime = reader.ReadDouble();
            MapID = reader.ReadVarInt32();
            IsTeamBased = reader.ReadBool();
            if (IsTeamBased) {
                Team1Score = reader.ReadVarInt16();
                Team2Score = reader.ReadVarInt16();
            }
        }

        public override void DeltaSerialize(ISerializable prev, IDataWriter writer)
        {
            // Throws InvalidOperationException for a null prev or a prev of another type, then
            // passes the call to the typed overload.
            if (!(prev is GameModeNetState)) throw new InvalidOperationException();
            DeltaSerialize((GameModeNetState)prev, writer);
        }

        public void DeltaSerialize(GameModeNetState prev, IDataWriter writer)
        {
            // Runs the base delta first, which writes nothing at the LogicalEntityNetState level,
            // so the bytes of this class start the stream.
            base.DeltaSerialize((LogicalEntityNetState)prev, writer);
            writer.WriteInt32Delta(prev.CustomGameHostUserID, CustomGameHostUserID, true);
            writer.WriteInt32Delta(prev.GameModeID, GameModeID, true);
            writer.WriteUInt32Delta(prev.GamePhase, GamePhase, true);
            writer.WriteDoubleDelta(prev.GameTime, GameTime);
            writer.WriteInt32Delta(prev.MapID, MapID, true);
            writer.WriteBool(IsTeamBased);
            // prev's scores can serve as the base for deltas only if prev was team-based, since
            // otherwise they were never sent. A switch to team-based play writes them in full
            // once.
            if (IsTeamBased) {
                if (prev.IsTeamBased) {
                    writer.WriteInt16Delta(prev.Team1Score, Team1Score, true);
                    writer.WriteInt16Delta(prev.Team2Score, Team2Score, true);
                } else {
                    writer.WriteVarInt16(Team1Score);
                    writer.WriteVarInt16(Team2Score);
                }
            }
        }

        public override void DeltaDeserialize(ISerializable prev, DataReader reader)
        {
            if (!(prev is GameModeNetState)) throw new InvalidOperationException();
            DeltaDeserialize((GameModeNetState)prev, reader);
        }

        public void DeltaDeserialize(GameModeNetState prev, DataReader reader)
        {
            base.DeltaDeserialize((LogicalEntityNetState)prev, reader);
            CustomGameHostUserID = reader.ReadInt32Delta(prev.CustomGameHostUserID, true);
            GameModeID = reader.ReadInt32Delta(prev.GameModeID, true);
            GamePhase = reader.ReadUInt32Delta(prev.GamePhase, true);
            GameTime = reader.ReadDoubleDelta(prev.GameTime);
            MapID = reader.ReadInt32Delta(prev.MapID, true);
            IsTeamBased = reader.ReadBool();
            // Must branch on the same two flags as DeltaSerialize to stay aligned with the stream.
            if (IsTeamBased) {
                if (prev.IsTeamBased) {
                    Team1Score = reader.ReadInt16Delta(prev.Team1Score, true);
                    Team2Score = reader.ReadInt16Delta(prev.Team2Score, true);
                } else {
                    Team1Score = reader.ReadVarInt16();
                    Team2Score = reader.ReadVarInt16();
                }
            }
        }
    }
}
