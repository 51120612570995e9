using System;

namespace SBM.DependencyInjection
{
    /// <summary>
    /// Marks a property that is filled later, when a context or a <see cref="Installers.DelayInstaller"/> makes
    /// more bindings available; the holder is told through <see cref="IDelayedInitialize"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DelayInjectAttribute : Attribute
    {
    }
}
