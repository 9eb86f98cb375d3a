// Stand-in for the Unity engine (UnityEngine): Resources, assets read from a folder on disk (Resources.Root).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static Resources() { Reset(); }
        public static string Root { get; set; }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(Root, path);
            var name = Path.GetFileName(path);
            if (systemTypeInstance == typeof(TextAsset))
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", "" })
                    if (File.Exists(full + ext)) return new TextAsset(File.ReadAllText(full + ext)) { name = name };
                return null;
            }
            var dir = Path.GetDirectoryName(full);
            bool exists = Directory.Exists(full) || (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Length > 0);
            if (!exists || systemTypeInstance.IsAbstract) return null;
            // A GameObject or Component type yields null here, though Unity returns the prefab or
            // its component stored at that path.
            Object o = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)
                ? ScriptableObject.CreateInstance(systemTypeInstance)
                : typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance == typeof(GameObject)
                    ? null
                    : (Object)Activator.CreateInstance(systemTypeInstance, true);
            if (o != null) o.name = name;
            return o;
        }

        internal static void Reset() { Root = Path.Combine(AppContext.BaseDirectory, "Resources"); }
    }
}
