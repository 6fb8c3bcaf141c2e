using System;
using System.Collections;
using UnityEngine;

namespace VelraVel.Common.Runtime.Utils
{
    /// <summary>
    /// Runs a wait and then an action from code that has no MonoBehaviour of its own.
    /// </summary>
    public static class Run
    {
        private static Runner _runner;

        /// <summary>
        /// Runs wait on host, or with no host on a hidden runner kept across scene loads (so the
        /// action still comes when the caller's scene unloads), then calls then.
        /// </summary>
        public static void Coroutine(IEnumerator wait, Action then, MonoBehaviour host)
        {
            if (host == null)
            {
                if (_runner == null)
                {
                    var go = new GameObject("Run") {hideFlags = HideFlags.HideAndDontSave};
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _runner = go.AddComponent<Runner>();
                }

                host = _runner;
            }

            host.StartCoroutine(WaitThen(wait, then));
        }

        private static IEnumerator WaitThen(IEnumerator wait, Action then)
        {
            yield return wait;

            if (then != null)
            {
                then();
            }
        }

        private class Runner : MonoBehaviour
        {
        }
    }
}
