// Stand-in for Unity's UnityEngine.ScriptableObject (a data asset).
using System;
using UnityStandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // A type that is abstract or not a ScriptableObject throws here; Unity logs an error
            // and returns null instead.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
