/*
 * Adds client-side prediction, server reconciliation, remote interpolation and server rewind to
 * player-controlled entities. The owning client calls ProcessInput each tick: it simulates the
 * input, stores the predicted frame under a sequence number and periodically sends the recent
 * inputs. On the server, ServerHandleInput queues each new input, OnServerUpdate plays one per
 * tick and records rewind history, and GetEntityState reports the last sequence played. On the
 * owning client, SetEntityState checks that frame against its prediction and replays later inputs
 * on a mismatch. On other clients it fills the history that OnClientUpdate interpolates.
 * Subclasses supply frame capture, apply, encoding, interpolation, comparison and simulation.
 */
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorviRio.Core
{
	/// <summary>
	/// Keeps one counter per team; every team other than Team1 is counted in the second counter.
	/// Remove does not clamp, so a Remove without a matching Add drives a count negative.
	/// </summary>
	public class TargetSlotManager
	{
		private int _totalTargetingAlpha;
		private int _totalTargetingBravo;

		public TargetSlotManager()
		{
		}

		public void Clear()
		{
			_totalTargetingAlpha = 0;
			_totalTargetingBravo = 0;
		}

		public void Add( GameTeam team )
		{
			if ( team == GameTeam.Team1 )
			{
				_totalTargetingAlpha++;
			}
			else
			{
				_totalTargetingBravo++;
			}
		}

		public void Remove( GameTeam team )
		{
			if ( team == GameTeam.Team1 )
			{
				_totalTargetingAlpha--;
			}
			else
			{
				_totalTargetingBravo--;
			}
		}

		public int GetTotalTargetting( GameTeam team )
		{
			if ( team == GameTeam.Team1 )
			{
				return _totalTargetingAlpha;
			}
			return _totalTargetingBravo;
		}
	}

	public abstract class PlayableEntity<T, U, V, HistoryType> : ActorEntity<T, U>, IPlayableEntity
		where T : PlayableEntity<T, U, V, HistoryType>, new()
		where U : Data.PlayableEntityNetState, new()
		where V : struct
		where HistoryType : struct
	{
		/// <summary>
		/// Queue thresholds for ServerHandleInput: reaching Max discards queued inputs down to Min,
		/// and reaching Min resumes playback.
		/// </summary>
		public int ServerInputBufferMin;
		public int ServerInputBufferMax;

		// History

		private int _historyBufferCount;
		/// <summary>
		/// On non-owning clients, snapshots from the server with their timestamps, oldest first, at
		/// most 64.
		/// </summary>
		private StoredHistoryState[] _historyBuffer = new StoredHistoryState[64];

		// Rewindamajig

		private int _rewindBufferCount;
		/// <summary>
		/// On the server, one frame per server update, oldest first, at most 256; used by Rewind.
		/// </summary>
		private StoredHistoryState[] _rewindBuffer = new StoredHistoryState[256];
		/// <summary>
		/// The live frame captured by the first Rewind, held until Restore puts it back.
		/// </summary>
		private HistoryType? _restoreState = null;

		// Client & Server

		private int _inputBufferCount;
		/// <summary>
		/// On the owning client, each predicted input with its sequence and resulting frame, oldest
		/// first, at most 256.
		/// </summary>
		private StoredInputFrame[] _inputBuffer = new StoredInputFrame[256];
		protected SequenceNumber _sentInputSequence = 0;

		// Server-side

		private Queue<StoredInputFrame> _inputQueue;
		protected SequenceNumber _receivedInputSequence = 0;
		protected SequenceNumber _serverLastPlayedInputSequence = 0;
		private bool _isProcessingInputQueue;

		// Client-side

		private float _inputSendTimer;

		/// <summary>
		/// Caps how many inputs one message carries; InputSendRate 20 sends a message every 0.05
		/// seconds.
		/// </summary>
		public int MaxInputBuffer = 32;
		public int InputSendRate = 20;
		public float InterpolationBackTime = 0.2f;

		public abstract void AddForce( Vector2D force );

		[JsonIgnore]
		public virtual Vector2D Velocity { get { return Vector2D.Zero; } set { } }

		protected override bool AutoSerializePositionAngle => false;

		[JsonIgnore]
		public bool WasDisabled { get; set; }

		[JsonIgnore]
		public int InputQueueCount { get { return _inputQueue.Count; } }
		[JsonIgnore]
		public bool DisableRewinding { get; set; }

		public override StateType GetEntityState<StateType>( IServerClient targetClient, bool isInitialState )
		{
			var state = base.GetEntityState<StateType>( targetClient, isInitialState );

			// Lets the owning client find which of its predictions this snapshot confirms.
			state.LastProcessedInputSequence = _serverLastPlayedInputSequence;

			var frame = GetFrame();
			StoreFrame( frame, state );

			return state;
		}

		public override void SetEntityState( U state, double timestamp )
		{
			base.SetEntityState( state, timestamp );

			var lastProcessedSequence = (SequenceNumber)state.LastProcessedInputSequence;
			var frame = ReadFrame( state );

			if ( IsOwner )
			{
				// Nothing has been predicted yet, so the server frame is taken as is.
				if ( _inputBufferCount == 0 )
				{
					SetFrame( frame );
					return;
				}

				int updateStart = -1;

				for ( int i = _inputBufferCount - 1; i >= 0; i-- )
				{
					if ( _inputBuffer[i].FrameNumber == lastProcessedSequence )
					{
						updateStart = i;
						break;
					}
				}

				// The confirmed sequence is no longer buffered, for example after being shifted
				// out, so the snapshot is ignored.
				if ( updateStart == -1 )
				{
					return;
				}

				var storedFrame = _inputBuffer[updateStart];

				// check for desync
				if ( CompareDesync( storedFrame.State, frame ) )
				{
					var prevState = GetFrame();
					SetFrame( frame );

					// we are de-synced. fix up by replaying inputs
					_inputBuffer[updateStart].State = frame;
					// Example: the server confirms sequence 10 and the buffer holds 10 to 14.
					// Inputs 11 to 14 are re-simulated with isReplay true, and their stored frames
					// are overwritten so later snapshots compare against corrected predictions.
					for ( int i = updateStart + 1; i < _inputBufferCount; i++ )
					{
						ProcessInputFrame( _inputBuffer[i].Input, ref _inputBuffer[i].Meta, _inputBuffer[i].DT, true );
						_inputBuffer[i].State = GetFrame();
					}

					var correctState = _inputBuffer[_inputBufferCount - 1].State;
					OnDesync( prevState, correctState );
				}
			}
			else
			{
				// When full, every entry moves down one place and the newest goes last. This keeps
				// timestamps ascending for the search in OnClientUpdate.
				if ( _historyBufferCount == _historyBuffer.Length )
				{
					// circular buffer

					for ( int i = 0; i < _historyBuffer.Length - 1; i++ )
					{
						_historyBuffer[i].State = _historyBuffer[i + 1].State;
						_historyBuffer[i].Timestamp = _historyBuffer[i + 1].Timestamp;
					}

					_historyBuffer[_historyBufferCount - 1].Set( ref frame, ref timestamp );
				}
				else
				{
					_historyBuffer[_historyBufferCount].Set( ref frame, ref timestamp );
					_historyBufferCount++;
				}
			}
		}

		public override void OnStart()
		{
			base.OnStart();

			// The first update with an empty queue turns this off again until ServerHandleInput
			// has buffered ServerInputBufferMin inputs.
			_isProcessingInputQueue = true;
			_inputQueue = new Queue<StoredInputFrame>();
			_receivedInputSequence = 0;
			// Set one step behind 0, the client's first sequence number, so the first input
			// received counts as newer.
			_receivedInputSequence.Decrement();
			_sentInputSequence = 0;
			_inputBufferCount = 0;
			_historyBufferCount = 0;
			_serverLastPlayedInputSequence = 0;
			_inputSendTimer = 0f;

			GameInstance.RegisterPawn( this );
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			GameInstance.UnregisterPawn( this );
		}

		public override CloneType CloneEntity<CloneType>()
		{
			var clone = base.CloneEntity<CloneType>();

			clone.MaxInputBuffer = MaxInputBuffer;
			clone.InputSendRate = InputSendRate;
			clone.ServerInputBufferMin = ServerInputBufferMin;
			clone.ServerInputBufferMax = ServerInputBufferMax;
			clone.InterpolationBackTime = InterpolationBackTime;

			return clone;
		}

		public override void OnServerUpdate( float dt )
		{
			base.OnServerUpdate( dt );

			// Without an owner, no input is played and no rewind history is recorded.
			if ( Owner == null )
			{
				Logger.LogWarning("PlayableEntity has no assigned owner: " + NetworkID.Value);
				return;
			}

			if ( Owner.OwnerClient == null )
			{
				// if the owner is an AI process their input now
				var meta = new V();
				ProcessInputFrame( Owner.GetInput(), ref meta, dt, false );
			}
			else
			{
				// owner is a player
				// process the input received from the client

				if ( _isProcessingInputQueue )
				{
					// process from input queue

					if ( _inputQueue.Count == 0 )
					{
						// Playback pauses until ServerHandleInput refills the queue to
						// ServerInputBufferMin. The server thus rebuffers instead of playing each
						// input the moment it arrives.
						_isProcessingInputQueue = false;
					}
					else
					{
						var queuedInput = _inputQueue.Dequeue();
						// Recorded before simulation so the next GetEntityState reports this
						// sequence.
						_serverLastPlayedInputSequence = queuedInput.FrameNumber;

						ProcessInputFrame( queuedInput.Input, ref queuedInput.Meta, dt, false );

						// Any movement, fire, secondary or perk input counts as activity; Dodge
						// and Angle alone do not.
						if ( queuedInput.Input.MoveLeft || queuedInput.Input.MoveRight || queuedInput.Input.MoveUp || queuedInput.Input.MoveDown ||
							queuedInput.Input.Fire || queuedInput.Input.IsSecondary || queuedInput.Input.UsePerk )
						{
							Owner.TouchInputIdle();
						}
					}
				}
			}

			// Record the history for usage with rewinds

			var storedHist = new StoredHistoryState()
			{
				State = GetFrame(),
				Timestamp = Engine.NetworkTime
			};

			// History is recorded every server update, including AI ticks and ticks with playback
			// paused, stamped with the current network time.
			if ( _rewindBufferCount == _rewindBuffer.Length )
			{
				// circular buffer

				for ( int i = 0; i < _rewindBuffer.Length - 1; i++ )
				{
					_rewindBuffer[i] = _rewindBuffer[i + 1];
				}

				_rewindBuffer[_rewindBufferCount - 1] = storedHist;
			}
			else
			{
				_rewindBuffer[_rewindBufferCount] = storedHist;
				_rewindBufferCount++;
			}
		}

		public override void OnClientUpdate( float dt )
		{
			base.OnClientUpdate( dt );

			if ( !IsOwner )
			{
				// Rendering InterpolationBackTime (0.2 s) in the past leaves snapshots on both
				// sides of the displayed time.
				var frameTime = Engine.NetworkTime - InterpolationBackTime;

				// find the next closest time

				int rightHist = 0;
				// The search starts at 1 so rightHist - 1 is valid. rightHist stays 0 when there
				// are fewer than two snapshots or none is at or after frameTime, and the frame is
				// then left unchanged.
				for ( int i = 1; i < _historyBufferCount; i++ )
				{
					if ( _historyBuffer[i].Timestamp >= frameTime )
					{
						rightHist = i;
						break;
					}
				}

				if ( rightHist == 0 )
					return;

				var left = _historyBuffer[rightHist - 1];
				var right = _historyBuffer[rightHist];
				var leftTime = left.Timestamp;
				var rightTime = right.Timestamp;
				var time = rightTime - leftTime;
				// Example: left 10.0, right 10.1, frameTime 10.05 gives 0.5. If frameTime is
				// before left, the non-positive value is passed on unscaled.
				var factor = (float)(frameTime - leftTime);

				if ( factor > 0f )
				{
					factor /= (float)time;
				}

				// interpolate

				var interpState = InterpolateFrame( left.State, right.State, factor );
				SetFrame( interpState );
			}
		}

		/// <summary>
		/// Returns true without changing anything when rewinding is disabled. Otherwise it applies
		/// the newest record at or before toTime and returns false if there is none. Only the first
		/// call before Restore saves the live frame, so repeated rewinds still restore the
		/// original.
		/// </summary>
		public bool Rewind( double toTime )
		{
			if ( DisableRewinding )
				return true;

			if ( _restoreState == null ) _restoreState = GetFrame();

			if ( _rewindBufferCount == 0 )
				return false;

			int targetIdx = -1;
			for ( int i = _rewindBufferCount - 1; i >= 0; i-- )
			{
				if ( _rewindBuffer[i].Timestamp <= toTime )
				{
					targetIdx = i;
					break;
				}
			}

			if ( targetIdx == -1 )
				return false;

			SetFrame( _rewindBuffer[targetIdx].State );
			return true;
		}

		/// <summary>
		/// Must follow Rewind. It reapplies the saved live frame and clears it so the next Rewind
		/// captures a fresh one.
		/// </summary>
		public void Restore()
		{
			if ( DisableRewinding )
				return;

			if ( _restoreState == null )
			{
				Logger.LogError( "Failed to restore frame - no restore state was set! Did you mismatch calls to Rewind/Restore?" );
				return;
			}

			SetFrame( _restoreState.Value );
			_restoreState = null;
		}

		public void ServerHandleInput( DataReader reader )
		{
			// Holds the number of inputs after the first one, because the client writes count - 1.
			var numInputs = reader.ReadVarUInt16();

			// a client sends at most MaxInputBuffer inputs (and never more than it has buffered) per message
			if ( numInputs >= MathUtils.Min( MaxInputBuffer, _inputBuffer.Length ) )
			{
				return;
			}

			var seq = (SequenceNumber)reader.ReadUInt16();
			var input = new PlayerInputState();
			input.Deserialize( reader );

			// Each message repeats up to MaxInputBuffer recent inputs. Only sequences newer than
			// the highest received are queued, so repeats are dropped and a lost message is
			// covered by the next.
			if ( seq > _receivedInputSequence )
			{
				_receivedInputSequence = seq;
				var newState = new StoredInputFrame()
				{
					Input = input,
					FrameNumber = seq
				};
				_inputQueue.Enqueue( newState );
			}

			for ( int i = 0; i < numInputs; i++ )
			{
				var nextInput = new PlayerInputState();
				// Each input is decoded against the one decoded just before it, matching the order
				// the client wrote them.
				nextInput.DeserializeDelta( input, reader );
				seq.Increment();

				if ( seq > _receivedInputSequence )
				{
					_receivedInputSequence = seq;
					var newState = new StoredInputFrame()
					{
						Input = nextInput,
						FrameNumber = _receivedInputSequence
					};
					_inputQueue.Enqueue( newState );
				}

				input = nextInput;
			}

			float dT = GameInstance.Timestep;

			// Example: Min 2 and Max 6 with 6 queued gives 4 inputs dropped without simulation,
			// but still marked as played.
			if ( _inputQueue.Count >= ServerInputBufferMax )
			{
				// queue is too full. remove inputs to reduce latency/sync with client

				while ( _inputQueue.Count > ServerInputBufferMin )
				{
					var queuedInput = _inputQueue.Dequeue();
					_serverLastPlayedInputSequence = queuedInput.FrameNumber;

					if ( queuedInput.Input.MoveLeft || queuedInput.Input.MoveRight || queuedInput.Input.MoveUp || queuedInput.Input.MoveDown ||
						queuedInput.Input.Fire || queuedInput.Input.IsSecondary || queuedInput.Input.UsePerk )
					{
						Owner.TouchInputIdle();
					}
				}
			}

			if ( _inputQueue.Count >= ServerInputBufferMin )
			{
				_isProcessingInputQueue = true;
			}
		}

		public virtual void OnControlBegin( BasePlayerController controller ) { }
		public virtual void OnControlEnd( BasePlayerController controller ) { }

		/// <summary>
		/// Searches the input buffer newest to oldest. If the sequence is not found, it returns
		/// false with a default meta.
		/// </summary>
		public bool GetMeta( SequenceNumber frameNumber, out V meta )
		{
			meta = new V();

			int processStart = -1;

			for ( int i = _inputBufferCount - 1; i >= 0; i-- )
			{
				if ( _inputBuffer[i].FrameNumber == frameNumber )
				{
					processStart = i;
					break;
				}
			}

			if ( processStart == -1 )
			{
				return false;
			}

			var storedFrame = _inputBuffer[processStart];
			meta = storedFrame.Meta;
			return true;
		}

		public void StoreMeta( SequenceNumber frameNumber, V meta )
		{
			int processStart = -1;

			for ( int i = _inputBufferCount - 1; i >= 0; i-- )
			{
				if ( _inputBuffer[i].FrameNumber == frameNumber )
				{
					processStart = i;
					break;
				}
			}

			if ( processStart == -1 )
			{
				return;
			}

			// StoredInputFrame is a struct, so the modified copy has to be written back into the
			// array.
			var storedFrame = _inputBuffer[processStart];
			storedFrame.Meta = meta;
			_inputBuffer[processStart] = storedFrame;
		}

		/// <summary>
		/// Simulates the input at once, stores the result under the current sequence, then advances
		/// the sequence for the next call.
		/// </summary>
		public void ProcessInput( PlayerInputState input, float dt )
		{
			ClientModifyInputFrame( ref input );

			var inputFrame = new StoredInputFrame();
			inputFrame.Input = input;
			inputFrame.FrameNumber = _sentInputSequence;
			inputFrame.DT = dt;
			ProcessInputFrame( input, ref inputFrame.Meta, dt, false );
			inputFrame.State = GetFrame();
			_sentInputSequence.Increment();

			if ( _inputBufferCount == _inputBuffer.Length )
			{
				// circular buffer

				for ( int i = 0; i < _inputBuffer.Length - 1; i++ )
				{
					_inputBuffer[i] = _inputBuffer[i + 1];
				}

				_inputBuffer[_inputBufferCount - 1] = inputFrame;
			}
			else
			{
				_inputBuffer[_inputBufferCount] = inputFrame;
				_inputBufferCount++;
			}

			_inputSendTimer += dt;

			if ( _inputSendTimer >= 1f / InputSendRate )
			{
				// Reset to zero rather than reduced by the interval, so leftover time is
				// discarded.
				_inputSendTimer = 0f;

				var writer = Engine.ClientContext.BeginMessage( (ushort)BuiltInMessageTypes.PlayerInput );

				// Example: 256 buffered and MaxInputBuffer 32 gives off 224, sending entries 224
				// to 255.
				var count = MathUtils.Min( MaxInputBuffer, _inputBufferCount );
				var off = _inputBufferCount - count;
				writer.WriteUInt16( Owner.PlayerID );
				writer.WriteVarUInt16( (ushort)(count - 1) ); // -1 to make sure we read at least 1 input state
				// The oldest sent input is written in full with its sequence; each later one is a
				// delta against the one before it.
				var prev = _inputBuffer[off];
				writer.WriteUInt16( (ushort)prev.FrameNumber );
				prev.Input.Serialize( writer );

				for ( int i = 1; i < count; i++ )
				{
					var curr = _inputBuffer[i + off];
					curr.Input.SerializeDelta( prev.Input, writer );
					prev = curr;
				}

				// An unreliable channel is enough because each message resends the recent inputs.
				Engine.ClientContext.EndMessage( writer, QoSChannel.Unreliable );
			}
		}

		protected virtual void OnDesync( HistoryType prevState, HistoryType correctState ) { }
		protected virtual void ClientModifyInputFrame( ref PlayerInputState input ) { }

		protected abstract HistoryType GetFrame();
		protected abstract void SetFrame( HistoryType frame );
		protected abstract HistoryType ReadFrame( U state );
		protected abstract void StoreFrame( HistoryType frame, U state );
		protected abstract HistoryType InterpolateFrame( HistoryType lhs, HistoryType rhs, float t );
		protected abstract bool CompareDesync( HistoryType lhs, HistoryType rhs ); // true if desynced
		protected abstract void ProcessInputFrame( PlayerInputState input, ref V meta, float dt, bool isReplay );

		/// <summary>
		/// One frame paired with the network time it belongs to.
		/// </summary>
		private struct StoredHistoryState
		{
			public HistoryType State;
			public double Timestamp;

			public void Set( ref HistoryType state, ref double timestamp )
			{
				State = state;
				Timestamp = timestamp;
			}

			public void Copy( ref StoredHistoryState other )
			{
				State = other.State;
				Timestamp = other.Timestamp;
			}
		}

		/// <summary>
		/// Everything needed to replay one input: the sequence, the dt it ran with, the meta it
		/// produced and the frame that resulted.
		/// </summary>
		private struct StoredInputFrame
		{
			public HistoryType State;
			public PlayerInputState Input;
			public V Meta;
			public SequenceNumber FrameNumber;
			public float DT;
		}
	}
}
