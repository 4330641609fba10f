// Stands in for UnityEngine.JsonUtility, by Newtonsoft.Json with Unity's rules: the fields that Unity
// serializes (public or [SerializeField], of serializable types), no properties; lists are replaced on read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityFields : DefaultContractResolver
        {
            /// <summary>
            /// Fields whose type derives from UnityEngine.Object are dropped entirely here. Unity
            /// writes such references as instance IDs.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                Engine.Fields(t, true).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).OrderBy(f => Depth(f.DeclaringType)).ThenBy(f => f.MetadataToken).Cast<MemberInfo>().ToList();
            static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            return JsonConvert.DeserializeObject(json, type, settings);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }
}
