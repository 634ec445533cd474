// Stand-in for UnityEngine.GameObject: holds components, a Transform, the active state; runs the components' lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }

        private GameObject(string name, bool register)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            m_Components.Add(m_Transform);
            lock (s_All) s_All.Add(this);
        }

        internal static List<GameObject> AllGameObjects()
        {
            lock (s_All) return s_All.ToList();
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => SceneManager.GetActiveScene();

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var before = activeInHierarchy;
            m_ActiveSelf = value;
            var after = activeInHierarchy;
            if (before != after) OnHierarchyActiveChanged(after);
        }

        /// <summary>Calls Awake/OnEnable or OnDisable on this object and its children whose activeInHierarchy changed.</summary>
        internal void OnHierarchyActiveChanged(bool active)
        {
            if (active && !m_ActiveSelf) return;
            foreach (var component in m_Components.ToArray())
            {
                if (component is Behaviour behaviour)
                {
                    if (active) behaviour.OnBecameActive();
                    else behaviour.OnBecameInactive();
                }
            }
            foreach (Transform child in m_Transform.Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf) child.gameObject.OnHierarchyActiveChanged(active);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform)) return m_Transform as RectTransform ?? UseRectTransform();
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            if (component is MonoBehaviour) Lifecycle.InitSerializedFields(component);
            component.Attach(this);
            m_Components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy) behaviour.OnBecameActive();
            return component;
        }

        internal void RemoveComponent(Component component) => m_Components.Remove(component);

        /// <summary>A UI object's RectTransform takes the place of its Transform, keeping its place in the hierarchy.</summary>
        private RectTransform UseRectTransform()
        {
            var rect = new RectTransform();
            rect.Attach(this);
            m_Transform.ReplaceWith(rect);
            m_Components[m_Components.IndexOf(m_Transform)] = rect;
            m_Transform = rect;
            return rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.GetType().Name == type && IsAlive(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            // As in the engine, the object itself is always searched; includeInactive decides which children are.
            found.AddRange(m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)));
            foreach (var child in m_Transform.Children) child.gameObject.CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)));
            foreach (var child in m_Transform.Children) child.gameObject.CollectInChildren(type, includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var component in m_Components.OfType<MonoBehaviour>().ToArray())
            {
                received |= Lifecycle.Send(component, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
            {
                Lifecycle.Send(behaviour, methodName, parameter);
            }
        }

        /// <summary>A primitive with its MeshFilter, MeshRenderer (the default material) and MeshCollider; the stand-in builds the Quad (1 x 1 about the origin, facing -z);
        /// the other primitives are their bounding boxes (1 x 1 x 1, the cylinder and capsule 2 high, the plane 10 x 10 flat).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var size = type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule ? new Vector3(1, 2, 1) : Vector3.one;
            var mesh = type != PrimitiveType.Quad ? new Mesh
            {
                name = type.ToString(),
                vertices = Enumerable.Range(0, 8).Select(i => Vector3.Scale(size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f))).ToArray(),
                triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }
            } : new Mesh
            {
                name = "Quad",
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) },
                normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
                uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
                triangles = new[] { 0, 3, 1, 3, 0, 2 }
            };
            mesh.RecalculateBounds();
            var go = new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            return go;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split(new[] { '/' }, 2);
                var root = AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                var child = parts.Length > 1 ? root?.transform.Find(parts[1]) : root?.transform;
                return child != null && child.gameObject.activeInHierarchy ? child.gameObject : null;
            }
            return AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (var child in m_Transform.Children.ToArray()) child.gameObject.DestroyNow();
            var wasActive = activeInHierarchy;
            foreach (var component in m_Components.ToArray())
            {
                if (component is Transform) continue;
                component.DestroyComponent(wasActive);
            }
            m_Transform.SetParentInternal(null);
            m_Destroyed = true;
            m_Transform.m_Destroyed = true;
            lock (s_All) s_All.Remove(this);
        }

        /// <summary>Instantiate: copies the hierarchy and its components, re-points references inside the copy, then runs Awake/OnEnable.</summary>
        internal GameObject CloneHierarchy(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var root = CloneInactive(parent, map);
            root.name = name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Value is Component c && !(c is Transform)) Lifecycle.RemapReferences(c, map);
            }
            if (root.activeInHierarchy) root.OnHierarchyActiveChanged(true);
            return root;
        }

        private GameObject CloneInactive(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, true) { m_ActiveSelf = m_ActiveSelf, tag = tag, layer = layer, isStatic = isStatic };
            if (m_Transform is RectTransform rect) rect.CopyRectTo(copy.UseRectTransform());
            map[this] = copy;
            map[m_Transform] = copy.m_Transform;
            copy.m_Transform.SetParentInternal(parent);
            copy.m_Transform.localPosition = m_Transform.localPosition;
            copy.m_Transform.localRotation = m_Transform.localRotation;
            copy.m_Transform.localScale = m_Transform.localScale;
            foreach (var component in m_Components)
            {
                if (component is Transform) continue;
                var clone = component.CloneComponent(copy);
                copy.m_Components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in m_Transform.Children) child.gameObject.CloneInactive(copy.m_Transform, map);
            return copy;
        }
    }
}
