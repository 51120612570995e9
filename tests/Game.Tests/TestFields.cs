using System;
using System.Reflection;

namespace Game.Tests
{
    /// <summary>
    /// Sets a serialized field as a scene or prefab would fill it (the field may be private, on a base class).
    /// </summary>
    internal static class TestFields
    {
        public static void SetField(object target, string field, object value)
        {
            // GetField never returns a private field declared on a base class, so each type up the
            // chain is asked in turn.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            // No type in the chain declares the field, so the name is thrown back.
            throw new ArgumentException(field);
        }
    }
}
