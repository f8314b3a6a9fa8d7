// Stand-in for Unity's NavMesh and NavMeshAgent (UnityEngine.AI): there is no nav mesh; an agent walks a straight
// line to its destination at its speed each frame, facing the way it walks.
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly Dictionary<string, int> areas = new Dictionary<string, int> { { "Walkable", 0 }, { "Not Walkable", 1 }, { "Jump", 2 } };

        public static int GetAreaFromName(string areaName)
        {
            // An unknown name is added here with the next free index, unlike Unity, which returns
            // -1 for an area that is not defined.
            if (!areas.TryGetValue(areaName ?? "", out int area))
                areas[areaName ?? ""] = area = areas.Count;
            return area;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> live = new List<NavMeshAgent>();

        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_AngularSpeed = 120f;
        [SerializeField] float m_Acceleration = 8f;
        [SerializeField] float m_StoppingDistance;
        [SerializeField] bool m_AutoBraking = true;
        [SerializeField] bool m_AutoRepath = true;
        [SerializeField] int m_AreaMask = -1;
        bool pathSet, everHadPath, stopped, destinationSet;
        Vector3 target, velocityValue, simPosition;
        bool simulated;

        static NavMeshAgent() { Runtime.EngineUpdate += Tick; }
        public NavMeshAgent() { live.Add(this); }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public float angularSpeed { get { return m_AngularSpeed; } set { m_AngularSpeed = value; } }
        public float acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }
        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }
        public bool autoBraking { get { return m_AutoBraking; } set { m_AutoBraking = value; } }
        public bool autoRepath { get { return m_AutoRepath; } set { m_AutoRepath = value; } }
        public int areaMask { get { return m_AreaMask; } set { m_AreaMask = value; } }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get { return stopped; } set { stopped = value; } }
        public bool hasPath { get { return pathSet; } }
        /// <summary>
        /// Always false here, since a path is set at once; in Unity it is true while a requested
        /// path is still being computed.
        /// </summary>
        public bool pathPending { get { return false; } }
        public bool isPathStale { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return everHadPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid; } }
        public float remainingDistance { get { return pathSet ? Vector3.Distance(AgentPosition, target) : 0f; } }
        public Vector3 velocity { get { return pathSet && !stopped ? velocityValue : Vector3.zero; } set { velocityValue = value; } }

        public Vector3 destination
        {
            get { return destinationSet ? target : transform.position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            this.target = target;
            destinationSet = pathSet = everHadPath = true;
            return true;
        }

        public void ResetPath()
        {
            pathSet = false;
            velocityValue = Vector3.zero;
        }

        // The simulated agent position: the transform's unless updatePosition is off.
        Vector3 AgentPosition { get { return updatePosition || !simulated ? transform.position : simPosition; } }

        void Place(Vector3 position)
        {
            simPosition = position;
            simulated = true;
            if (updatePosition)
                transform.position = position;
        }

        public void Move(Vector3 offset) { Place(AgentPosition + offset); }

        public bool Warp(Vector3 newPosition)
        {
            simPosition = newPosition;
            simulated = true;
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        void Step(float deltaTime)
        {
            Vector3 position = AgentPosition;
            Vector3 toTarget = target - position;
            float distance = toTarget.magnitude;
            float arrive = Mathf.Max(m_StoppingDistance, 0.01f);
            Vector3 direction = distance > 0f ? toTarget / distance : Vector3.zero;
            // The agent moves at full speed from the first frame and stops dead, ignoring
            // acceleration and autoBraking, which in Unity ramp the speed up and down.
            float step = m_Speed * deltaTime;
            if (distance - step <= arrive)
            {
                if (distance > m_StoppingDistance)
                    Place(target - direction * m_StoppingDistance);
                pathSet = false;
                velocityValue = Vector3.zero;
            }
            else
            {
                Place(position + direction * step);
                velocityValue = direction * m_Speed;
            }
            var flat = new Vector3(direction.x, 0f, direction.z);
            // The facing snaps to the walking direction at once, ignoring angularSpeed, by which
            // Unity turns the agent gradually.
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(flat);
        }

        static void Tick(float deltaTime)
        {
            for (int i = live.Count - 1; i >= 0; i--)
            {
                NavMeshAgent agent = live[i];
                if (!agent)
                {
                    live.RemoveAt(i);
                    continue;
                }
                if (!agent.isActiveAndEnabled)
                    agent.ResetPath();
                else if (agent.pathSet && !agent.stopped)
                    agent.Step(deltaTime);
            }
        }
    }
}
