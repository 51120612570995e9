using System;

namespace SBM.DependencyInjection
{
    /// <summary>
    /// Marks a property that the container fills when it injects the object (any visibility, base classes included).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class InjectAttribute : Attribute
    {
    }
}
