// Stand-in for the Unity engine's physics contacts (UnityEngine): the host reports triggers and collisions.
using System.Linq;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>OnTriggerEnter(other's collider) to the target's components; nothing when the other has no enabled collider.</summary>
        public static void Trigger(GameObject target, GameObject other)
        {
            if (Reachable(target) && ColliderOf(other) is Collider collider) SendMessage(target, "OnTriggerEnter", collider);
        }

        /// <summary>OnCollisionEnter (first contact of this pair) then OnCollisionStay to the target's components.</summary>
        public static void Collide(GameObject target, GameObject other)
        {
            if (!Reachable(target)) return;
            var c = NewCollision();
            if (Physics.Touching.Add((target, other))) SendMessage(target, "OnCollisionEnter", c);
            SendMessage(target, "OnCollisionStay", c);
        }

        /// <summary>OnCollisionExit to the target's components; the pair stops touching.</summary>
        public static void Separate(GameObject target, GameObject other)
        {
            Physics.Touching.Remove((target, other));
            if (Reachable(target)) SendMessage(target, "OnCollisionExit", NewCollision());
        }

        // A target whose colliders are all disabled gets no contacts (one without colliders still does).
        static bool Reachable(GameObject target)
        {
            if (!target || !target.activeInHierarchy) return false;
            var cols = target.GetComponents<Collider>();
            return cols.Length == 0 || cols.Any(c => c.enabled);
        }

        static Collider ColliderOf(GameObject go) => go ? go.GetComponents<Collider>().FirstOrDefault(c => c.enabled) ?? go.GetComponent<Collider>() : null;

        static Collision NewCollision() => new Collision { contacts = new[] { new ContactPoint() } };
    }
}
