// Stand-in for Unity: navigation on an empty navmesh, where every point is walkable and paths are straight lines.
using System;
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() => corners = new Vector3[0];
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    // Keeps its destination and path; it does not move by itself.
    public class NavMeshAgent : Behaviour
    {
        public bool autoRepath = true;
        public int areaMask = -1;
        [NonSerialized] NavMeshPath path;
        [NonSerialized] Vector3 target;

        public Vector3 destination { get => target; set => SetDestination(value); }
        /// <summary>
        /// This always computes a path and returns true, even on a disabled or inactive agent,
        /// where Unity logs an error and returns false.
        /// </summary>
        public bool SetDestination(Vector3 target) { this.target = target; return NavMesh.CalculatePath(transform.position, target, -1, path ??= new NavMeshPath()); }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
    }
}
