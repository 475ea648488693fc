// Stand-in for Unity's serialized-asset reading: .asset and .prefab files are JSON (see the shared contract),
// filled with Newtonsoft by Unity's field rules; UnityEngine.Object fields hold asset paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class UnityJson
    {
        [ThreadStatic]
        private static GameObject s_prefabRoot;

        /// <summary>
        /// Unity never leaves a plain [Serializable] class field null after loading. Here, JSON
        /// null for such a field gives null.
        /// </summary>
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectReferenceConverter(), new PolymorphicConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        });

        // Fills an object's serialized fields from a JSON object (keys are the C# field names).
        public static void Populate(JObject json, object target)
        {
            var data = (JObject)json.DeepClone();
            data.Remove("m_Script");
            data.Remove("m_Name");
            data.Remove("$type");
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                    {
                        if (data[f.Name] == null && data[old.oldName] != null)
                        {
                            data[f.Name] = data[old.oldName];
                            data.Remove(old.oldName);
                        }
                    }
                }
            }
            using JsonReader reader = data.CreateReader();
            Serializer.Populate(reader, target);
        }

        internal static ScriptableObject LoadScriptableObject(string full, string name, Type requested)
        {
            JObject json = JObject.Parse(File.ReadAllText(full));
            Type type = TypeFinder.Find((string)json["m_Script"]);
            if (type == null && requested != null && typeof(ScriptableObject).IsAssignableFrom(requested) && !requested.IsAbstract)
            {
                type = requested;
            }
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError($"Asset '{full}': unknown ScriptableObject type '{json["m_Script"]}'");
                return null;
            }
            ScriptableObject so = ScriptableObject.CreateRaw(type);
            so.name = (string)json["m_Name"] ?? name;
            AssetLoader.Register(full, so);
            Populate(json, so);
            ScriptableObject.WakeUp(so);
            return so;
        }

        internal static GameObject LoadPrefab(string full, string name)
        {
            JObject json = JObject.Parse(File.ReadAllText(full));
            var components = new List<(Component, JObject)>();
            GameObject root;
            GameObject.s_templateDepth++;
            try
            {
                root = BuildNode(json, null, components);
            }
            finally
            {
                GameObject.s_templateDepth--;
            }
            if (json["name"] == null)
            {
                root.name = name;
            }
            AssetLoader.Register(full, root);
            GameObject previous = s_prefabRoot;
            s_prefabRoot = root;
            try
            {
                foreach ((Component c, JObject data) in components)
                {
                    Populate(data, c);
                    if (c is Behaviour b && data["enabled"] is JToken e && e.Type == JTokenType.Boolean)
                    {
                        b._enabled = (bool)e;
                    }
                }
            }
            finally
            {
                s_prefabRoot = previous;
            }
            return root;
        }

        private static GameObject BuildNode(JObject json, Transform parent, List<(Component, JObject)> components)
        {
            var go = new GameObject((string)json["name"] ?? "GameObject");
            go.tag = (string)json["tag"] ?? "Untagged";
            go.layer = (int?)json["layer"] ?? 0;
            go._activeSelf = (bool?)json["active"] ?? true;
            Transform t = go.transform;
            if (json["position"] is JObject p)
            {
                t.localPosition = p.ToObject<Vector3>(Serializer);
            }
            if (json["euler"] is JObject e)
            {
                t.localRotation = Quaternion.Euler(e.ToObject<Vector3>(Serializer));
            }
            if (json["rotation"] is JObject r)
            {
                t.localRotation = r.ToObject<Quaternion>(Serializer);
            }
            if (json["scale"] is JObject s)
            {
                t.localScale = s.ToObject<Vector3>(Serializer);
            }
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            var claimed = new HashSet<Component>();
            if (json["components"] is JArray list)
            {
                foreach (JObject data in list.OfType<JObject>())
                {
                    string script = (string)data["m_Script"];
                    Type type = TypeFinder.Find(script);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning($"Prefab '{go.name}': unknown component type '{script}'");
                        continue;
                    }
                    Component c = go._components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                    claimed.Add(c);
                    components.Add((c, data));
                }
            }
            if (json["children"] is JArray children)
            {
                foreach (JObject child in children.OfType<JObject>())
                {
                    BuildNode(child, go.transform, components);
                }
            }
            return go;
        }

        // A reference inside a prefab to its own hierarchy: "" or "." is the root, "Child/Grandchild" a path below it.
        internal static Object ResolveInPrefab(string path, Type type)
        {
            if (s_prefabRoot == null)
            {
                return null;
            }
            Transform t = path == "" || path == "." ? s_prefabRoot.transform : s_prefabRoot.transform.Find(path.TrimStart('.', '/'));
            if (t == null)
            {
                return null;
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return t.gameObject;
            }
            return t.gameObject.GetComponent(type);
        }

        internal static bool IsStubBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        // Unity's rules: public fields and [SerializeField]/[SerializeReference] private ones (inherited too), no properties;
        // stand-in components also take their public settable properties (collider size, isTrigger ...).
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                bool stubComponent = objectType.Assembly == Cloner.StubAssembly && typeof(Component).IsAssignableFrom(objectType);
                for (Type t = objectType; t != null && !IsStubBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            continue;
                        }
                        // Unlike Unity, a field also counts when it has [JsonProperty]. Its type
                        // is not checked against what Unity can serialize, so dictionaries and
                        // classes without [Serializable] are filled too.
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)) || f.IsDefined(typeof(JsonPropertyAttribute)))
                            && names.Add(f.Name))
                        {
                            members.Add(f);
                        }
                    }
                    if (!stubComponent)
                    {
                        continue;
                    }
                    foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && names.Add(p.Name))
                        {
                            members.Add(p);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = member is FieldInfo || ((PropertyInfo)member).SetMethod != null;
                property.Ignored = false;
                return property;
            }

            // A component is always a set of fields, even a Transform (a list of children to C#).
            protected override JsonContract CreateContract(Type objectType) =>
                typeof(Component).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }
        }

        // UnityEngine.Object fields: a string path ("Assets/..." asset, or a path inside the prefab being loaded),
        // or an inline object with "m_Script" (a ScriptableObject), or null.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                switch (token.Type)
                {
                    case JTokenType.String:
                        string path = (string)token;
                        if (path.StartsWith("Assets/", StringComparison.Ordinal) || path.StartsWith("Assets\\", StringComparison.Ordinal))
                        {
                            Object o = AssetLoader.LoadAtPath(path, objectType);
                            if (o == null)
                            {
                                Debug.LogWarning($"Missing asset '{path}' for a {objectType.Name} field");
                            }
                            return o;
                        }
                        return ResolveInPrefab(path, objectType);
                    case JTokenType.Object when token["m_Script"] != null:
                        Type type = TypeFinder.Find((string)token["m_Script"]);
                        if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
                        {
                            return null;
                        }
                        ScriptableObject so = ScriptableObject.CreateRaw(type);
                        so.name = (string)token["m_Name"] ?? type.Name;
                        Populate((JObject)token, so);
                        ScriptableObject.WakeUp(so);
                        return so;
                    default:
                        return null;
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(value is Object o && o ? o.name : null);
        }

        // [SerializeReference] / abstract-typed values: {"$type": "Full.Type.Name", ...fields}.
        private sealed class PolymorphicConverter : JsonConverter
        {
            public override bool CanWrite => false;

            /// <summary>
            /// Takes any abstract or interface-typed field, with or without [SerializeReference].
            /// Unity serializes such fields only when they carry [SerializeReference].
            /// </summary>
            public override bool CanConvert(Type objectType) =>
                (objectType.IsAbstract || objectType.IsInterface) && !typeof(Object).IsAssignableFrom(objectType)
                && !typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType)
                && objectType.Assembly != typeof(object).Assembly;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token is not JObject json)
                {
                    return null;
                }
                Type type = TypeFinder.Find((string)(json["$type"] ?? json["m_Type"]));
                if (type == null || !objectType.IsAssignableFrom(type))
                {
                    return null;
                }
                json = (JObject)json.DeepClone();
                json.Remove("m_Type");
                object value = serializer.ContractResolver.ResolveContract(type) is JsonObjectContract c && c.DefaultCreator != null
                    ? c.DefaultCreator()
                    : Activator.CreateInstance(type, true);
                Populate(json, value);
                return value;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
