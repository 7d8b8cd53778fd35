// Stand-in for UnityEngine's Joint, HingeJoint and SpringJoint (plain: they hold their settings; nothing is
// simulated. A hinge reports how far its body has turned about its axis since the angle was first read).
namespace UnityEngine
{
    public class Joint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;
        [SerializeField] private Vector3 m_Axis = Vector3.right;
        [SerializeField] private bool m_AutoConfigureConnectedAnchor = true;

        public Rigidbody connectedBody
        {
            get => m_ConnectedBody;
            set => m_ConnectedBody = value;
        }

        public Vector3 axis
        {
            get => m_Axis;
            set => m_Axis = value;
        }

        public bool autoConfigureConnectedAnchor
        {
            get => m_AutoConfigureConnectedAnchor;
            set => m_AutoConfigureConnectedAnchor = value;
        }
    }

    public class HingeJoint : Joint
    {
        private bool _hasRest;
        private Quaternion _restRotation;

        /// <summary>
        /// Degrees (-180..180) the body has turned about the hinge axis (in its own space) from its local
        /// rotation when the angle was first read, which stands in for the pose the joint was set up in.
        /// </summary>
        public float angle
        {
            get
            {
                if (!_hasRest)
                {
                    _restRotation = transform.localRotation;
                    _hasRest = true;
                }

                Quaternion delta = Quaternion.Inverse(_restRotation) * transform.localRotation;
                Vector3 hingeAxis = axis.normalized;
                float twist = delta.x * hingeAxis.x + delta.y * hingeAxis.y + delta.z * hingeAxis.z;
                return Mathf.DeltaAngle(0f, 2f * Mathf.Atan2(twist, delta.w) * Mathf.Rad2Deg);
            }
        }
    }

    public class SpringJoint : Joint
    {
    }
}
