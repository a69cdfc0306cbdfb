// Stand-in for Unity's 2D physics (Rigidbody2D, the circle, box, polygon and edge colliders, Collision2D, RaycastHit2D, Physics2D, LayerMask) (Unity is not on this machine): a small working one, stepped once a frame by FrameLoop: dynamic bodies move with their velocity and gravity, a moving circle is pushed out of the other colliders and bounces off them elastically, with the collision and trigger messages to both sides, under the layer collision matrix; CircleCast and OverlapBoxNonAlloc test the same shapes. A bare Collider2D has no shape.
using System;
using System.Collections.Generic;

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
        internal Vector2 m_Velocity;
        internal bool simMoving;
        internal float simReach;
        internal Vector2 simStart;
        internal Vector2 simPosition;
        internal readonly List<Collider2D> simColliders = new List<Collider2D>();
        internal readonly List<Collider2D> simCircles = new List<Collider2D>();

        public Rigidbody2D()
        {
            Physics2D.register(this);
        }

        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        /// <summary>
        /// The position is written to the Transform at once here, while Unity applies MovePosition
        /// to the body during the next physics update.
        /// </summary>
        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        internal bool live
        {
            get { return !destroyed && !(owner is null) && owner.activeInHierarchy; }
        }
    }

    public partial class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        [SerializeField] bool m_IsTrigger;
        internal readonly Shape2D shape = new Shape2D();
        internal Rigidbody2D simBody;
        internal int simLayer;
        internal bool simMovingCircle;
        internal readonly List<Collider2D> simCandidates = new List<Collider2D>();

        public Collider2D()
        {
            Physics2D.register(this);
        }

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody2D attachedRigidbody
        {
            get { return owner == null ? null : Physics2D.bodyOf(this); }
        }

        internal bool live
        {
            get { return !destroyed && enabled && !(owner is null) && owner.activeInHierarchy; }
        }

        internal virtual bool buildShape()
        {
            return false;
        }
    }

    public sealed partial class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool buildShape()
        {
            Pose2D pose = Pose2D.of(transform);
            shape.setCircle(pose.apply(offset), m_Radius * pose.radiusScale);
            return true;
        }
    }

    public sealed partial class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool buildShape()
        {
            shape.setBox(Pose2D.of(transform), offset, m_Size);
            return true;
        }
    }

    public sealed partial class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        public Vector2[] points { get { return m_Points; } set { m_Points = value; } }

        internal override bool buildShape()
        {
            return shape.setPoints(ShapeKind2D.Polygon, Pose2D.of(transform), offset, m_Points);
        }
    }

    public sealed partial class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return m_Points; } set { m_Points = value; } }

        internal override bool buildShape()
        {
            return shape.setPoints(ShapeKind2D.Chain, Pose2D.of(transform), offset, m_Points);
        }
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector2 point { get; }
        public Vector2 normal { get; }
    }

    public partial class Collision2D
    {
        readonly GameObject other;

        internal Collision2D(Collider2D collider, Rigidbody2D rigidbody, Vector2 relativeVelocity, ContactPoint2D contact)
        {
            other = ReferenceEquals(rigidbody, null) ? collider.gameObject : rigidbody.gameObject;
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contacts = new[] { contact };
        }

        public GameObject gameObject
        {
            get { return other; }
        }

        public Transform transform
        {
            get { return other == null ? null : other.transform; }
        }

        public Collider2D collider { get; }
        public Vector2 relativeVelocity { get; }
        public ContactPoint2D[] contacts { get; }
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }
    }

    public static partial class Physics2D
    {
        sealed class Contact
        {
            public Collider2D a;
            public Collider2D b;
            public Rigidbody2D bodyA;
            public Rigidbody2D bodyB;
            public bool trigger;
            public bool touched;
            public bool wasTouching;
            public Vector2 point;
            public Vector2 normal;
            public Vector2 relativeVelocity;
        }

        struct Message
        {
            public string name;
            public Collider2D self;
            public Rigidbody2D body;
            public object argument;
        }

        const float skin = 0.01f;
        const float overlapTolerance = 1e-4f;
        const int maxSteps = 1000;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly List<Collider2D> live = new List<Collider2D>();
        static readonly List<Rigidbody2D> movers = new List<Rigidbody2D>();
        static readonly List<Collider2D> circles = new List<Collider2D>();
        static readonly int[] ignoredLayers = new int[32];
        static readonly Dictionary<(int, int, bool), Contact> contacts = new Dictionary<(int, int, bool), Contact>();
        static readonly List<(int, int, bool)> ended = new List<(int, int, bool)>();
        static readonly List<Message> messages = new List<Message>();
        static readonly Predicate<Collider2D> deadCollider = c => c.destroyed;
        static readonly Predicate<Rigidbody2D> deadBody = b => b.destroyed;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>
        /// Setting this has no effect in this stub: nothing reads it, whereas in Unity it makes
        /// transform changes sync to physics before queries and simulation.
        /// </summary>
        public static bool autoSyncTransforms { get; set; }

        /// <summary>
        /// The empty body differs from Unity, where this pushes pending Transform changes into the
        /// physics engine. Here none are pending, because simulate and each query rebuild the
        /// shapes from the Transforms through buildShape.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredLayers[layer1] |= 1 << layer2;
                ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                ignoredLayers[layer1] &= ~(1 << layer2);
                ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        internal static void register(Collider2D c)
        {
            colliders.Add(c);
        }

        internal static void register(Rigidbody2D b)
        {
            bodies.Add(b);
        }

        internal static Rigidbody2D bodyOf(Collider2D c)
        {
            for (Transform t = c.transform; !(t is null); t = t.parent)
            {
                List<Component> components = t.gameObject.components;
                for (int i = 0; i < components.Count; i++)
                {
                    if (components[i] is Rigidbody2D body && !body.destroyed)
                    {
                        return body;
                    }
                }
            }
            return null;
        }

        internal static void reset()
        {
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
            colliders.RemoveAll(deadCollider);
            bodies.RemoveAll(deadBody);
            live.Clear();
            movers.Clear();
            circles.Clear();
            contacts.Clear();
            messages.Clear();
            gravity = new Vector2(0f, -9.81f);
        }

        internal static void simulate(float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }
            gather();
            int steps = measure(deltaTime);
            findCandidates();
            float h = deltaTime / steps;
            Vector2 g = gravity;
            for (int s = 0; s < steps; s++)
            {
                for (int i = 0; i < movers.Count; i++)
                {
                    Rigidbody2D b = movers[i];
                    b.m_Velocity += g * (b.gravityScale * h);
                    move(b, b.m_Velocity * h);
                }
                for (int i = 0; i < circles.Count; i++)
                {
                    Collider2D c = circles[i];
                    List<Collider2D> candidates = c.simCandidates;
                    for (int j = 0; j < candidates.Count; j++)
                    {
                        resolve(c, candidates[j]);
                    }
                }
            }
            foreach (Rigidbody2D b in movers)
            {
                if (b.simPosition.x != b.simStart.x || b.simPosition.y != b.simStart.y)
                {
                    Transform t = b.transform;
                    t.position = new Vector3(b.simPosition.x, b.simPosition.y, t.position.z);
                }
            }
            collectMessages();
            dispatch();
        }

        static void gather()
        {
            colliders.RemoveAll(deadCollider);
            bodies.RemoveAll(deadBody);
            live.Clear();
            movers.Clear();
            circles.Clear();
            foreach (Rigidbody2D b in bodies)
            {
                b.simColliders.Clear();
                b.simCircles.Clear();
                // Only Dynamic bodies move in this stub. In Unity a Kinematic Rigidbody2D also
                // moves by its velocity, only without gravity or collision response.
                b.simMoving = b.live && b.bodyType == RigidbodyType2D.Dynamic;
                if (b.simMoving)
                {
                    b.simStart = b.transform.position;
                    b.simPosition = b.simStart;
                    movers.Add(b);
                }
            }
            foreach (Collider2D c in colliders)
            {
                if (!c.live || !c.buildShape())
                {
                    continue;
                }
                live.Add(c);
                c.simLayer = c.gameObject.layer;
                c.simBody = bodyOf(c);
                c.simMovingCircle = false;
                if (!(c.simBody is null))
                {
                    c.simBody.simColliders.Add(c);
                    // Only circle colliders on moving bodies are pushed out, bounce and raise
                    // messages here. Boxes, polygons and edges act only as obstacles and never
                    // collide with each other, unlike Unity, which resolves every shape pair.
                    if (c.simBody.simMoving && c is CircleCollider2D)
                    {
                        c.simMovingCircle = true;
                        c.simBody.simCircles.Add(c);
                        circles.Add(c);
                    }
                }
            }
        }

        static int measure(float deltaTime)
        {
            float g = gravity.magnitude;
            int steps = 1;
            foreach (Rigidbody2D b in movers)
            {
                b.simReach = (b.m_Velocity.magnitude + g * Math.Abs(b.gravityScale) * deltaTime) * deltaTime;
                if (b.simCircles.Count == 0)
                {
                    continue;
                }
                float smallest = float.PositiveInfinity;
                foreach (Collider2D c in b.simCircles)
                {
                    smallest = Math.Min(smallest, c.shape.radius);
                }
                smallest = Math.Max(smallest, 0.02f);
                steps = Math.Max(steps, (int)Math.Ceiling(b.simReach / (0.5f * smallest)));
            }
            return Math.Min(steps, maxSteps);
        }

        static void findCandidates()
        {
            foreach (Rigidbody2D b in movers)
            {
                foreach (Collider2D c in b.simCircles)
                {
                    c.simCandidates.Clear();
                    Vector2 center = c.shape.center;
                    float reach = b.simReach + 2f * c.shape.radius + 0.5f;
                    int ignored = ignoredLayers[c.simLayer];
                    for (int i = 0; i < live.Count; i++)
                    {
                        Collider2D o = live[i];
                        Rigidbody2D other = o.simBody;
                        if (ReferenceEquals(other, b) || (ignored & (1 << o.simLayer)) != 0)
                        {
                            continue;
                        }
                        float margin = reach;
                        if (!(other is null) && other.simMoving)
                        {
                            if (o.simMovingCircle && o.GetInstanceID() < c.GetInstanceID())
                            {
                                continue;
                            }
                            margin += other.simReach + 2f * o.shape.radius + 0.5f;
                        }
                        if (o.shape.nearCircle(center, margin))
                        {
                            c.simCandidates.Add(o);
                        }
                    }
                }
            }
        }

        static void move(Rigidbody2D b, Vector2 d)
        {
            if (d.x == 0f && d.y == 0f)
            {
                return;
            }
            b.simPosition += d;
            List<Collider2D> attached = b.simColliders;
            for (int i = 0; i < attached.Count; i++)
            {
                attached[i].shape.translate(d);
            }
        }

        static void resolve(Collider2D c, Collider2D o)
        {
            Shape2D circle = c.shape;
            Shape2D shape = o.shape;
            float r = circle.radius;
            float reach = r + skin;
            if (circle.center.x - reach > shape.max.x || circle.center.x + reach < shape.min.x || circle.center.y - reach > shape.max.y || circle.center.y + reach < shape.min.y)
            {
                return;
            }
            Rigidbody2D body = c.simBody;
            Rigidbody2D other = o.simBody;
            bool mutual = o.simMovingCircle;
            Vector2 relative = !(other is null) && other.simMoving ? body.m_Velocity - other.m_Velocity : body.m_Velocity;
            Vector2 normal, point;
            float separation = shape.separation(circle.center, -relative, out normal, out point);
            if (separation >= r + skin)
            {
                return;
            }
            if (c.isTrigger || o.isTrigger)
            {
                if (separation < r)
                {
                    record(c, o, true, point, normal, relative);
                }
                return;
            }
            float approach = Vector2.Dot(relative, normal);
            if (separation >= r && approach >= 0f)
            {
                return;
            }
            record(c, o, false, point, normal, relative);
            float depth = Math.Max(r - separation, 0f);
            if (mutual)
            {
                move(body, normal * (depth * 0.5f));
                move(other, normal * (-depth * 0.5f));
                if (approach < 0f)
                {
                    body.m_Velocity -= normal * approach;
                    other.m_Velocity += normal * approach;
                }
                return;
            }
            move(body, normal * depth);
            float along = Vector2.Dot(body.m_Velocity, normal);
            if (along < 0f)
            {
                // Reversing the full normal part of the velocity gives a perfectly elastic bounce.
                // In Unity a collider with no physics material has zero bounciness and does not
                // rebound.
                body.m_Velocity -= normal * (2f * along);
            }
        }

        static void record(Collider2D c, Collider2D o, bool trigger, Vector2 point, Vector2 normal, Vector2 relative)
        {
            var key = (c.GetInstanceID(), o.GetInstanceID(), trigger);
            Contact k;
            if (!contacts.TryGetValue(key, out k))
            {
                k = new Contact { a = c, b = o, trigger = trigger };
                contacts.Add(key, k);
            }
            if (k.touched)
            {
                return;
            }
            k.touched = true;
            k.bodyA = c.simBody;
            k.bodyB = o.simBody;
            k.point = point;
            k.normal = normal;
            k.relativeVelocity = relative;
        }

        static void collectMessages()
        {
            ended.Clear();
            foreach (var pair in contacts)
            {
                Contact k = pair.Value;
                if (k.touched)
                {
                    // A trigger pair that keeps touching gets no message here, whereas Unity sends
                    // OnTriggerStay2D to both sides each physics step.
                    if (!k.wasTouching)
                    {
                        queue(k, k.trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D");
                    }
                    else if (!k.trigger)
                    {
                        queue(k, "OnCollisionStay2D");
                    }
                    k.wasTouching = true;
                    k.touched = false;
                }
                else
                {
                    queue(k, k.trigger ? "OnTriggerExit2D" : "OnCollisionExit2D");
                    ended.Add(pair.Key);
                }
            }
            foreach (var key in ended)
            {
                contacts.Remove(key);
            }
        }

        static void queue(Contact k, string name)
        {
            object toA, toB;
            if (k.trigger)
            {
                toA = k.b;
                toB = k.a;
            }
            else
            {
                toA = new Collision2D(k.b, k.bodyB, k.relativeVelocity, new ContactPoint2D(k.point, k.normal));
                toB = new Collision2D(k.a, k.bodyA, -k.relativeVelocity, new ContactPoint2D(k.point, -k.normal));
            }
            messages.Add(new Message { name = name, self = k.a, body = k.bodyA, argument = toA });
            messages.Add(new Message { name = name, self = k.b, body = k.bodyB, argument = toB });
        }

        static void dispatch()
        {
            Message[] batch = messages.ToArray();
            messages.Clear();
            foreach (Message m in batch)
            {
                GameObject own = m.self.owner;
                deliver(own, m);
                if (!ReferenceEquals(m.body, null) && !ReferenceEquals(m.body.owner, own))
                {
                    deliver(m.body.owner, m);
                }
            }
        }

        static void deliver(GameObject target, Message m)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            try
            {
                target.SendMessage(m.name, m.argument, SendMessageOptions.DontRequireReceiver);
            }
            catch (Exception e)
            {
                FrameLoop.reportException(e);
            }
        }

        static bool queryable(Collider2D c, int layerMask)
        {
            return c.live && (layerMask & (1 << c.gameObject.layer)) != 0 && c.buildShape();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            float bestDistance = float.PositiveInfinity;
            float bestSeparation = float.PositiveInfinity;
            Vector2 dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            distance = Math.Max(distance, 0f);
            Vector2 end = origin + dir * distance;
            Vector2 lo = Vector2.Min(origin, end) - new Vector2(radius, radius);
            Vector2 hi = Vector2.Max(origin, end) + new Vector2(radius, radius);
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider2D c = colliders[i];
                if (!queryable(c, layerMask) || !c.shape.boundsOverlap(lo, hi, 0f))
                {
                    continue;
                }
                Vector2 normal, point;
                float separation = c.shape.separation(origin, -dir, out normal, out point);
                if (separation < radius && (separation <= 0f || Vector2.Dot(dir, normal) <= 0f))
                {
                    if (bestDistance > 0f || separation < bestSeparation)
                    {
                        best = new RaycastHit2D { collider = c, normal = normal, centroid = origin, distance = 0f };
                        bestDistance = 0f;
                        bestSeparation = separation;
                    }
                    continue;
                }
                float t;
                if (dir != Vector2.zero && c.shape.cast(origin, radius, dir, Math.Min(distance, bestDistance), out t, out normal) && t < bestDistance)
                {
                    Vector2 centroid = origin + dir * t;
                    best = new RaycastHit2D { collider = c, normal = normal, centroid = centroid, distance = t };
                    bestDistance = t;
                }
            }
            return best;
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask)
        {
            float radians = angle * Mathf.Deg2Rad;
            Vector2 axisX = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
            Vector2 axisY = new Vector2(-axisX.y, axisX.x);
            Vector2 half = new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f;
            Vector2 extent = new Vector2(Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y, Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y);
            int found = 0;
            for (int i = 0; i < colliders.Count && found < results.Length; i++)
            {
                Collider2D c = colliders[i];
                if (queryable(c, layerMask) && c.shape.boundsOverlap(point - extent, point + extent, 0f) && c.shape.overlapsBox(point, axisX, axisY, half, overlapTolerance))
                {
                    results[found++] = c;
                }
            }
            return found;
        }
    }
}
