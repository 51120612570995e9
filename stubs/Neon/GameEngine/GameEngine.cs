// Stand-in for the Neon engine's Neon.Core.GameEngine.GameEngine: one simulation's entity list on the
// client or the server side. Instantiate/Register/FindByID, a Tick that pre-updates and updates the
// enabled entities and then disposes and releases the destroyed ones, lag-compensation rewind, and
// the console commands ([Command] methods) bound from objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.Server;
using Neon.Core.Server.CommandSystem;
using Neon.Debug;
using Neon.Logging;

namespace Neon.Core.GameEngine
{
    public class GameEngine
    {
        private readonly List<GameEntity> _entities = new List<GameEntity>();
        private readonly List<IRewindable> _rewound = new List<IRewindable>();
        private readonly Dictionary<string, (object Target, MethodInfo Method, CommandContext Context)> _commands =
            new Dictionary<string, (object, MethodInfo, CommandContext)>(StringComparer.OrdinalIgnoreCase);

        public GameEngine(ILog logger, IDebugDrawer debugDrawer, IGameClient clientContext)
        {
            Logger = logger;
            DebugDrawer = debugDrawer;
            ClientContext = clientContext;
            ContextType = GameContext.Client;
            EntityTable = (clientContext as GameClient)?.EntityTable ?? new EntityTable();
        }

        public GameEngine(ILog logger, IDebugDrawer debugDrawer, IServerRoom serverContext)
        {
            Logger = logger;
            DebugDrawer = debugDrawer;
            ServerContext = serverContext;
            ContextType = GameContext.Server;
            EntityTable = serverContext?.Server?.EntityTable ?? new EntityTable();
        }

        public GameContext ContextType { get; }
        public IGameClient ClientContext { get; }
        public IServerRoom ServerContext { get; }
        public ILog Logger { get; }
        public IDebugDrawer DebugDrawer { get; }
        public EntityTable EntityTable { get; set; }

        /// <summary>Seconds; the client sets it from the connection every frame, the server's Tick advances it.</summary>
        public double NetworkTime { get; set; }

        public IList<GameEntity> Entities => _entities;

        /// <summary>Clones the template and registers the clone.</summary>
        public T Instantiate<T>(T template) where T : GameEntity
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));
            T entity = (T)template.Clone();
            Register(entity);
            return entity;
        }

        public void Register(GameEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (entity.Engine == this)
                return;
            entity.Engine = this;
            entity.IsDestroyed = false;
            _entities.Add(entity);
        }

        public GameEntity FindByID(NetworkEntityID id)
        {
            if (id.Value == 0)
                return null;
            for (int i = 0; i < _entities.Count; ++i)
                if (_entities[i].NetworkID == id)
                    return _entities[i];
            return null;
        }

        public T FindByID<T>(NetworkEntityID id) where T : GameEntity
        {
            return FindByID(id) as T;
        }

        public void Tick(float dt)
        {
            if (ContextType == GameContext.Server)
                NetworkTime += dt;

            // Entities added during this tick are ticked from the next one
            int count = _entities.Count;
            for (int i = 0; i < count; ++i)
            {
                GameEntity e = _entities[i];
                if (e.Enabled && !e.IsDestroyed)
                    e.PreUpdate(dt);
            }
            for (int i = 0; i < count && i < _entities.Count; ++i)
            {
                GameEntity e = _entities[i];
                if (e.Enabled && !e.IsDestroyed)
                    e.Update(dt);
            }

            RemoveDestroyed();
        }

        private void RemoveDestroyed()
        {
            for (int i = _entities.Count - 1; i >= 0; --i)
            {
                GameEntity e = _entities[i];
                if (!e.IsDestroyed)
                    continue;
                _entities.RemoveAt(i);
                try
                {
                    e.Dispose();
                }
                catch (Exception ex)
                {
                    if (Logger == null) throw;
                    Logger.LogException(ex);
                }
                e.Enabled = false;
                e.Generation++;
                e.Release();
                e.Engine = null;
            }
        }

        public void DrawDebugOverlay()
        {
            for (int i = 0; i < _entities.Count; ++i)
                if (!_entities[i].IsDestroyed)
                    _entities[i].DrawDebugOverlay();
        }

        /// <summary>Moves every rewindable entity back to where it was at the given time.</summary>
        public bool Rewind(double toTime)
        {
            Restore();
            bool any = false;
            for (int i = 0; i < _entities.Count; ++i)
            {
                if (_entities[i] is IRewindable r && !_entities[i].IsDestroyed && r.Rewind(toTime))
                {
                    _rewound.Add(r);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Puts back every entity that the last Rewind moved.</summary>
        public void Restore()
        {
            for (int i = 0; i < _rewound.Count; ++i)
                _rewound[i].Restore();
            _rewound.Clear();
        }

        /// <summary>Binds the target's public or private [Command] methods, by their command name.</summary>
        public void BindCommands(object target)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MethodInfo m in target.GetType().GetMethods(flags))
            {
                CommandAttribute attr = m.GetCustomAttribute<CommandAttribute>();
                if (attr != null)
                    _commands[attr.Name] = (m.IsStatic ? null : target, m, attr.Context);
            }
        }

        private static string[] SplitCommand(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new string[0];
            text = text.Trim();
            if (text.StartsWith("/"))
                text = text.Substring(1);
            return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>True when the first word of the text names a bound command.</summary>
        public bool IsCommandString(string text)
        {
            string[] parts = SplitCommand(text);
            return parts.Length > 0 && _commands.ContainsKey(parts[0]);
        }

        /// <summary>
        /// Runs a bound command with the words after its name as arguments. A server command runs
        /// only in a server engine. False when the command is unknown, in the wrong context or its
        /// arguments don't parse.
        /// </summary>
        public bool ExecuteCommand(string text)
        {
            string[] parts = SplitCommand(text);
            if (parts.Length == 0 || !_commands.TryGetValue(parts[0], out var cmd))
                return false;
            if (cmd.Context == CommandContext.Server && ContextType != GameContext.Server)
            {
                Logger?.LogWarning("Command {0} runs on the server only", parts[0]);
                return false;
            }
            if (cmd.Context == CommandContext.Client && ContextType != GameContext.Client)
                return false;

            ParameterInfo[] ps = cmd.Method.GetParameters();
            if (parts.Length - 1 < ps.Length)
            {
                Logger?.LogWarning("Command {0} takes {1} argument(s)", parts[0], ps.Length);
                return false;
            }
            object[] args = new object[ps.Length];
            try
            {
                for (int i = 0; i < ps.Length; ++i)
                {
                    Type t = ps[i].ParameterType;
                    string s = parts[i + 1];
                    args[i] = t == typeof(bool)
                        ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("on", StringComparison.OrdinalIgnoreCase))
                        : t == typeof(string) ? s : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                Logger?.LogWarning("Bad arguments for command {0}: {1}", parts[0], e.Message);
                return false;
            }
            cmd.Method.Invoke(cmd.Target, args);
            return true;
        }
    }
}
