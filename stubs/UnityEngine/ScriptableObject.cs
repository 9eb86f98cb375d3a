// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data asset.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            CoreClone.InitSerialized(so);
            EngineHost.CallMethod(so, "Awake", null, false);
            EngineHost.CallMethod(so, "OnEnable", null, false);
            return so;
        }
    }
}
