// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and CapsuleCollider (working, kept plain:
// a collider is its shape's world-space bounding box; a sphere keeps its radius under rotation).
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        internal Collider()
        {
            Physics.Register(this);
        }

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        /// <summary>
        /// The world-space box around the shape: its local box, with rotation and scale, boxed again.
        /// </summary>
        public virtual Bounds bounds
        {
            // Computed even when the collider is disabled or its object inactive; Unity then gives
            // an empty box.
            get
            {
                Bounds local = LocalBounds;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    world.Encapsulate(transform.TransformPoint(new Vector3(
                        (corner & 1) != 0 ? max.x : min.x, (corner & 2) != 0 ? max.y : min.y, (corner & 4) != 0 ? max.z : min.z)));
                }

                return world;
            }
        }

        /// <summary>
        /// The shape's box in local space; a collider of no simpler shape (a mesh) is the unit box.
        /// </summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        /// <summary>
        /// The point itself when inside, else the nearest point of the (oriented) local box.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            Bounds local = LocalBounds;
            return transform.TransformPoint(local.ClosestPoint(transform.InverseTransformPoint(position)));
        }

        internal bool Participates => !IsDestroyed && GameObjectOrNull != null && !GameObjectOrNull.IsAsset && m_Enabled && GameObjectOrNull.activeInHierarchy;

        internal Rigidbody AttachedRigidbody => GameObjectOrNull.GetComponentInParent<Rigidbody>(true);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Bounds LocalBounds => new Bounds(m_Center, m_Size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        private float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius));

        internal override Bounds LocalBounds => new Bounds(m_Center, Vector3.one * (2f * m_Radius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 worldCenter = transform.TransformPoint(m_Center);
            return worldCenter + Vector3.ClampMagnitude(position - worldCenter, WorldRadius);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        public float height
        {
            get => m_Height;
            set => m_Height = value;
        }

        /// <summary>
        /// ClosestPoint and every query see the capsule as this box, turned and scaled with the
        /// transform, so points near its rounded ends count as on it; Unity uses the true capsule,
        /// with radius scaled by the larger of the two cross axes.
        /// </summary>
        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * (2f * m_Radius);
                size[Mathf.Clamp(m_Direction, 0, 2)] = Mathf.Max(m_Height, 2f * m_Radius);
                return new Bounds(m_Center, size);
            }
        }
    }
}
