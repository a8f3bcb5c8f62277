using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>Coroutine yield instruction that waits the given number of frames.</summary>
    public class WaitForFrames : CustomYieldInstruction
    {
        protected int targetFrame;

        public WaitForFrames(int frames)
        {
            targetFrame = Time.frameCount + frames;
        }

        public override bool keepWaiting => Time.frameCount < targetFrame;
    }
}
