// Part of the Google Mobile Ads and Unity IAP stand-ins: the answers those services give on the engine's next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class NextFrame
    {
        private readonly List<Action> _pending = new List<Action>();

        /// <summary>With keepAcrossBoot false, a boot drops the answers still pending.</summary>
        public NextFrame(bool keepAcrossBoot)
        {
            Engine.Booting += () =>
            {
                if (!keepAcrossBoot) _pending.Clear();
                Engine.InputUpdate -= Run;
                Engine.InputUpdate += Run;
            };
            Engine.InputUpdate += Run;
        }

        public void Later(Action action) => _pending.Add(action);

        private void Run()
        {
            var now = _pending.ToArray();
            _pending.Clear();
            foreach (var action in now)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
