// Stand-in for UnityEngine.Transform: local position/rotation/scale with a parent/children hierarchy, world
// values and matrices derived from it, SetParent(worldPositionStays), sibling order, Find, point/direction/
// vector transforms, Rotate/RotateAround/Translate/LookAt, hasChanged.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        bool m_HasChanged = true;
        bool m_ClearedBelow;                 // a descendant's hasChanged was reset since the last full marking
        bool m_WorldDirty = true, m_InverseDirty = true;
        Matrix4x4 m_LocalToWorld, m_WorldToLocal;
        Quaternion m_WorldRotation;
        internal int m_WorldVersion;         // bumped whenever the world transform may have changed (for caches)

        internal Transform() { }

        // Marks this transform and its descendants changed (world cache dirty, hasChanged). A dirty node's
        // descendants are always dirty, so the walk stops at nodes already marked.
        void Changed()
        {
            if (m_WorldDirty && m_HasChanged && !m_ClearedBelow) return;
            m_WorldDirty = true;
            m_InverseDirty = true;
            m_HasChanged = true;
            m_ClearedBelow = false;
            m_WorldVersion++;
            foreach (Transform c in m_Children) c.Changed();
        }

        // Full marking without the early stop (after children were attached by hand).
        internal void ForceChanged()
        {
            m_WorldDirty = false;
            m_HasChanged = false;
            Changed();
        }

        void EnsureWorld()
        {
            if (!m_WorldDirty) return;
            Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
            if (m_Parent == null)
            {
                m_LocalToWorld = local;
                m_WorldRotation = m_LocalRotation;
            }
            else
            {
                m_Parent.EnsureWorld();
                m_LocalToWorld = m_Parent.m_LocalToWorld * local;
                m_WorldRotation = m_Parent.m_WorldRotation * m_LocalRotation;
            }
            m_WorldDirty = false;
            m_InverseDirty = true;
        }

        public bool hasChanged
        {
            get => m_HasChanged;
            set
            {
                m_HasChanged = value;
                if (!value) for (Transform p = m_Parent; (object)p != null; p = p.m_Parent) p.m_ClearedBelow = true;
            }
        }

        // ---- local ----
        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = Normalize(value); Changed(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        static Quaternion Normalize(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (m < 1e-20f) return Quaternion.identity;
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        // ---- world ----
        public Vector3 position
        {
            get => (object)m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); Changed(); }
        }

        public Quaternion rotation
        {
            get { EnsureWorld(); return m_WorldRotation; }
            set { m_LocalRotation = Normalize((object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value); Changed(); }
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        /// <summary>
        /// Scales are multiplied axis by axis with no regard to rotation, so under a rotated,
        /// unevenly scaled parent this differs from Unity's lossyScale.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Matrix4x4 localToWorldMatrix
        {
            get { EnsureWorld(); return m_LocalToWorld; }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                EnsureWorld();
                if (m_InverseDirty)
                {
                    m_WorldToLocal = m_LocalToWorld.inverse;
                    m_InverseDirty = false;
                }
                return m_WorldToLocal;
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal void SetLocal(Vector3 p, Quaternion r, Vector3 sc)
        {
            m_LocalPosition = p;
            m_LocalRotation = r;
            m_LocalScale = sc;
            Changed();
        }

        // ---- conversions ----
        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);
        public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

        // ---- movement ----
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // Old API: angle in radians, about a local axis.
        public void RotateAroundLocal(Vector3 axis, float angle)
        {
            localRotation = m_LocalRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
        }

        /// <summary>
        /// A null target throws NullReferenceException here, whereas Unity's LookAt(Transform) does
        /// nothing for a null target.
        /// </summary>
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }

        public int childCount => m_Children.Count;

        /// <summary>
        /// Internal in this stub, whereas Unity's Transform.root is public.
        /// </summary>
        internal Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        /// <summary>
        /// An index outside 0 to childCount - 1 throws ArgumentOutOfRangeException here, whereas
        /// Unity throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed) p = null;
            if (p == m_Parent) return;
            for (Transform t = p; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("SetParent: cannot parent a transform to its own child"); return; }

            GameObject go = m_GameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = Vector3.zero, ws = Vector3.one; Quaternion wr = Quaternion.identity;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }

            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else go.m_Scene?.roots.Remove(go);
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
                if (go.m_Scene != p.m_GameObject.m_Scene) go.SetSceneRecursive(p.m_GameObject.m_Scene);
            }
            else go.m_Scene?.roots.Add(go);
            Changed();

            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                if (p == null) m_LocalScale = ws;
                else
                {
                    Vector3 ps = p.lossyScale;
                    m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
            }
            Changed();

            bool isActive = go.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive) EngineLoop.ActivateHierarchy(go);
                else EngineLoop.DeactivateHierarchy(go);
            }
        }

        static float Div(float a, float b) => Mathf.Abs(b) < 1e-20f ? a : a / b;

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : null;

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return m_GameObject.m_Scene != null ? m_GameObject.m_Scene.roots.IndexOf(m_GameObject) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent != null) Move(m_Parent.m_Children, this, index);
            else if (m_GameObject.m_Scene != null) Move(m_GameObject.m_Scene.roots, m_GameObject, index);
        }

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, item);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
