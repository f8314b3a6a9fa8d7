// Stand-in for Unity's Rigidbody, ForceMode and Collision (UnityEngine): velocity integration with gravity and drag;
// no collision response.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        Vector3 velocityValue, angularVelocityValue;
        bool detectCollisionsValue = true;

        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; } }
        public Vector3 angularVelocity { get { return angularVelocityValue; } set { angularVelocityValue = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool detectCollisions { get { return detectCollisionsValue; } set { detectCollisionsValue = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
        public float drag { get { return m_Drag; } set { m_Drag = Mathf.Max(value, 0f); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        static Vector3 Delta(Vector3 amount, ForceMode mode, float mass)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Acceleration: return amount * dt;
                case ForceMode.Impulse: return amount / mass;
                case ForceMode.VelocityChange: return amount;
                default: return amount * dt / mass;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!m_IsKinematic)
                velocityValue += Delta(force, mode, m_Mass);
        }

        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            // Torque is divided by mass here and the ForceMode is applied as for AddForce, whereas
            // Unity divides torque by the body's inertia tensor.
            if (!m_IsKinematic)
                angularVelocityValue += Delta(torque, mode, m_Mass);
        }

        // A push away from the explosion, falling off linearly to zero at explosionRadius (a radius of 0 means no falloff).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            if (m_IsKinematic)
                return;
            Vector3 offset = transform.position - explosionPosition;
            float dist = offset.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius)
                return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = dist > 1e-6f ? offset / dist : Vector3.up;
            // The push is added as force divided by mass without a time step, like an impulse,
            // while Unity's AddExplosionForce uses ForceMode.Force by default; it also adds no
            // torque or upward modifier.
            velocityValue += dir * (explosionForce * scale / m_Mass);
        }

        internal void Integrate(Vector3 gravity, float dt)
        {
            // Integrate does not check isKinematic, so a kinematic body here still moves by its
            // velocity and gravity, unlike Unity, where physics does not move kinematic bodies.
            if (m_UseGravity)
                velocityValue += gravity * dt;
            if (m_Drag > 0f)
                velocityValue *= Mathf.Max(0f, 1f - m_Drag * dt);
            transform.position += velocityValue * dt;
            float angle = angularVelocityValue.magnitude * dt;
            if (angle > 0f)
                transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, angularVelocityValue.normalized) * transform.rotation;
        }
    }

    public class Collision
    {
        Collider colliderValue;
        Vector3 relativeVelocityValue;

        public Collision() { }
        internal Collision(Collider other, Vector3 relativeVelocity)
        {
            colliderValue = other;
            relativeVelocityValue = relativeVelocity;
        }

        public Collider collider { get { return colliderValue; } }
        public GameObject gameObject { get { Rigidbody rb = rigidbody; return rb != null ? rb.gameObject : colliderValue != null ? colliderValue.gameObject : null; } }
        public Transform transform { get { GameObject go = gameObject; return go != null ? go.transform : null; } }
        public Rigidbody rigidbody { get { return colliderValue != null ? colliderValue.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get { return relativeVelocityValue; } }
    }
}
