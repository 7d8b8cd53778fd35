// Stand-in for UnityEngine.Transform and RectTransform (working: hierarchy and TRS math; a RectTransform
// holds its layout values).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => _parent == null ? m_LocalPosition : _parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => _parent == null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        /// <summary>
        /// The point is scaled axis by axis by lossyScale and then rotated. Under a non-uniformly
        /// scaled parent with a rotated child, this gives a different point from Unity, which
        /// applies the full local-to-world matrix, skew included.
        /// </summary>
        public Vector3 TransformPoint(Vector3 localPoint) => position + rotation * Vector3.Scale(lossyScale, localPoint);

        public Vector3 InverseTransformPoint(Vector3 worldPoint) =>
            Divide(Quaternion.Inverse(rotation) * (worldPoint - position), lossyScale);

        public Vector3 InverseTransformDirection(Vector3 worldDirection) => Quaternion.Inverse(rotation) * worldDirection;

        private static Vector3 Divide(Vector3 value, Vector3 scale) =>
            new Vector3(scale.x == 0f ? 0f : value.x / scale.x, scale.y == 0f ? 0f : value.y / scale.y, scale.z == 0f ? 0f : value.z / scale.z);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            m_LocalPosition = localPosition;
            m_LocalRotation = localRotation;
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction);
            }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
            {
                return;
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            _parent?.Children.Remove(this);
            _parent = parent;
            _parent?.Children.Add(this);
            if (_parent == null && !gameObject.IsAsset)
            {
                gameObject.SceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                m_LocalScale = Divide(worldScale, parentScale);
            }

            if (!gameObject.IsAsset)
            {
                EngineLoop.RefreshActivation(gameObject);
            }
        }

        /// <summary>
        /// Swaps this transform for one of another kind (a RectTransform), keeping its place and values.
        /// </summary>
        internal Transform ReplaceWith(System.Type transformType)
        {
            var replacement = (Transform)System.Activator.CreateInstance(transformType, true);
            GameObject owner = gameObject;
            owner.Components[owner.Components.IndexOf(this)] = replacement;
            replacement.GameObjectOrNull = owner;
            replacement.m_LocalPosition = m_LocalPosition;
            replacement.m_LocalRotation = m_LocalRotation;
            replacement.m_LocalScale = m_LocalScale;
            replacement._parent = _parent;
            if (_parent != null)
            {
                _parent.Children[_parent.Children.IndexOf(this)] = replacement;
            }

            foreach (Transform child in Children)
            {
                child._parent = replacement;
                replacement.Children.Add(child);
            }

            owner.transform = replacement;
            IsDestroyed = true;
            return replacement;
        }

        internal void Detach()
        {
            _parent?.Children.Remove(this);
            _parent = null;
        }

        /// <summary>
        /// A root transform gives 0 here, while Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

        /// <summary>
        /// A root transform is left where it is here, while Unity reorders it among the scene's
        /// root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }

            _parent.Children.Remove(this);
            _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; current != null; current = current._parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds a child by name, or by a path of names separated by '/'.
        /// </summary>
        public Transform Find(string n) => FindPath(n, false);

        internal Transform FindPath(string path, bool includeSelf)
        {
            string[] parts = path.Split('/');
            Transform current = this;
            int start = 0;
            if (includeSelf)
            {
                if (parts[0] != name)
                {
                    return null;
                }

                start = 1;
            }

            for (int i = start; i < parts.Length && current != null; i++)
            {
                current = current.Children.FirstOrDefault(child => child.name == parts[i]);
            }

            return current;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Setting anchoredPosition here only stores the value and leaves localPosition unchanged,
        /// while Unity moves the transform. Also, anchorMin and anchorMax start at zero here, while
        /// a RectTransform that Unity creates starts with both at (0.5, 0.5) and a sizeDelta of
        /// (100, 100).
        /// </summary>
        [field: SerializeField] public Vector2 anchoredPosition { get; set; }

        [field: SerializeField] public Vector2 anchorMin { get; set; }

        [field: SerializeField] public Vector2 anchorMax { get; set; }

        [field: SerializeField] public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        [field: SerializeField] public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// The rect here comes from pivot and sizeDelta alone. Unity also adds the parent rect's
        /// size times the anchor spread, so it differs whenever anchorMin and anchorMax are not
        /// equal.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
