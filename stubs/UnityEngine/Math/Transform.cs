// Stand-in for Unity: Transform, the parent/child hierarchy and local/world pose of a GameObject.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        Vector3 storedLocalPosition;
        Quaternion storedLocalRotation = Quaternion.identity;
        Vector3 storedLocalScale = Vector3.one;

        // Local position storage; RectTransform derives it from its anchors.
        internal virtual Vector3 LocalPos
        {
            get => storedLocalPosition;
            set => storedLocalPosition = value;
        }

        public Vector3 localPosition
        {
            get => LocalPos;
            set => LocalPos = value;
        }

        public Quaternion localRotation
        {
            get => storedLocalRotation;
            set => storedLocalRotation = Quaternion.Normalized(value);
        }

        public Vector3 localScale
        {
            get => storedLocalScale;
            set => storedLocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => storedLocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentTransform is null ? LocalPos : parentTransform.TransformPoint(LocalPos);
            set => LocalPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? storedLocalRotation : parentTransform.rotation * storedLocalRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        // Product of the scales up the chain (exact without skew).
        public Vector3 lossyScale => parentTransform is null ? storedLocalScale : Vector3.Scale(parentTransform.lossyScale, storedLocalScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(LocalPos, storedLocalRotation, storedLocalScale);
                return parentTransform is null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 inverse = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Inv(storedLocalScale))
                    * Matrix4x4.Rotate(Quaternion.Inverse(storedLocalRotation)) * Matrix4x4.Translate(-LocalPos);
                return parentTransform is null ? inverse : inverse * parentTransform.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = LocalPos + storedLocalRotation * Vector3.Scale(storedLocalScale, point);
            return parentTransform is null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentTransform is not null)
            {
                point = parentTransform.InverseTransformPoint(point);
            }
            return Vector3.Scale(Inv(storedLocalScale), Quaternion.Inverse(storedLocalRotation) * (point - LocalPos));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        static Vector3 Inv(Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // Space.Self: the turn is applied after the current local rotation.
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = storedLocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform is not null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot parent " + gameObject.name + " under itself or its own child.");
                    return;
                }
            }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                storedLocalScale = parent is null ? worldScale : Vector3.Scale(worldScale, Inv(parent.lossyScale));
            }
            if (!ReferenceEquals(gameObject, null))
            {
                gameObject.OnTransformParentChanged();
            }
        }

        // A RectTransform taking this one's place (A replaces the component): same slot, children and pose.
        internal void AdoptFrom(Transform old)
        {
            Transform p = old.parentTransform;
            if (p is not null)
            {
                int index = p.children.IndexOf(old);
                if (index >= 0)
                {
                    p.children[index] = this;
                }
                else
                {
                    p.children.Add(this);
                }
            }
            parentTransform = p;
            old.parentTransform = null;
            foreach (Transform child in old.children)
            {
                child.parentTransform = this;
                children.Add(child);
            }
            old.children.Clear();
            storedLocalRotation = old.storedLocalRotation;
            storedLocalScale = old.storedLocalScale;
            LocalPos = old.LocalPos;
        }

        // Children in sibling order; destroyed ones drop out, as they leave Unity's hierarchy.
        List<Transform> Kids()
        {
            children.RemoveAll(c => c.isDestroyed || (!ReferenceEquals(c.gameObject, null) && c.gameObject.isDestroyed));
            return children;
        }

        public int childCount => Kids().Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => Kids()[index];

        /// <summary>
        /// A root always reports 0 in this stub, while Unity gives a root object its order among
        /// the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.Kids().IndexOf(this);

        // Path of child names separated by '/', inactive children included.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.Kids())
                {
                    if (child.gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        // Walks the children by index, as Unity's enumerator does.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < childCount; i++)
            {
                yield return GetChild(i);
            }
        }
    }
}
