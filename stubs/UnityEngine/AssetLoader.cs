// Stand-in for Unity's asset database at run time (stand-in only API): loads .asset/.prefab JSON, images,
// UXML and USS from the Assets folder by project path; Resources and Addressables go through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class AssetLoader
    {
        internal static readonly string[] Extensions = { ".asset", ".prefab", ".png", ".jpg", ".uxml", ".uss" };
        private static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Object> s_files = new Dictionary<string, Object>(StringComparer.Ordinal);

        // Full file path of a project path such as "Assets/Data/Prefabs/Plate.prefab".
        public static string ToFullPath(string projectPath)
        {
            string p = projectPath.Replace('\\', '/');
            if (Path.IsPathRooted(p))
            {
                return p;
            }
            if (p.StartsWith("Assets/", StringComparison.Ordinal))
            {
                p = p.Substring("Assets/".Length);
            }
            return Path.Combine(Application.AssetsRoot, p);
        }

        // Loads (cached) the asset at a project path as the given type; a component type gives the prefab root's component.
        // Missing file or wrong type gives null.
        public static Object LoadAtPath(string projectPath, Type type)
        {
            if (string.IsNullOrEmpty(projectPath))
            {
                return null;
            }
            type ??= typeof(Object);
            string full = Path.GetFullPath(ToFullPath(projectPath));
            if (s_cache.TryGetValue((full, type), out Object hit) && hit)
            {
                return hit;
            }
            if (!File.Exists(full))
            {
                return null;
            }
            Object result = null;
            try
            {
                result = Load(full, type);
            }
            catch (Exception e)
            {
                Debug.LogError($"Could not load asset '{projectPath}': {e.Message}");
                Debug.LogException(e);
            }
            if (result != null && !type.IsInstanceOfType(result))
            {
                result = null;
            }
            if (result != null)
            {
                s_cache[(full, type)] = result;
            }
            return result;
        }

        public static T LoadAtPath<T>(string projectPath) where T : Object => (T)LoadAtPath(projectPath, typeof(T));

        internal static void ClearCache()
        {
            s_cache.Clear();
            s_files.Clear();
        }

        // Forgets one file's loaded asset (Addressables.Release of its last handle).
        internal static void Forget(string projectPath)
        {
            string full = Path.GetFullPath(ToFullPath(projectPath));
            s_files.Remove(full);
            foreach ((string, Type) key in s_cache.Keys.Where(k => k.Item1 == full).ToList())
            {
                s_cache.Remove(key);
            }
        }

        private static Object Load(string full, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(full);
            switch (Path.GetExtension(full).ToLowerInvariant())
            {
                case ".asset":
                    return LoadFile(full, () => UnityJson.LoadScriptableObject(full, name, type));
                case ".prefab":
                    var go = (GameObject)LoadFile(full, () => UnityJson.LoadPrefab(full, name));
                    if (go != null && typeof(Component).IsAssignableFrom(type))
                    {
                        return go.GetComponent(type);
                    }
                    return go;
                // Image files are never read: a Sprite request gets an empty Sprite, any other a 1
                // by 1 Texture2D named after the file, where Unity imports the image's pixels.
                case ".png":
                case ".jpg":
                    if (typeof(Sprite).IsAssignableFrom(type))
                    {
                        return new Sprite { name = name };
                    }
                    return new Texture2D(1, 1) { name = name };
                case ".uxml":
                    return LoadFile(full, () =>
                    {
                        VisualTreeAsset tree = VisualTreeAsset.LoadFromFile(full);
                        if (tree != null)
                        {
                            tree.name = name;
                        }
                        return tree;
                    });
                case ".uss":
                    // The file's text is never parsed, so this StyleSheet holds only a name,
                    // unlike Unity's imported sheet with its rules.
                    return LoadFile(full, () => new StyleSheet { name = name });
                default:
                    return null;
            }
        }

        // One object per file, whatever type it is asked as.
        private static Object LoadFile(string full, Func<Object> load)
        {
            if (s_files.TryGetValue(full, out Object o) && o)
            {
                return o;
            }
            o = load();
            s_files[full] = o;
            return o;
        }

        // The loader registers an asset before filling it, so references back to it resolve.
        internal static void Register(string full, Object o) => s_files[full] = o;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string ext in AssetLoader.Extensions)
            {
                // Only the top-level Assets/Resources folder is searched, where Unity merges every
                // folder named Resources; extensions are tried in the order of Extensions and the
                // first file that loads as the type wins.
                string projectPath = "Assets/Resources/" + path + ext;
                if (File.Exists(AssetLoader.ToFullPath(projectPath)))
                {
                    Object o = AssetLoader.LoadAtPath(projectPath, systemTypeInstance);
                    if (o != null)
                    {
                        return o;
                    }
                }
            }
            return null;
        }

        internal static void ClearCache() => AssetLoader.ClearCache();
    }
}
