/*
 * Records how one contract type is provided by its container. The generic Binding's fluent calls
 * (AsSingle, AsTransient, AsPrefab) set the scope and implementation type on the shared base
 * fields. Each call returns the same object, so WithArguments and NonLazy refine that binding.
 * Each scope call sets Scope, so the last one made decides it.
 */
using System;
using System.Collections.Generic;

namespace SBM.DependencyInjection.Containers
{
    internal enum BindScope
    {
        Single,
        Instance,
        Transient,
        Prefab
    }

    /// <summary>
    /// One contract bound in a container: how it is provided and the instance once there is one.
    /// </summary>
    internal class Binding : IBindCondition
    {
        /// <summary>
        /// Shared empty array, so bindings without arguments allocate none.
        /// </summary>
        private static readonly object[] NoArguments = new object[0];

        internal readonly DiContainer Owner;
        internal readonly Type Contract;
        internal Type Implementation;
        internal BindScope Scope;
        internal object Instance;
        internal bool Created;
        internal bool Resolving;
        internal bool IsNonLazy;
        internal bool Persistent;
        internal UnityEngine.Object Prefab;
        internal object[] Arguments = NoArguments;
        internal readonly List<Action<object>> Waiting = new List<Action<object>>();

        internal Binding(DiContainer owner, Type contract)
        {
            Owner = owner;
            Contract = contract;
            // The implementation is the contract type itself until a scope call replaces it.
            Implementation = contract;
        }

        public IBindCondition WithArguments(params object[] args)
        {
            // A params call with a lone null passes a null array; it is kept as one null argument
            // instead.
            Arguments = args ?? new object[] { null };
            return this;
        }

        public void NonLazy()
        {
            IsNonLazy = true;
            Owner.OnNonLazy(this);
        }
    }

    internal sealed class Binding<TContract> : Binding, IBinding<TContract>
    {
        internal Binding(DiContainer owner) : base(owner, typeof(TContract))
        {
        }

        public IBindCondition AsSingle()
        {
            return Single(typeof(TContract), null);
        }

        public IBindCondition AsSingle(TContract instance)
        {
            return FromInstance(instance);
        }

        public IBindCondition AsSingle<TImpl>()
        {
            return Single(typeof(TImpl), null);
        }

        public IBindCondition AsSingle<TImpl>(TImpl instance)
        {
            return FromInstance(instance);
        }

        public IBindCondition AsSingle<TImpl>(params object[] args)
        {
            return Single(typeof(TImpl), args);
        }

        public IBindCondition AsTransient<TImpl>()
        {
            Scope = BindScope.Transient;
            Implementation = typeof(TImpl);
            return this;
        }

        public IBindCondition AsPrefab(UnityEngine.Object prefab, bool persistent = false)
        {
            Scope = BindScope.Prefab;
            Prefab = prefab;
            Persistent = persistent;
            return this;
        }

        public IBindCondition AsPrefab<TImpl>(TImpl prefab, bool persistent = false) where TImpl : UnityEngine.Object
        {
            Implementation = typeof(TImpl);
            // The cast selects the non-generic overload; without it this call would pick itself
            // again and recurse.
            return AsPrefab((UnityEngine.Object)prefab, persistent);
        }

        private IBindCondition Single(Type implementation, object[] args)
        {
            Scope = BindScope.Single;
            Implementation = implementation;
            // The parameterless AsSingle overloads pass null here, which leaves Arguments
            // unchanged.
            if (args != null)
            {
                WithArguments(args);
            }

            return this;
        }

        private IBindCondition FromInstance(object instance)
        {
            Scope = BindScope.Instance;
            Instance = instance;
            // A non-null instance records its runtime type, so a subclass bound to a base contract
            // records the subclass; a null instance keeps the contract type.
            Implementation = instance != null ? instance.GetType() : typeof(TContract);
            return this;
        }
    }
}
