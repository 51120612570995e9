using System;

namespace SBM.DependencyInjection.Signals
{
    /// <summary>
    /// A synchronous multicast signal: Fire calls every handler registered at that moment.
    /// Bound in a container and injected by type; its handlers are cleared on Dispose.
    /// </summary>
    public class Signal : IDisposable
    {
        public event Action Event;

        public Signal()
        {
        }

        public void Fire()
        {
            Action handlers = Event;
            if (handlers != null)
            {
                handlers();
            }
        }

        public void Register(Action handler)
        {
            Event += handler;
        }

        public void UnRegister(Action handler)
        {
            Event -= handler;
        }

        public virtual void Dispose()
        {
            Event = null;
        }
    }

    /// <summary>
    /// A synchronous multicast signal with 1 argument: Fire calls every handler registered at that moment.
    /// Bound in a container and injected by type; its handlers are cleared on Dispose.
    /// </summary>
    public class Signal<T1> : IDisposable
    {
        public event Action<T1> Event;

        public Signal()
        {
        }

        public void Fire(T1 arg1)
        {
            Action<T1> handlers = Event;
            if (handlers != null)
            {
                handlers(arg1);
            }
        }

        public void Register(Action<T1> handler)
        {
            Event += handler;
        }

        public void UnRegister(Action<T1> handler)
        {
            Event -= handler;
        }

        public virtual void Dispose()
        {
            Event = null;
        }
    }

    /// <summary>
    /// A synchronous multicast signal with 2 arguments: Fire calls every handler registered at that moment.
    /// Bound in a container and injected by type; its handlers are cleared on Dispose.
    /// </summary>
    public class Signal<T1, T2> : IDisposable
    {
        public event Action<T1, T2> Event;

        public Signal()
        {
        }

        public void Fire(T1 arg1, T2 arg2)
        {
            Action<T1, T2> handlers = Event;
            if (handlers != null)
            {
                handlers(arg1, arg2);
            }
        }

        public void Register(Action<T1, T2> handler)
        {
            Event += handler;
        }

        public void UnRegister(Action<T1, T2> handler)
        {
            Event -= handler;
        }

        public virtual void Dispose()
        {
            Event = null;
        }
    }

    /// <summary>
    /// A synchronous multicast signal with 3 arguments: Fire calls every handler registered at that moment.
    /// Bound in a container and injected by type; its handlers are cleared on Dispose.
    /// </summary>
    public class Signal<T1, T2, T3> : IDisposable
    {
        public event Action<T1, T2, T3> Event;

        public Signal()
        {
        }

        public void Fire(T1 arg1, T2 arg2, T3 arg3)
        {
            Action<T1, T2, T3> handlers = Event;
            if (handlers != null)
            {
                handlers(arg1, arg2, arg3);
            }
        }

        public void Register(Action<T1, T2, T3> handler)
        {
            Event += handler;
        }

        public void UnRegister(Action<T1, T2, T3> handler)
        {
            Event -= handler;
        }

        public virtual void Dispose()
        {
            Event = null;
        }
    }

    /// <summary>
    /// A synchronous multicast signal with 4 arguments: Fire calls every handler registered at that moment.
    /// Bound in a container and injected by type; its handlers are cleared on Dispose.
    /// </summary>
    public class Signal<T1, T2, T3, T4> : IDisposable
    {
        public event Action<T1, T2, T3, T4> Event;

        public Signal()
        {
        }

        public void Fire(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Action<T1, T2, T3, T4> handlers = Event;
            if (handlers != null)
            {
                handlers(arg1, arg2, arg3, arg4);
            }
        }

        public void Register(Action<T1, T2, T3, T4> handler)
        {
            Event += handler;
        }

        public void UnRegister(Action<T1, T2, T3, T4> handler)
        {
            Event -= handler;
        }

        public virtual void Dispose()
        {
            Event = null;
        }
    }
}
