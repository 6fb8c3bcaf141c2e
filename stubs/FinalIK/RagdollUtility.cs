// Stand-in for Final IK (RootMotion.FinalIK): RagdollUtility, recording whether the ragdoll is on.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class RagdollUtility : MonoBehaviour
    {
        /// <summary>True once EnableRagdoll was called (the character went limp).</summary>
        public bool IsRagdoll { get; private set; }

        public void EnableRagdoll()
        {
            IsRagdoll = true;
            Debug.Log("Ragdoll enabled on " + name);
        }
    }
}
