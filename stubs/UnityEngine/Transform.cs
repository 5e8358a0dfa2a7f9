// Stand-in for the Unity engine: Transform, a real hierarchy of local position, rotation and scale.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform parentValue;
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

        public Transform parent => parentValue;

        /// <summary>Virtual so that RectTransform can derive it from its anchors.</summary>
        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position
        {
            get => parentValue != null ? parentValue.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentValue != null ? parentValue.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentValue != null ? parentValue.rotation * localRotationValue : localRotationValue;
            set => localRotationValue = parentValue != null ? Quaternion.Inverse(parentValue.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScaleValue;
                for (Transform p = parentValue; p != null; p = p.parentValue)
                {
                    s = Mul(s, p.localScaleValue);
                }
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 v = localPosition + localRotationValue * Mul(localScaleValue, position);
            return parentValue != null ? parentValue.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 v = parentValue != null ? parentValue.InverseTransformPoint(position) : position;
            v = Quaternion.Inverse(localRotationValue) * (v - localPosition);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotationValue = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            var before = gameObject.Subtree().Select(g => (g, g.activeInHierarchy)).ToList();
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                Vector3 ps = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                rotation = rot;
                position = pos;
            }
            if (parent != null && parent.gameObject.scene != gameObject.scene) gameObject.SetScene(parent.gameObject.scene, true);
            Engine.NotifyActiveChanges(before);
        }

        internal void SetParentRaw(Transform parent)
        {
            parentValue?.Children.Remove(this);
            parentValue = parent;
            parent?.Children.Add(this);
        }

        /// <summary>Takes the place, values and children of the Transform it replaces.</summary>
        internal void TakeOver(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            if (old.parentValue != null)
            {
                int i = old.parentValue.Children.IndexOf(old);
                old.parentValue.Children[i] = this;
                parentValue = old.parentValue;
            }
            foreach (Transform c in old.Children)
            {
                c.parentValue = this;
                Children.Add(c);
            }
            old.Children.Clear();
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, whereas Unity reorders root objects among the
            // others in their scene.
            if (parentValue == null) return;
            parentValue.Children.Remove(this);
            parentValue.Children.Insert(System.Math.Clamp(index, 0, parentValue.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>A child by name, or a path of names "a/b".</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }
}
