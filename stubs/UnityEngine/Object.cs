// Stand-in for the Unity engine's Object (UnityEngine): the base of every engine object, with its name,
// deferred Destroy, Instantiate (deep clone of a GameObject hierarchy), DontDestroyOnLoad and FindObjectOfType.
// Instantiate copies every instance field of each component except [NonSerialized] ones; [Serializable]
// classes, arrays, lists and dictionaries are copied deeply, references into the copied hierarchy point at
// the copies, other engine objects and non-serializable classes are shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        // true once the object is really destroyed (end of frame, or DestroyImmediate)
        internal bool isDestroyed;

        string nameField;

        public string name
        {
            get { return this is Component c && c.gameObjectField != null ? c.gameObjectField.nameField : nameField; }
            set { if (this is Component c && c.gameObjectField != null) c.gameObjectField.nameField = value; else nameField = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed, bNull = b is null || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !(o is null) && !o.isDestroyed; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && isDestroyed; }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        /// <summary>
        /// Unity writes the type with its namespace, as in "Cube (UnityEngine.GameObject)", while
        /// this stub writes only the short type name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { EngineHost.QueueDestroy(obj, t); }

        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) EngineHost.dontDestroyOnLoad.Add(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : class { return (T)(object)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return EngineHost.FindComponents(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : class
        {
            return EngineHost.FindComponents(typeof(T)).Cast<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, position, rotation);
        }

        public static Object Instantiate(Object original) { return Clone(original, null, null, null); }

        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, null, null); }

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject)
            {
                Object copy = (Object)Create(original.GetType());
                new Cloner(new Dictionary<object, object>(ReferenceEqualityComparer.Instance)).CopyFields(original, copy, original.GetType());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject go = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = CloneGameObject(go, parent, position, rotation);
            if (original is GameObject) return clone;
            int index = go.components.IndexOf((Component)original);
            return clone.components[index];
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            // 1. build the copy of the hierarchy with blank components, 2. copy every field with references
            // into the original hierarchy pointing at their copies, 3. send Awake/OnEnable where active.
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = BuildCopy(original, map);
            var cloner = new Cloner(map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) cloner.CopyFields(c, pair.Value, c.GetType());
            clone.name = original.name + "(Clone)";
            Transform t = clone.transform;
            if (parent == null && !position.HasValue && original.transform.parentInternal != null)
            {
                position = original.transform.position;
                rotation = original.transform.rotation;
            }
            if (parent != null) t.Link(parent, false);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            EngineHost.Refresh(clone);
            return clone;
        }

        static GameObject BuildCopy(GameObject original, Dictionary<object, object> map)
        {
            GameObject copy = GameObject.CreateBlank(original.name, original.activeSelf);
            copy.tag = original.tag;
            copy.layer = original.layer;
            map[original] = copy;
            foreach (Component c in original.components)
            {
                Component cc = c.GetType() == typeof(Transform) ? copy.transform : (Component)Create(c.GetType());
                if (cc is Transform t && t != copy.transform) { cc.gameObject = copy; t.children = new List<Transform>(); copy.ReplaceTransform(t); }
                else if (!(c is Transform)) { cc.gameObject = copy; copy.components.Add(cc); }
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject cc = BuildCopy(child.gameObject, map);
                cc.transform.parentInternal = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        // A new object with its field initialisers run where it has a parameterless constructor.
        static object Create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // As the engine's serializer does for a new component or asset: serialized fields (public or
        // [SerializeField]) left null get an empty string, array or list, or a new [Serializable] object.
        internal static void FillSerializedFields(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (depth < 7 && ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && !ft.IsGenericType)
                    {
                        // Nesting stops when depth reaches seven in this stub, while the engine's
                        // serializer goes down to a depth of ten.
                        object value = Create(ft);
                        FillSerializedFields(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
        }

        // Deep copy of plain data ([NonSerialized] fields keep what the new object's initialisers gave); engine objects outside the copied hierarchy are shared.
        internal class Cloner
        {
            readonly Dictionary<object, object> map;

            public Cloner(Dictionary<object, object> map) { this.map = map; }

            public void CopyFields(object from, object to, Type type)
            {
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || t == typeof(Component) || t == typeof(Transform) && (f.Name == "children" || f.Name == "parentInternal")) continue;
                        if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) { if (f.Name.Contains("enabledField")) f.SetValue(to, f.GetValue(from)); continue; }
                        f.SetValue(to, Copy(f.GetValue(from)));
                    }
            }

            public object Copy(object value)
            {
                if (value == null) return null;
                if (map.TryGetValue(value, out object mapped)) return mapped;
                Type type = value.GetType();
                if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || value is Type || value is MemberInfo) return value;
                if (value is Object) return value;
                if (value is Array array)
                {
                    Array copy = (Array)array.Clone();
                    map[value] = copy;
                    if (!type.GetElementType().IsPrimitive)
                        for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i)), i);
                    return copy;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    map[value] = list;
                    foreach (object item in (IList)value) list.Add(Copy(item));
                    return list;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    var dict = (IDictionary)Activator.CreateInstance(type);
                    map[value] = dict;
                    foreach (DictionaryEntry e in (IDictionary)value) dict[Copy(e.Key)] = Copy(e.Value);
                    return dict;
                }
                if (type.IsValueType)
                {
                    object boxed = RuntimeHelpers.GetUninitializedObject(type);
                    CopyFields(value, boxed, type);
                    return boxed;
                }
                if (!type.IsSerializable) return value;
                object result = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = result;
                CopyFields(value, result, type);
                return result;
            }
        }
    }
}
