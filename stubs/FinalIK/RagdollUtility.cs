// Stand-in for Final IK (RootMotion.FinalIK): RagdollUtility, printing when the ragdoll is enabled.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class RagdollUtility : MonoBehaviour
    {
        public void EnableRagdoll() => Debug.Log("Ragdoll enabled on " + name);
    }
}
