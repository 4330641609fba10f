// Stands in for Unity's serialization as Instantiate and scene/prefab loading use it: copying a hierarchy
// and its components' fields (the game's classes: public or [SerializeField] fields, by Unity's rules;
// the stand-ins' own classes: all their fields), remapping references inside the copied hierarchy,
// and filling a component's serialized reference fields with blank objects of their declared type
// (a blank component's own references too, two levels in all), and a prefab's data where a job needs values
// that only the prefab holds: STANDIN_PREFABS (default data/prefabs) <prefab>.json maps a component's class
// name to its serialized fields ("/child" keys the same for a child object; "active", "tag", "localPosition" the
// object's own; a reference given by a prefab's name, or null: left empty), applied when the prefab is handed out,
// as Unity deserializes a prefab. A scene's references between its own root objects are linked to them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };
        internal static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static IEnumerable<FieldInfo> Fields(Type type, bool serializedOnly)
        {
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!serializedOnly || IsSerialized(f)) yield return f;
        }
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && !f.IsLiteral
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
            && SerializableType(f.FieldType);
        internal static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (IsStub(t)) return t.IsValueType || t.IsSerializable;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable && !t.IsGenericTypeDefinition;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && IsStub(t))) return v;
            if (v is Array arr)
            {
                var n = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) n.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(CopyValue(x, map, depth));
                return n;
            }
            if (v is Events.UnityEventBase ue) // the listeners added at run time stay behind; the prefab's calls are copied
            {
                var ne = (Events.UnityEventBase)Activator.CreateInstance(t, true);
                foreach (var p in ue.m_PersistentCalls)
                    ne.m_PersistentCalls.Add(new Events.UnityEventBase.PersistentCall { m_Target = p.m_Target, m_TargetAssemblyTypeName = p.m_TargetAssemblyTypeName,
                        m_MethodName = p.m_MethodName, m_BoolArgument = p.m_BoolArgument, target = (Object)CopyValue(p.target, map, depth) });
                return ne;
            }
            if (depth > 7 || !SerializableType(t)) return v;
            var copy = NewPlain(t);
            CopyFields(v, copy, map, !IsStub(t), depth + 1);
            return copy;
        }
        static object NewPlain(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool serializedOnly, int depth)
        {
            foreach (var f in Fields(src.GetType(), serializedOnly))
            {
                var v = f.GetValue(src);
                if (serializedOnly || v == null || v is Object || v is string || v is Array || v is Events.UnityEventBase || v.GetType().IsValueType
                    || (v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(dst, CopyValue(v, map, depth));
                else if (IsStub(v.GetType()) && depth < 8 && !(v is Delegate))
                {
                    var copy = NewPlain(v.GetType());
                    CopyFields(v, copy, map, false, depth + 1);
                    f.SetValue(dst, copy);
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var o = original is Material m ? new Material(m) : original.ShallowCopy();
                o.objName = original.objName + "(Clone)";
                return o;
            }
            var src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>();
            GameObject root;
            int savedAsset = assetMode;
            assetMode = 0; batch++;
            try
            {
                root = CopyTree(src, map, true);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component sc && !(sc is Transform))
                        CopyFields(sc, kv.Value, map, !IsStub(sc.GetType()), 0);
                var rt = root.transform;
                if (!Object.IsNull(parent)) rt.SetParent(parent, worldStays);
                if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            }
            finally { batch--; assetMode = savedAsset; }
            Activate(root);
            return original is GameObject ? root : map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, bool isRoot)
        {
            var g = new GameObject(isRoot ? src.objName + "(Clone)" : src.objName);
            var st = src.transform;
            if (st is RectTransform srt) ToRect(g).CopyRect(srt);
            else g.transform.lp = st.lp;
            g.transform.lr = st.lr; g.transform.ls = st.ls;
            g.selfActive = src.selfActive; g.tag = src.tag; g.layer = src.layer;
            map[src] = g; map[st] = g.transform;
            foreach (var c in src.comps.Skip(1).ToArray())
            {
                if (c.destroyed) continue;
                var n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                n.go = g;
                try { c.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(n, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                g.comps.Add(n);
                map[c] = n;
            }
            foreach (var ch in st.children.ToArray())
            {
                var cg = CopyTree(ch.go, map, false);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // ---- blank objects for serialized references ----
        // Blank components get their own references filled too, down to two levels, as a scene holds them.
        static readonly int FillDepth = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_FILLDEPTH"), out var fd) ? fd : 4;
        internal static void Fill(Component c, int depth = 0)
        {
            if (Object.IsNull(c) || IsStub(c.GetType())) return;
            foreach (var f in Fields(c.GetType(), true).Where(x => !IsStub(x.DeclaringType)).ToArray())
            {
                var cur = f.GetValue(c);
                // An array of references sized by its initialiser holds, in a scene, an object in each slot.
                if (cur is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    for (int i = 0; i < arr.Length; i++)
                        if (Object.IsNull(arr.GetValue(i) as Object) && Blank(f.FieldType.GetElementType(), f.Name + i, c.go) is object e)
                        {
                            if (depth < FillDepth && e is Component ec && !(ec is Transform)) Fill(ec, depth + 1);
                            arr.SetValue(e, i);
                        }
                if (cur is Object o ? !Object.IsNull(o) : cur != null) continue;
                if (f.FieldType.IsValueType || emptyFields.Contains((f.DeclaringType.Name, f.Name))) continue;
                var v = Blank(f.FieldType, f.Name, c.go);
                if (depth < FillDepth && v is Component vc && !(vc is Transform) && vc.transform.parentT == c.transform) Fill(vc, depth + 1);
                if (v != null) f.SetValue(c, v);
            }
        }
        internal static object Blank(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(GameObject)) { var g = PrefabFor(name); if (g == null) blanks.Add(g = UiPart(Child(owner, name), name)); return g; }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract) return null;
                // A game component that an enclosing object holds is that one (a submenu's menu).
                for (var t = owner.transform.parentT; t != null && !IsStub(ft); t = t.parentT)
                    if (t.go.GetComponent(ft) is Component held) return held;
                // A component field named "...Prefab" is a prefab reference: that prefab's component, not a scene object
                // (the prefab the field names, "guildMemberModifyPrefab", else the prefab of the field's type).
                if (name.EndsWith("Prefab") && prefabFills == 0 && ft != typeof(Transform))
                {
                    if (PrefabFor(name)?.GetComponent(ft) is Component pc) return pc;
                    prefabFills++;
                    try { return MakePrefab(ft.Name, ft).GetComponent(ft); } finally { prefabFills--; }
                }
                var ch = Child(owner, name);
                if (ft == typeof(Transform)) return ch.transform;
                if (typeof(UI.Selectable).IsAssignableFrom(ft)) AddComponent(ch, typeof(UI.Image)); // a UI button carries its Image (its target graphic)
                var blank = AddComponent(ch, ft);
                if (blank is UI.Slider slider) { var fill = Child(ch, "Fill"); AddComponent(fill, typeof(UI.Image)); slider.fillRect = fill.transform as RectTransform; } // and a slider its fill
                if (blank is UI.Dropdown dropdown) dropdown.captionText = (UI.Text)AddComponent(Child(ch, "Label"), typeof(UI.Text)); // and a dropdown its caption
                if (blank != null) blanks.Add(blank);
                return blank;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft)) { if (ft.IsAbstract) return null; var so = ScriptableObject.CreateInstance(ft); so.objName = name; return so; }
            if (typeof(Object).IsAssignableFrom(ft)) return ft.IsAbstract ? null : NewAsset(ft, name);
            if (ft.IsClass && !ft.IsAbstract && SerializableType(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(ft, true);
            return null;
        }
        // A scene wires its own objects to each other: a reference that got a blank component while another root
        // object of the same scene holds one of that (game) type points at that one (the blank goes), as the scene set it.
        static readonly HashSet<Object> blanks = new HashSet<Object>();
        internal static void LinkScene(int handle)
        {
            var held = Roots().Where(g => g.sceneHandle == handle).SelectMany(g => g.comps).Where(c => c is MonoBehaviour && !IsStub(c.GetType())).ToArray();
            foreach (var c in held)
                foreach (var f in Fields(c.GetType(), true).Where(x => !IsStub(x.FieldType)))
                    if (f.GetValue(c) is Component b && blanks.Contains(b) && held.FirstOrDefault(h => h != c && f.FieldType.IsInstanceOfType(h)) is Component h)
                    { f.SetValue(c, h); DestroyNow(b.go); }
            blanks.Clear();
        }
        // A GameObject field named after one of the game's components or a registered prefab ("loadingManager",
        // "fooPrefab") is a prefab reference: the blank object is that prefab (not nested further); so is a component
        // field named "<component>Prefab".
        static int prefabFills;
        static GameObject PrefabFor(string field)
        {
            if (prefabFills > 0 || string.IsNullOrEmpty(field)) return null;
            var n = field.EndsWith("Prefab") ? field.Substring(0, field.Length - 6) : field;
            if (n.Length == 0) return null;
            n = char.ToUpperInvariant(n[0]) + n.Substring(1);
            if (FindType(n, typeof(MonoBehaviour)) == null && !prefabs.ContainsKey(n)) return null;
            prefabFills++;
            try { return MakePrefab(n, null); } finally { prefabFills--; }
        }
        // A GameObject field named for a UI part ("mProgressText", "closeButton", "m_ButtonStore") carries that part.
        static readonly (string suffix, Type type)[] uiParts =
        {
            ("Text", typeof(UI.Text)), ("Label", typeof(UI.Text)), ("Image", typeof(UI.Image)), ("Icon", typeof(UI.Image)),
            ("Button", typeof(UI.Button)), ("Btn", typeof(UI.Button)), ("Toggle", typeof(UI.Toggle)), ("Slider", typeof(UI.Slider)),
        };
        static GameObject UiPart(GameObject g, string field)
        {
            var n = field.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            foreach (var (suffix, type) in uiParts)
                if (n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) { AddComponent(g, type); return g; }
            if (n.TrimStart('m', '_').StartsWith("Button", StringComparison.Ordinal)) AddComponent(g, typeof(UI.Button)); // "m_ButtonStore"
            return g;
        }
        static GameObject Child(GameObject owner, string name)
        {
            if (owner.isAsset) assetMode++;
            GameObject ch;
            try { ch = new GameObject(name); } finally { if (owner.isAsset) assetMode--; }
            ToRect(ch); // blank objects stand for UI parts mostly; a RectTransform serves as a Transform too
            ch.transform.SetParent(owner.transform, false);
            return ch;
        }
        internal static Object NewAsset(Type t, string name)
        {
            Object o;
            try { o = (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(t); o.id = Object.NextId(); }
            o.objName = name;
            return o;
        }
        // (component, field): a reference that the scenes and prefabs leave empty (in that class and those derived from it), as
        // the host registers it (StandIn.RegisterEmpty).
        internal static readonly HashSet<(string, string)> emptyFields = new HashSet<(string, string)>();
        // Prefab name -> the game components it holds, as the host registers them (StandIn.RegisterPrefab).
        internal static readonly Dictionary<string, string[]> prefabs = new Dictionary<string, string[]>();
        internal static void ApplyPrefabData(GameObject g, string name)
        {
            var dir = Environment.GetEnvironmentVariable("STANDIN_PREFABS");
            var file = Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine("data", "prefabs") : dir, name + ".json");
            if (!File.Exists(file)) return;
            ApplyComponentData(g, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file)));
        }
        // {"Component": {fields}} for the object's own components (one it lacks is added), {"/child": {...}} the
        // same for the nearest object of that name (one missing is added; a blank reference's object is named after
        // its field), {"active": false} for an object that the prefab holds inactive, {"parent": "panel"} for one it
        // holds inside a panel of its owner, and "m_IsPrefab": true to take
        // the object out of the scene as an asset (a prefab that a field names). A reference field (or array, list)
        // may be given by names: an asset (sprite, material...) or a prefab by its name, an object of the prefab by
        // "/name" (that child, else that object of the whole prefab, else a child added, with the component).
        static void ApplyComponentData(GameObject g, Newtonsoft.Json.Linq.JObject data)
        {
            foreach (var p in data.Properties())
            {
                if (p.Name == "active") { g.SetActive((bool)p.Value); continue; } // an object the prefab holds inactive
                if (p.Name == "tag") { g.tag = (string)p.Value; continue; }
                if (p.Name == "localPosition") { g.transform.localPosition = p.Value.ToObject<Vector3>(); continue; }
                if (p.Name == "parent") // an object the prefab holds inside a panel of its owner (a new one if none)
                {
                    var owner = g.transform.parent;
                    var panel = owner.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.gameObject.name == (string)p.Value) ?? Child(owner.gameObject, (string)p.Value).transform;
                    g.transform.SetParent(panel, false);
                    continue;
                }
                if (p.Name == "m_IsPrefab") { ToAsset(g); continue; }
                if (p.Name.StartsWith("/"))
                {
                    // the nearest object of that name (a blank reference's own object before those of its blanks)
                    var child = g.GetComponentsInChildren<Transform>(true).Where(t => t.gameObject.name == p.Name.Substring(1))
                        .OrderBy(t => { int d = 0; for (var x = t; x != null && x != g.transform; x = x.parent) d++; return d; }).FirstOrDefault();
                    ApplyComponentData(child != null ? child.gameObject : Child(g, p.Name.Substring(1)), (Newtonsoft.Json.Linq.JObject)p.Value);
                    continue;
                }
                if (!g.comps.Any(c => c.GetType().Name == p.Name) && FindType(p.Name, typeof(Component)) is Type t) Fill(AddComponent(g, t));
                foreach (var c in g.comps.Where(c => c.GetType().Name == p.Name).ToArray())
                {
                    Fill(c); // references the data leaves out, as a scene fills them (the data's own, null included, win)
                    var values = (Newtonsoft.Json.Linq.JObject)p.Value.DeepClone();
                    foreach (var f in Fields(c.GetType(), true).Where(f => values[f.Name] != null).ToArray())
                    {
                        var list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                        var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : list ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                        var v = values[f.Name];
                        // An asset by its name or an object of the prefab by "/name"; a prefab by its name and a held
                        // component by its values are ApplyValues' part.
                        var named = v.Type == Newtonsoft.Json.Linq.JTokenType.String ? new[] { v } : v is Newtonsoft.Json.Linq.JArray names && names.All(x => x.Type == Newtonsoft.Json.Linq.JTokenType.String) ? names.ToArray() : null;
                        bool asset = et != typeof(GameObject) && !typeof(Component).IsAssignableFrom(et);
                        if (!typeof(Object).IsAssignableFrom(et) || named == null || !(asset || named.All(x => ((string)x).StartsWith("/")))) continue;
                        // The blank object made for the field gives way to the one named.
                        var blank = f.GetValue(c) is Component bc ? bc.gameObject : f.GetValue(c) as GameObject;
                        if (blank != null && blank.objName == f.Name && blank.transform.parentT == g.transform) DestroyNow(blank);
                        if (!f.FieldType.IsArray && !list) f.SetValue(c, Named(g, et, (string)v));
                        else
                        {
                            var arr = Array.CreateInstance(et, v.Count());
                            for (int i = 0; i < arr.Length; i++) arr.SetValue(Named(g, et, (string)v[i]), i);
                            f.SetValue(c, list ? Activator.CreateInstance(f.FieldType, arr) : arr);
                        }
                        values.Remove(f.Name);
                    }
                    // An engine component's reference property (an Animator's controller) the same way.
                    foreach (var prop in values.Properties().ToArray())
                        if (c.GetType().GetProperty(prop.Name) is PropertyInfo pi && pi.CanWrite && typeof(Object).IsAssignableFrom(pi.PropertyType) && prop.Value.Type == Newtonsoft.Json.Linq.JTokenType.String)
                        {
                            pi.SetValue(c, Named(g, pi.PropertyType, (string)prop.Value));
                            values.Remove(prop.Name);
                        }
                    ApplyValues(c, values);
                    FillEntries(c);
                    LinkCalls(c, g, 0);
                }
            }
        }
        // The persistent calls of a component's events (in its fields, lists and plain entries) get their targets.
        static void LinkCalls(object v, GameObject g, int depth)
        {
            if (v == null || depth > 4 || v is string || (v is Object && depth > 0) || v.GetType().IsValueType) return;
            if (v is Events.UnityEventBase ue)
            {
                foreach (var p in ue.m_PersistentCalls.Where(x => Object.IsNull(x.target)))
                {
                    var obj = string.IsNullOrEmpty(p.m_Target) ? g : g.transform.root.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.gameObject.name == p.m_Target.TrimStart('/'))?.gameObject;
                    if (obj == null) continue;
                    p.target = p.m_TargetAssemblyTypeName == "GameObject" || p.m_TargetAssemblyTypeName == "" ? obj : obj.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == p.m_TargetAssemblyTypeName);
                }
                return;
            }
            if (v is IList list) { foreach (var e in list) LinkCalls(e, g, depth + 1); return; }
            if (IsStub(v.GetType()) && depth > 0) return;
            foreach (var f in Fields(v.GetType(), true)) LinkCalls(f.GetValue(v), g, depth + 1);
        }
        static void ToAsset(GameObject g)
        {
            if (g.transform.parentT != null) { g.transform.parentT.children.Remove(g.transform); g.transform.parentT = null; }
            foreach (var s in Subtree(g)) { s.isAsset = true; all.Remove(s); }
        }
        static object Named(GameObject g, Type t, string name)
        {
            if (name == null) return null;
            if (!name.StartsWith("/"))
                return t == typeof(GameObject) ? MakePrefab(name, null) : typeof(Component).IsAssignableFrom(t) ? MakePrefab(name, t).GetComponent(t) : NewAsset(t, name);
            var ch = g.transform.children.Concat(g.GetComponentsInChildren<Transform>(true)).Concat(g.transform.root.GetComponentsInChildren<Transform>(true))
                .FirstOrDefault(x => x.gameObject.name == name.Substring(1))?.gameObject ?? Child(g, name.Substring(1));
            if (t == typeof(GameObject)) return ch;
            if (t == typeof(Transform) || t == typeof(RectTransform)) return ch.transform;
            var comp = ch.GetComponent(t);
            if (comp == null && !t.IsAbstract) Fill(comp = AddComponent(ch, t));
            return comp;
        }
        // A field referring to objects is given as prefab names (a reference, or a list or array of them: those
        // prefabs, a component field the prefab's component of its type), or as the values of objects the prefab
        // holds: a component field as an object (applied to the object it holds, else to a new child carrying the
        // field's type), an array of them as an array of objects (a new child each).
        static void ApplyValues(Component c, Newtonsoft.Json.Linq.JObject values)
        {
            var plain = (Newtonsoft.Json.Linq.JObject)values.DeepClone();
            var objects = new List<(FieldInfo, Newtonsoft.Json.Linq.JToken)>();
            foreach (var f in Fields(c.GetType(), true))
            {
                var list = f.FieldType.IsArray || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>));
                var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : list ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                if (!typeof(Object).IsAssignableFrom(et) || !(values[f.Name] is Newtonsoft.Json.Linq.JToken v)) continue;
                plain.Remove(f.Name);
                if (v.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                {
                    // a reference the prefab leaves empty: a blank made for it goes
                    if (f.GetValue(c) is Object b && blanks.Contains(b)) DestroyNow(b is Component bc ? bc.go : b);
                    f.SetValue(c, null);
                    continue;
                }
                if (v.Type == Newtonsoft.Json.Linq.JTokenType.String || (v is Newtonsoft.Json.Linq.JArray names && names.All(x => x.Type == Newtonsoft.Json.Linq.JTokenType.String || x.Type == Newtonsoft.Json.Linq.JTokenType.Null)))
                {
                    var refs = (list ? v.Select(x => (string)x) : new[] { (string)v }).Select(n => n == null ? null
                        : et == typeof(GameObject) ? MakePrefab(n, null) : (object)(MakePrefab(n, null).GetComponent(et) ?? MakePrefab(n, et).GetComponent(et))).ToArray();
                    if (!list) { f.SetValue(c, refs[0]); continue; }
                    var arr = Array.CreateInstance(et, refs.Length);
                    for (int i = 0; i < refs.Length; i++) arr.SetValue(refs[i], i);
                    f.SetValue(c, f.FieldType.IsArray ? arr : Activator.CreateInstance(f.FieldType, arr));
                }
                else if (typeof(Component).IsAssignableFrom(et)) objects.Add((f, v));
            }
            if (plain.Count > 0) JsonUtility.FromJsonOverwrite(plain.ToString(), c); // {} only adds the component (a RectTransform takes no values)
            foreach (var (f, v) in objects)
            {
                var elem = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                if (v is Newtonsoft.Json.Linq.JObject o && !f.FieldType.IsArray)
                {
                    var target = f.GetValue(c) as Component;
                    if (Object.IsNull(target)) { f.SetValue(c, target = AddComponent(Child(c.go, f.Name), elem)); Fill(target); }
                    ApplyValues(target, o);
                }
                else if (v is Newtonsoft.Json.Linq.JArray a && f.FieldType.IsArray)
                {
                    var arr = Array.CreateInstance(elem, a.Count);
                    for (int i = 0; i < a.Count; i++)
                    {
                        var ch = Child(c.go, f.Name + i);
                        var child = typeof(Transform).IsAssignableFrom(elem) ? ch.transform : AddComponent(ch, elem);
                        if (!(child is Transform)) { Fill(child); ApplyValues(child, (Newtonsoft.Json.Linq.JObject)a[i]); }
                        arr.SetValue(child, i);
                    }
                    f.SetValue(c, arr);
                }
            }
        }
        // The entries of a list or array of plain serializable objects (or one such object: its blanks are named
        // "field.entryField") of a component the data names get their object references filled too, as the prefab
        // holds them.
        static void FillEntries(Component c)
        {
            foreach (var f in Fields(c.GetType(), true))
            {
                var list = f.GetValue(c) as IList;
                foreach (var e in list ?? new[] { f.GetValue(c) })
                    if (e != null && !(e is Object) && !(e is string) && e.GetType().IsClass && !IsStub(e.GetType()))
                        foreach (var ef in Fields(e.GetType(), true).Where(x => typeof(Object).IsAssignableFrom(x.FieldType)))
                            if (Object.IsNull(ef.GetValue(e) as Object) && Blank(ef.FieldType, list == null ? f.Name + "." + ef.Name : ef.Name, c.go) is object v)
                            {
                                if (v is Component vc && !(vc is Transform)) Fill(vc, 1);
                                ef.SetValue(e, v);
                            }
            }
        }
        internal static GameObject MakePrefab(string name, Type compType)
        {
            assetMode++; batch++;
            try
            {
                var g = new GameObject(name);
                ToRect(g);
                var t = FindType(name, typeof(MonoBehaviour));
                if (t != null) Fill(AddComponent(g, t));
                if (prefabs.TryGetValue(name, out var held))
                    foreach (var h in held)
                        if (FindType(h, typeof(Component)) is Type ht && g.GetComponent(ht) == null) Fill(AddComponent(g, ht));
                if (compType != null && !compType.IsAbstract && g.GetComponent(compType) == null) Fill(AddComponent(g, compType));
                ApplyPrefabData(g, name);
                return g;
            }
            finally { batch--; assetMode--; }
        }
    }
}
