// Stand-in for Unity's navigation: a navmesh of flat rectangles with areas, and agents that walk
// straight over it.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static List<NavMeshRect> rects = new List<NavMeshRect>();

        /// <summary>The nearest point on a rectangle whose area the mask holds, within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (NavMeshRect r in rects)
            {
                if ((areaMask & (1 << r.area)) == 0) continue;
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, r.rect.xMin, r.rect.xMax), r.y,
                    Mathf.Clamp(sourcePosition.z, r.rect.yMin, r.rect.yMax));
                float d = Vector3.Distance(p, sourcePosition);
                if (d > maxDistance || d >= best) continue;
                best = d;
                hit.position = p;
            }
            return best < float.PositiveInfinity;
        }

        /// <summary>The nearest navmesh point of any area, else the point itself.</summary>
        internal static Vector3 Snap(Vector3 point) =>
            SamplePosition(point, out NavMeshHit hit, float.PositiveInfinity, AllAreas) ? hit.position : point;

        public static int GetAreaFromName(string areaName) =>
            ProjectSettings.List("NavMeshAreas.asset", "areas:", "- name:").IndexOf(areaName);

        internal static void Clear()
        {
            rects = new List<NavMeshRect>();
            NavMeshAgent.agents.Clear();
        }
    }

    /// <summary>Walks straight toward its destination at its speed, kept on the navmesh and facing its way.</summary>
    public class NavMeshAgent : Behaviour
    {
        internal static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
        [NonSerialized] Vector3 target;
        [NonSerialized] bool hasPath;

        public float speed = 3.5f;
        public Vector3 velocity { get; internal set; }
        public Vector3 destination { get => target; set => SetDestination(value); }

        public NavMeshAgent() => agents.Add(this);

        /// <summary>
        /// Unlike Unity, which plans a path over the navmesh and can fail, this stub always returns
        /// true, and StepAll walks a straight line to the snapped point, even across gaps between
        /// rectangles.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = NavMesh.Snap(target);
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            velocity = Vector3.zero;
            return true;
        }

        internal static void StepAll(float dt)
        {
            agents.RemoveAll(a => a.destroyed || a.gameObject is null || a.gameObject.isAsset);
            foreach (NavMeshAgent a in agents.ToArray())
            {
                if (!a.enabled || !a.gameObject.activeInHierarchy) a.hasPath = false;
                if (!a.hasPath || dt <= 0f)
                {
                    a.velocity = Vector3.zero;
                    continue;
                }
                Transform t = a.transform;
                Vector3 from = t.position, way = a.target - from;
                bool there = way.magnitude <= a.speed * dt;
                Vector3 next = NavMesh.Snap(there ? a.target : from + way.normalized * (a.speed * dt));
                way = next - from;
                way.y = 0f;
                if (way.sqrMagnitude > 1e-10f) t.rotation = Quaternion.LookRotation(way);
                t.position = next;
                a.velocity = there ? Vector3.zero : (next - from) / dt;
                a.hasPath = !there;
            }
        }
    }
}
