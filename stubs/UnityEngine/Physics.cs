// Stand-in for Unity's Physics (UnityEngine): ray queries against the scene's colliders, and the fixed-step update
// that moves rigidbodies and sends trigger and collision messages for overlapping bounds.
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static readonly Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

        public static Vector3 gravity { get; set; } = defaultGravity;

        sealed class Contact
        {
            public Collider a, b;
            public bool trigger;
        }

        // For whoever resets the host between runs.
        internal static void Reset()
        {
            gravity = defaultGravity;
            contacts.Clear();
        }

        static IEnumerable<Collider> ActiveColliders()
        {
            foreach (GameObject go in Runtime.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (c.enabled)
                            yield return c;
        }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, bool nearestOnly)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f))
                return hits;
            foreach (Collider c in ActiveColliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0 || !c.RaycastShape(ray, maxDistance, out RaycastHit hit))
                    continue;
                if (!nearestOnly || hits.Count == 0)
                    hits.Add(hit);
                else if (hit.distance < hits[0].distance)
                    hits[0] = hit;
            }
            return hits;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, maxDistance, layerMask, true).Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, true);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, maxDistance, layerMask, false).ToArray();
        }

        // Called once per fixed step by the frame loop, after FixedUpdate.
        internal static void Step(float dt)
        {
            var colliders = new List<Collider>();
            var bodies = new List<Rigidbody>();
            foreach (GameObject go in Runtime.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Rigidbody rb in go.GetComponents<Rigidbody>())
                    bodies.Add(rb);
                foreach (Collider c in go.GetComponents<Collider>())
                    if (c.enabled)
                        colliders.Add(c);
            }
            // Bodies are only integrated in this step, and overlapping colliders get messages but
            // nothing here pushes them apart, while Unity resolves contacts so bodies do not sink
            // into each other.
            foreach (Rigidbody rb in bodies)
                if (rb && !rb.isKinematic)
                    rb.Integrate(gravity, dt);

            int n = colliders.Count;
            var rbs = new Rigidbody[n];
            var boxes = new Bounds[n];
            var alive = new HashSet<Collider>();
            var moving = new List<int>();
            var isMoving = new bool[n];
            for (int i = 0; i < n; i++)
            {
                Collider c = colliders[i];
                rbs[i] = c.attachedRigidbody;
                if (rbs[i] != null && !rbs[i].detectCollisions)
                    continue;
                boxes[i] = c.bounds;
                alive.Add(c);
                if (rbs[i] != null || c is CharacterController)
                {
                    moving.Add(i);
                    isMoving[i] = true;
                }
            }

            var touching = new HashSet<(int, int)>();
            var entered = new List<Contact>();
            var staying = new List<Contact>();
            foreach (int i in moving)
            {
                Collider a = colliders[i];
                for (int j = 0; j < n; j++)
                {
                    Collider b = colliders[j];
                    if (j == i || !alive.Contains(b) || (j < i && isMoving[j]) || (rbs[i] != null && rbs[i] == rbs[j]))
                        continue;
                    if (!boxes[i].Intersects(boxes[j]))
                        continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynamic = (rbs[i] != null && !rbs[i].isKinematic) || (rbs[j] != null && !rbs[j].isKinematic);
                    if (!trigger && !dynamic)
                        continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    touching.Add(key);
                    if (contacts.TryGetValue(key, out Contact known))
                        staying.Add(known);
                    else
                    {
                        var contact = new Contact { a = a, b = b, trigger = trigger };
                        contacts[key] = contact;
                        entered.Add(contact);
                    }
                }
            }

            var exited = new List<Contact>();
            foreach (var pair in new List<KeyValuePair<(int, int), Contact>>(contacts))
            {
                if (touching.Contains(pair.Key))
                    continue;
                contacts.Remove(pair.Key);
                // Pairs that ended because a collider was disabled, destroyed or left the scene get no exit message.
                if (alive.Contains(pair.Value.a) && alive.Contains(pair.Value.b))
                    exited.Add(pair.Value);
            }

            foreach (Contact c in entered)
                Notify(c, c.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
            foreach (Contact c in staying)
                Notify(c, c.trigger ? "OnTriggerStay" : "OnCollisionStay");
            foreach (Contact c in exited)
                Notify(c, c.trigger ? "OnTriggerExit" : "OnCollisionExit");
        }

        static void Notify(Contact contact, string message)
        {
            Send(contact.a, contact.b, message, contact.trigger);
            Send(contact.b, contact.a, message, contact.trigger);
        }

        // Sends to the collider's object and, when it differs, to its rigidbody's object, with the other collider
        // (triggers) or a Collision describing the other side (collisions).
        static void Send(Collider self, Collider other, string message, bool trigger)
        {
            if (!self || !other)
                return;
            Rigidbody selfBody = self.attachedRigidbody, otherBody = other.attachedRigidbody;
            object arg = other;
            if (!trigger)
            {
                Vector3 vSelf = selfBody != null ? selfBody.velocity : Vector3.zero;
                Vector3 vOther = otherBody != null ? otherBody.velocity : Vector3.zero;
                arg = new Collision(other, vOther - vSelf);
            }
            GameObject go = self.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (selfBody != null && selfBody.gameObject != go)
                selfBody.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
