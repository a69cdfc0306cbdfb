// Stand-in for UnityEngine's 2D physics (Rigidbody2D, Collider2D, Collision2D, Physics2D, LayerMask) (Unity is not on this machine): plain; bodies keep what is set, casts and overlaps hit nothing, and collision messages arrive only when a caller sends them.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { m_Mask = intVal };
        }
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public sealed partial class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType;
        [SerializeField] float m_GravityScale = 1f;
        Vector2 m_Velocity;

        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }

    public partial class Collider2D : Behaviour
    {
    }

    public sealed partial class CircleCollider2D : Collider2D
    {
    }

    public partial class Collision2D
    {
        readonly GameObject other;

        public Collision2D(GameObject other)
        {
            this.other = other;
        }

        public GameObject gameObject
        {
            get { return other; }
        }

        public Transform transform
        {
            get { return other == null ? null : other.transform; }
        }
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics2D
    {
        public static bool autoSyncTransforms { get; set; }

        public static void SyncTransforms()
        {
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return new RaycastHit2D();
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask)
        {
            return 0;
        }
    }
}
