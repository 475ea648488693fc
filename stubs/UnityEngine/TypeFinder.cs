// Stand-in helper: finds the game's types by name in the loaded assemblies (for "m_Script" in asset files).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> s_cache = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<string, Type> s_byFullName = new Dictionary<string, Type>();
        private static readonly Dictionary<string, List<Type>> s_byShortName = new Dictionary<string, List<Type>>();

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_cache)
            {
                if (s_cache.TryGetValue(name, out Type cached))
                {
                    return cached;
                }
                string key = name.Split(',')[0].Trim();
                Type found = Lookup(key);
                if (found == null)
                {
                    LoadReferenced();
                    found = Lookup(key);
                }
                if (found != null)
                {
                    s_cache[name] = found;
                }
                return found;
            }
        }

        private static Type Lookup(string key)
        {
            Scan();
            if (s_byFullName.TryGetValue(key, out Type t))
            {
                return t;
            }
            return s_byShortName.TryGetValue(key, out List<Type> list) && list.Count == 1 ? list[0] : null;
        }

        private static void Scan()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(a) || a.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, x => x != null);
                }
                foreach (Type x in types)
                {
                    if (x.FullName == null)
                    {
                        continue;
                    }
                    s_byFullName.TryAdd(x.FullName.Replace('+', '.'), x);
                    s_byFullName.TryAdd(x.FullName, x);
                    if (!s_byShortName.TryGetValue(x.Name, out List<Type> list))
                    {
                        s_byShortName[x.Name] = list = new List<Type>();
                    }
                    list.Add(x);
                }
            }
        }

        private static void LoadReferenced()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic)
                {
                    continue;
                }
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    try
                    {
                        Assembly.Load(r);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
