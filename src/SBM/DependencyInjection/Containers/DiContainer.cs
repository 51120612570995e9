using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SBM.Dispatching;
using SBM.DependencyInjection.Context;
using SBM.Logging;
using SBM.Tickers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SBM.DependencyInjection.Containers
{
    /// <summary>
    /// The container behind every context. It holds the bindings made by installers, builds and injects what
    /// they describe (constructor injection, then <see cref="InjectAttribute"/> properties), and drives the
    /// lifecycle of everything it built or injected: Initialize, LateInitialize, Tick, LateTick, VariableTick,
    /// EarlyDispose and Dispose.
    /// A contract is looked up in this container, then in its cross-links, then in its parent; a contract
    /// bound nowhere resolves to null (callers check for it).
    /// A container with no parent also provides the framework's services: ISBMLog, ICoroutine, CallbackDispatcher.
    /// </summary>
    public sealed class DiContainer : IContainer
    {
        /// <summary>
        /// Phases in the order a container passes through them; Track reads them to choose between
        /// queuing initialization and running it at once, and Disposed makes Track and Dispose
        /// return early.
        /// </summary>
        private enum State
        {
            Installing,
            Initializing,
            LateInitializing,
            Running,
            Disposed
        }

        /// <summary>
        /// DeclaredOnly is needed because PropertiesWith walks the base types itself; without it an
        /// inherited public property would be listed once per level.
        /// </summary>
        private const BindingFlags MemberFlags =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Weakly keyed, so an entry does not keep its object alive; Inject checks it so an object
        /// is filled and tracked by one container at most.
        /// </summary>
        private static readonly ConditionalWeakTable<object, DiContainer> Owners = new ConditionalWeakTable<object, DiContainer>();
        /// <summary>
        /// Per target, the last value set on each delay-inject property, so DelayInject can tell a
        /// new value from the same one given again.
        /// </summary>
        private static readonly ConditionalWeakTable<object, Dictionary<PropertyInfo, object>> DelayInjected =
            new ConditionalWeakTable<object, Dictionary<PropertyInfo, object>>();
        /// <summary>
        /// Property lists per concrete type, shared by all containers and guarded by a lock in
        /// PropertiesWith.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> InjectProperties = new Dictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<Type, PropertyInfo[]> DelayInjectProperties = new Dictionary<Type, PropertyInfo[]>();
        /// <summary>
        /// Containers in construction order, each removed on Dispose; loops read it from the end to
        /// get the newest first.
        /// </summary>
        private static readonly List<DiContainer> LiveContainers = new List<DiContainer>();

        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        /// <summary>
        /// Registration order for ResolveNonLazy; Register drops a replaced binding from it so it
        /// matches _bindings one to one.
        /// </summary>
        private readonly List<Binding> _bindingOrder = new List<Binding>();
        private readonly List<DiContainer> _links = new List<DiContainer>();
        /// <summary>
        /// Everything this container took in, searched by FindLive.
        /// </summary>
        private readonly List<object> _tracked = new List<object>();
        /// <summary>
        /// Objects waiting for Initialize and LateInitialize until Initialize runs; emptied once
        /// the late pass ends.
        /// </summary>
        private readonly List<object> _initQueue = new List<object>();
        /// <summary>
        /// Objects with delay-inject properties or DelayedInitialize, revisited whenever this or
        /// another container starts running.
        /// </summary>
        private readonly List<object> _listeners = new List<object>();
        private readonly List<ITickable> _tickables = new List<ITickable>();
        private readonly List<ILateTickable> _lateTickables = new List<ILateTickable>();
        private readonly List<IVariableTickable> _variableTickables = new List<IVariableTickable>();
        private readonly List<IGizmoTicker> _gizmoTickers = new List<IGizmoTicker>();
        private readonly List<IEarlyDisposable> _earlyDisposables = new List<IEarlyDisposable>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly ISBMLog _logger = new SBMLog(nameof(DiContainer));
        /// <summary>
        /// Starts at Installing, the enum's first value.
        /// </summary>
        private State _state;

        public DiContainer(DiContainer parent = null)
        {
            Parent = parent;

            // The container is bound to IContainer as an instance already marked Created, so
            // Produce hands it out without injecting or tracking it.
            Binding self = Register(typeof(IContainer), new Binding<IContainer>(this));
            self.Scope = BindScope.Instance;
            self.Instance = this;
            self.Created = true;

            // A root container provides the framework services; child containers reach them
            // through the parent lookup.
            if (parent == null)
            {
                Bind<ISBMLog>().AsSingle(new SBMLog());
                BindSelf<CallbackDispatcher>();
                Bind<ICoroutine>().AsSingle<CoroutineRunner>();
            }

            // Added last, so newer containers sit at the end of the list.
            LiveContainers.Add(this);
        }

        public DiContainer Parent { get; }

        /// <summary>
        /// True once Initialize and LateInitialize have run; objects injected from then on are initialized at once.
        /// </summary>
        public bool IsRunning => _state == State.Running;

        /// <summary>
        /// The container whose <see cref="Instantiate{T}"/> is copying a prefab now (it runs the copy's contexts).
        /// </summary>
        internal static DiContainer Instantiating { get; private set; }

        public IBinding<TContract> Bind<TContract>()
        {
            // Registered at once, so a second Bind of the same contract replaces the first even
            // before an AsSingle call.
            var binding = new Binding<TContract>(this);
            Register(typeof(TContract), binding);
            return binding;
        }

        public IBindCondition BindSelf<TContract>()
        {
            return Bind<TContract>().AsSingle();
        }

        /// <summary>
        /// Makes this container also resolve through <paramref name="other"/> (before its parent).
        /// </summary>
        public void AddLink(DiContainer other)
        {
            // Duplicates and the container itself are ignored; longer cycles among links are
            // stopped by the visited set in FindBinding.
            if (other != null && other != this && !_links.Contains(other))
            {
                _links.Add(other);
            }
        }

        public bool HasBinding(Type contract)
        {
            // Only looks the binding up; nothing is built.
            return FindBinding(contract, new HashSet<DiContainer>()) != null;
        }

        public T Resolve<T>()
        {
            // A null result or an object not of type T gives default(T).
            return Resolve(typeof(T)) is T value ? value : default(T);
        }

        /// <summary>
        /// The instance bound to <paramref name="contract"/> here or in a linked or parent container, or null.
        /// </summary>
        public object Resolve(Type contract)
        {
            Binding binding = FindBinding(contract, new HashSet<DiContainer>());
            // The binding's Owner produces it rather than this container, which matters when the
            // binding came from a link or the parent.
            return binding != null ? binding.Owner.Produce(binding) : null;
        }

        /// <summary>
        /// Fills the object's <see cref="InjectAttribute"/> properties and takes it into this container's
        /// lifecycle, unless a container already did so.
        /// </summary>
        public void Inject(object target)
        {
            // A second Inject of the same object, from any container, does nothing: no refill and
            // no second tracking.
            if (target == null || Owners.TryGetValue(target, out _))
            {
                return;
            }

            // Recorded before the properties are filled, so a cycle that leads back to this object
            // stops at the check above.
            Owners.Add(target, this);
            InjectInto(target);
            // Properties are set before Track, so an Initialize run at once in Track already sees
            // them.
            Track(target);
        }

        /// <summary>
        /// Fills the object's <see cref="InjectAttribute"/> properties only; its owner drives its lifecycle.
        /// </summary>
        public void InjectOnly(object target)
        {
            if (target != null)
            {
                // No owner is recorded, so a later Inject can still take the object in.
                InjectInto(target);
            }
        }

        /// <summary>
        /// Injects every behaviour of the hierarchy under <paramref name="root"/>, except the parts that hold a
        /// context of their own other than <paramref name="self"/>; those contexts are returned.
        /// </summary>
        public List<ContextBehaviour> InjectGameObject(GameObject root, ContextBehaviour self = null)
        {
            var nested = new List<ContextBehaviour>();
            if (root != null)
            {
                InjectHierarchy(root.transform, self, nested);
            }

            return nested;
        }

        /// <summary>
        /// Instantiates the prefab and injects the copy (its nested contexts are built as children of this container).
        /// </summary>
        public T Instantiate<T>(T prefab, Transform parent = null) where T : Object
        {
            if (prefab == null)
            {
                return null;
            }

            // The outer value is saved and restored in finally, so a nested Instantiate inside the
            // copy, or an exception, leaves the outer one in place.
            DiContainer outer = Instantiating;
            Instantiating = this;
            T copy;
            try
            {
                // Unity runs Awake of active copied objects inside Instantiate, so code there sees
                // this container as Instantiating.
                copy = parent != null ? Object.Instantiate(prefab, parent) : Object.Instantiate(prefab);
            }
            finally
            {
                Instantiating = outer;
            }

            // The copy may be a GameObject, a Component, or another kind of object, which is
            // injected directly below.
            GameObject gameObject = copy as GameObject;
            if (gameObject == null && copy is Component component)
            {
                gameObject = component.gameObject;
            }

            if (gameObject != null)
            {
                // Each context found in the copy is handed this container through Run; its subtree
                // was skipped by InjectGameObject.
                foreach (ContextBehaviour context in InjectGameObject(gameObject))
                {
                    context.Run(this);
                }
            }
            else
            {
                Inject(copy);
            }

            return copy;
        }

        /// <summary>
        /// Builds the NonLazy bindings and injects the bound instances.
        /// </summary>
        public void ResolveNonLazy()
        {
            for (int i = 0; i < _bindingOrder.Count; i++)
            {
                Binding binding = _bindingOrder[i];
                // Instance bindings are produced too, so a given instance is injected and tracked
                // now even if nothing resolves it.
                if (binding.IsNonLazy || binding.Scope == BindScope.Instance)
                {
                    Produce(binding);
                }
            }
        }

        /// <summary>
        /// Calls Initialize, then LateInitialize, on everything taken in so far, then delay-injects the listeners.
        /// <paramref name="beforeLate"/> runs between the two (the nested contexts, which the LateInitialize calls
        /// may already use).
        /// </summary>
        public void Initialize(Action beforeLate = null)
        {
            // Runs once, from Installing; later calls return.
            if (_state != State.Installing)
            {
                return;
            }

            _state = State.Initializing;
            // Example: three objects queued, so the first pass returns 3; if beforeLate takes in
            // two more, they are queued because the state is still Initializing, and the second
            // pass initializes indices 3 and 4.
            int initialized = InitializeQueued(0);
            beforeLate?.Invoke();
            // What the nested contexts built here is initialized before the late pass, as what was built before
            InitializeQueued(initialized);

            // From here Track no longer queues: an object taken in during the late pass gets
            // Initialize and LateInitialize at once.
            _state = State.LateInitializing;
            for (int i = 0; i < _initQueue.Count; i++)
            {
                if (_initQueue[i] is ILateInitialize lateInitialize)
                {
                    Safe(lateInitialize.LateInitialize);
                }
            }

            _initQueue.Clear();
            _state = State.Running;

            _listeners.RemoveAll(IsDestroyed);
            // A snapshot, as DelayedInitialize may take in new objects that Track adds to
            // _listeners.
            foreach (object listener in _listeners.ToArray())
            {
                // Forced: each own listener gets DelayedInitialize once even if nothing changed,
                // and a property bound nowhere here falls back to the newest running container
                // that binds it.
                DelayInject(listener, this, null, true);
            }

            // Listeners of containers already running get this container's bindings first.
            // Example: a listener in running container A wants X, bound only in this container B;
            // B resolves X, sets it, and DelayedInitialize runs because the value is new.
            foreach (DiContainer other in LiveContainers.ToArray())
            {
                if (other != this && other.IsRunning)
                {
                    other._listeners.RemoveAll(IsDestroyed);
                    foreach (object listener in other._listeners.ToArray())
                    {
                        DelayInject(listener, this, other, false);
                    }
                }
            }
        }

        /// <summary>
        /// Calls Initialize on the queued objects from <paramref name="from"/> on (those queued meanwhile too); where it ended.
        /// </summary>
        private int InitializeQueued(int from)
        {
            // Count is read on every step, so objects queued by an Initialize call are reached in
            // the same pass.
            for (; from < _initQueue.Count; from++)
            {
                if (_initQueue[from] is IInitialize initialize)
                {
                    Safe(initialize.Initialize);
                }
            }

            return from;
        }

        public void Tick()
        {
            for (int i = 0; i < _tickables.Count; i++)
            {
                ITickable tickable = _tickables[i];
                if (IsDestroyed(tickable))
                {
                    // Destroyed Unity objects are removed; i-- keeps the next element from being
                    // skipped after the shift.
                    _tickables.RemoveAt(i--);
                    continue;
                }

                Safe(tickable.Tick);
            }

            // Variable tickables run after all regular tickables, in the same Tick.
            for (int i = 0; i < _variableTickables.Count; i++)
            {
                IVariableTickable tickable = _variableTickables[i];
                if (IsDestroyed(tickable))
                {
                    _variableTickables.RemoveAt(i--);
                    continue;
                }

                // ConditionalRate is read inside Safe, so an exception from it is logged like one
                // from VariableTick.
                Safe(() =>
                {
                    if (tickable.ConditionalRate)
                    {
                        tickable.VariableTick();
                    }
                });
            }
        }

        public void LateTick()
        {
            for (int i = 0; i < _lateTickables.Count; i++)
            {
                ILateTickable tickable = _lateTickables[i];
                if (IsDestroyed(tickable))
                {
                    // Same removal as in Tick: destroyed entries leave the list and the index
                    // steps back.
                    _lateTickables.RemoveAt(i--);
                    continue;
                }

                Safe(tickable.LateTick);
            }
        }

        public void DrawGizmos()
        {
            // A snapshot; destroyed tickers are skipped here but stay in the list.
            foreach (IGizmoTicker ticker in _gizmoTickers.ToArray())
            {
                if (!IsDestroyed(ticker))
                {
                    Safe(ticker.OnDrawGizmos);
                }
            }
        }

        /// <summary>
        /// EarlyDispose, then Dispose, on everything this container took in; the container is unusable afterwards.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing.
            if (_state == State.Disposed)
            {
                return;
            }

            _state = State.Disposed;
            // Removed before the callbacks run, so FindLive, ResolveRunning and other containers'
            // delay-inject passes no longer reach it.
            LiveContainers.Remove(this);

            // Every EarlyDispose runs before any Dispose, each in the order the objects were taken
            // in.
            foreach (IEarlyDisposable disposable in _earlyDisposables.ToArray())
            {
                Safe(disposable.EarlyDispose);
            }

            foreach (IDisposable disposable in _disposables.ToArray())
            {
                Safe(disposable.Dispose);
            }

            // Owners entries stay, so objects this container took in are still skipped by Inject
            // elsewhere.
            _tickables.Clear();
            _lateTickables.Clear();
            _variableTickables.Clear();
            _gizmoTickers.Clear();
            _earlyDisposables.Clear();
            _disposables.Clear();
            _listeners.Clear();
            _tracked.Clear();
        }

        /// <summary>
        /// The container that took <paramref name="target"/> in, or null.
        /// </summary>
        public static DiContainer OwnerOf(object target)
        {
            return target != null && Owners.TryGetValue(target, out DiContainer owner) ? owner : null;
        }

        /// <summary>
        /// An object of type <paramref name="type"/> already built or injected by any live container, newest first.
        /// </summary>
        public static object FindLive(Type type)
        {
            // Newest container first; within one container the oldest tracked object matches
            // first.
            for (int i = LiveContainers.Count - 1; i >= 0; i--)
            {
                foreach (object tracked in LiveContainers[i]._tracked)
                {
                    if (type.IsInstanceOfType(tracked) && !IsDestroyed(tracked))
                    {
                        return tracked;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the target's <see cref="DelayInjectAttribute"/> properties from <paramref name="first"/>, else from
        /// <paramref name="second"/> (forced: else from the newest running container that binds it, as a context that
        /// started earlier could not reach the target yet), then calls DelayedInitialize when forced or when a property
        /// got a new value.
        /// </summary>
        public static void DelayInject(object target, DiContainer first, DiContainer second, bool force)
        {
            if (target == null)
            {
                return;
            }

            // Creates the per-target record on first use.
            Dictionary<PropertyInfo, object> given = DelayInjected.GetValue(target, _ => new Dictionary<PropertyInfo, object>());
            bool changed = false;
            foreach (PropertyInfo property in PropertiesWith(target.GetType(), typeof(DelayInjectAttribute), DelayInjectProperties))
            {
                // Example: first is B and second is A, not forced; if B resolves nothing for the
                // type, A is asked; if neither does, the property keeps its value. Each Resolve
                // also walks links and the parent.
                object value = first?.Resolve(property.PropertyType) ?? second?.Resolve(property.PropertyType) ??
                    (force ? ResolveRunning(property.PropertyType) : null);
                // A null never clears a property, and the same instance given again does not count
                // as a change.
                if (value != null && (!given.TryGetValue(property, out object old) || !ReferenceEquals(old, value)))
                {
                    property.SetValue(target, value);
                    given[property] = value;
                    changed = true;
                }
            }

            if ((force || changed) && target is IDelayedInitialize delayed)
            {
                Safe(delayed.DelayedInitialize);
            }
        }

        private static object ResolveRunning(Type contract)
        {
            for (int i = LiveContainers.Count - 1; i >= 0; i--)
            {
                // Only the container's own bindings are checked, not its links or parent, so a
                // child does not answer for its parent's binding.
                if (LiveContainers[i].IsRunning && LiveContainers[i]._bindings.ContainsKey(contract))
                {
                    return LiveContainers[i].Resolve(contract);
                }
            }

            return null;
        }

        internal void OnNonLazy(Binding binding)
        {
            // While installing nothing is built here; ResolveNonLazy picks the binding up later
            // through IsNonLazy.
            if (_state != State.Installing)
            {
                Produce(binding);
            }
        }

        private Binding Register(Type contract, Binding binding)
        {
            // A replaced binding leaves the order list, so it is never produced by ResolveNonLazy.
            if (_bindings.TryGetValue(contract, out Binding old))
            {
                _bindingOrder.Remove(old);
            }

            _bindings[contract] = binding;
            _bindingOrder.Add(binding);
            return binding;
        }

        private Binding FindBinding(Type contract, HashSet<DiContainer> visited)
        {
            // A container reached twice, through a cycle of links or a link that is also the
            // parent, is searched once.
            if (!visited.Add(this))
            {
                return null;
            }

            if (_bindings.TryGetValue(contract, out Binding binding))
            {
                return binding;
            }

            foreach (DiContainer link in _links)
            {
                binding = link.FindBinding(contract, visited);
                if (binding != null)
                {
                    return binding;
                }
            }

            // The parent is asked last, after every link.
            return Parent?.FindBinding(contract, visited);
        }

        private object Produce(Binding binding)
        {
            switch (binding.Scope)
            {
                // The given object is injected on the first produce only; later ones return it as
                // it is.
                case BindScope.Instance:
                    if (!binding.Created)
                    {
                        binding.Created = true;
                        Inject(binding.Instance);
                    }

                    return binding.Instance;

                // No binding is passed, so nothing is stored: every resolve builds, injects and
                // tracks a new object.
                case BindScope.Transient:
                    return Create(binding.Implementation, binding.Arguments, null);

                case BindScope.Prefab:
                    // Created is set before instantiating, so a resolve of the same binding during
                    // the copy returns the current Instance and does not copy twice.
                    if (!binding.Created)
                    {
                        binding.Created = true;
                        binding.Instance = InstantiatePrefab(binding);
                    }

                    return binding.Instance;

                default:
                    if (!binding.Created)
                    {
                        // Example: A's constructor needs B and B's needs A; producing A marks it
                        // Resolving, building B asks for A again, this check logs the cycle, and B
                        // gets null for A.
                        if (binding.Resolving)
                        {
                            _logger.LogError("Circular dependency while building {0}", binding.Implementation);
                            return null;
                        }

                        binding.Resolving = true;
                        try
                        {
                            Create(binding.Implementation, binding.Arguments, binding);
                        }
                        finally
                        {
                            // Reset in finally, so an exception does not leave the binding marked
                            // as in progress.
                            binding.Resolving = false;
                        }
                    }

                    return binding.Instance;
            }
        }

        private object Create(Type type, object[] args, Binding single)
        {
            object instance = Construct(type, args);
            // The singleton is stored before its injection, so a property cycle back to it finds
            // it already built.
            if (single != null)
            {
                single.Instance = instance;
                single.Created = true;
                // Runs setters that InjectInto queued for properties needing this object while it
                // was under construction.
                single.Waiting.ForEach(set => set(instance));
            }

            // A null from a failed construction is stored as the singleton's instance, and Inject
            // returns at once on it.
            Inject(instance);
            return instance;
        }

        private object Construct(Type type, object[] args)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                _logger.LogError("Cannot build {0}: it is abstract", type);
                return null;
            }

            // Components get a new GameObject named after the type; the root container keeps it
            // across scene loads. AddComponent runs Awake before any injection.
            if (typeof(Component).IsAssignableFrom(type))
            {
                var gameObject = new GameObject(type.Name);
                if (Parent == null)
                {
                    Object.DontDestroyOnLoad(gameObject);
                }

                return gameObject.AddComponent(type);
            }

            // The constructor with the most parameters wins, public or not; among equal counts the
            // first reflection returns is used.
            ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                // No constructor found, as for a struct without one, so the default value is
                // created.
                return Activator.CreateInstance(type);
            }

            ParameterInfo[] parameters = constructor.GetParameters();
            var values = new object[parameters.Length];
            // Marks arguments already given, so each one fills at most one parameter.
            var used = new bool[args.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                // Priority per parameter: an unused argument of the type, then a binding, then an
                // unused null argument. Example: constructor (ILog log, int n, Foo f) with args
                // {5, null}, ILog bound: log is resolved, n takes 5, f takes the null.
                int arg = NextArgument(args, used, parameterType, false);
                if (arg < 0 && HasBinding(parameterType))
                {
                    values[i] = Resolve(parameterType);
                    continue;
                }

                if (arg < 0)
                {
                    arg = NextArgument(args, used, parameterType, true);
                }

                if (arg >= 0)
                {
                    used[arg] = true;
                    values[i] = args[arg];
                }
                else if (parameters[i].HasDefaultValue)
                {
                    // With nothing to match, the declared default is used, else the type's default
                    // for value types; reference parameters stay null.
                    values[i] = parameters[i].DefaultValue;
                }
                else if (parameterType.IsValueType)
                {
                    values[i] = Activator.CreateInstance(parameterType);
                }
            }

            try
            {
                // An exception from the constructor is logged unwrapped and the result is null.
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                _logger.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// The first unused argument of the parameter's type, or with <paramref name="nulls"/> the first unused null
        /// (an argument left empty, which fills a reference parameter the container can't).
        /// </summary>
        private static int NextArgument(object[] args, bool[] used, Type parameterType, bool nulls)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (used[i])
                {
                    continue;
                }

                // In null mode only null arguments for reference parameters qualify; in type mode
                // a null never does, as IsInstanceOfType(null) is false.
                if (nulls ? args[i] == null && !parameterType.IsValueType : parameterType.IsInstanceOfType(args[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private object InstantiatePrefab(Binding binding)
        {
            if (binding.Prefab == null)
            {
                _logger.LogError("No prefab bound for {0}", binding.Contract);
                return null;
            }

            // Goes through Instantiate, so the copy is injected and its nested contexts run.
            Object copy = Instantiate(binding.Prefab);
            GameObject gameObject = copy as GameObject ?? (copy as Component)?.gameObject;
            if (binding.Persistent && gameObject != null)
            {
                Object.DontDestroyOnLoad(gameObject);
            }

            if (gameObject == null)
            {
                return copy;
            }

            // A GameObject contract gets the whole copied object.
            if (binding.Contract == typeof(GameObject))
            {
                return gameObject;
            }

            // The implementation is used when it is assignable to the contract, else the contract;
            // GetComponent searches the copy's root only and gives null if absent.
            Type wanted = binding.Implementation != null && binding.Contract.IsAssignableFrom(binding.Implementation)
                ? binding.Implementation
                : binding.Contract;
            return gameObject.GetComponent(wanted);
        }

        private void InjectHierarchy(Transform node, ContextBehaviour self, List<ContextBehaviour> nested)
        {
            ContextBehaviour context = node.GetComponent<ContextBehaviour>();
            // A node with another context is left to it with its whole subtree; the context is
            // collected and the walk stops there.
            if (context != null && context != self)
            {
                nested.Add(context);
                return;
            }

            foreach (MonoBehaviour behaviour in node.GetComponents<MonoBehaviour>())
            {
                // Entries that compare equal to null and the contexts themselves are skipped.
                if (behaviour != null && !(behaviour is ContextBehaviour))
                {
                    Inject(behaviour);
                }
            }

            // Depth first: a node's behaviours are injected before its children's.
            for (int i = 0; i < node.childCount; i++)
            {
                InjectHierarchy(node.GetChild(i), self, nested);
            }
        }

        private void InjectInto(object target)
        {
            foreach (PropertyInfo property in PropertiesWith(target.GetType(), typeof(InjectAttribute), InjectProperties))
            {
                // A member whose object is still being constructed (a cycle through it) is set once that object is built
                Binding building = FindBinding(property.PropertyType, new HashSet<DiContainer>());
                // The property's type is still under construction, so a setter is queued on the
                // binding and Create runs it once the object exists.
                if (building != null && building.Resolving && !building.Created)
                {
                    building.Waiting.Add(built => property.SetValue(target, built));
                    continue;
                }

                object value = Resolve(property.PropertyType);
                // A null result leaves the property as it was.
                if (value != null)
                {
                    property.SetValue(target, value);
                }
            }
        }

        private void Track(object target)
        {
            // Objects taken in after disposal get their owner and properties but join no lifecycle
            // list.
            if (_state == State.Disposed)
            {
                return;
            }

            _tracked.Add(target);
            if (target is ITickable tickable)
            {
                _tickables.Add(tickable);
            }

            if (target is ILateTickable lateTickable)
            {
                _lateTickables.Add(lateTickable);
            }

            if (target is IVariableTickable variableTickable)
            {
                _variableTickables.Add(variableTickable);
            }

            if (target is IGizmoTicker gizmoTicker)
            {
                _gizmoTickers.Add(gizmoTicker);
            }

            if (target is IEarlyDisposable earlyDisposable)
            {
                _earlyDisposables.Add(earlyDisposable);
            }

            if (target is IDisposable disposable)
            {
                _disposables.Add(disposable);
            }

            if (target is IInitialize || target is ILateInitialize)
            {
                // Installing or Initializing: queued for Initialize. Later states: Initialize and
                // then LateInitialize run at once.
                if (_state == State.Installing || _state == State.Initializing)
                {
                    _initQueue.Add(target);
                }
                else
                {
                    if (target is IInitialize initialize)
                    {
                        Safe(initialize.Initialize);
                    }

                    if (target is ILateInitialize lateInitialize)
                    {
                        Safe(lateInitialize.LateInitialize);
                    }
                }
            }

            if (target is IDelayedInitialize ||
                PropertiesWith(target.GetType(), typeof(DelayInjectAttribute), DelayInjectProperties).Length > 0)
            {
                _listeners.Add(target);
                // Only a running container delay-injects at once; before that the listener waits
                // for the pass at the end of Initialize.
                if (_state == State.Running)
                {
                    DelayInject(target, this, null, true);
                }
            }
        }

        private static PropertyInfo[] PropertiesWith(Type type, Type attribute, Dictionary<Type, PropertyInfo[]> cache)
        {
            // Locked because the caches are static and shared by all containers.
            lock (cache)
            {
                if (cache.TryGetValue(type, out PropertyInfo[] found))
                {
                    return found;
                }

                var properties = new List<PropertyInfo>();
                // Walks the base types up to object, as private properties of a base type are not
                // returned for the derived one.
                for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
                {
                    foreach (PropertyInfo property in current.GetProperties(MemberFlags))
                    {
                        // Setters may be private; attributes count when inherited from an
                        // overridden property.
                        if (property.GetSetMethod(true) != null && Attribute.IsDefined(property, attribute, true))
                        {
                            properties.Add(property);
                        }
                    }
                }

                found = properties.ToArray();
                cache[type] = found;
                return found;
            }
        }

        private static bool IsDestroyed(object target)
        {
            // Unity objects compare equal to null once destroyed while the reference is still set;
            // other objects never count as destroyed.
            return target is Object unityObject && unityObject == null;
        }

        private static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so one failing callback does not stop the
                // rest of the loop.
                Debug.LogException(e);
            }
        }
    }
}
