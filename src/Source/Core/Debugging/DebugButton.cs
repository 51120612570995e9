using System;

namespace Source.Core.Debugging
{
    /// <summary>
    ///     Marks a method as a debug script shown as a button.
    /// </summary>
    public class DebugButton : Attribute { }
}
