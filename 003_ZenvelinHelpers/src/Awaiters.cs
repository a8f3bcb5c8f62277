using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Awaitable waits measured in frames and game time: `await Awaiters.NextFrame;`.
    /// They poll with Task.Yield, which on the engine's main-thread context resumes one frame later.
    /// </summary>
    public static class Awaiters
    {
        public static Task NextFrame => nextFrame();

        static async Task nextFrame()
        {
            int frame = Time.frameCount;
            do
            {
                await Task.Yield();
            } while (Time.frameCount == frame);
        }

        /// <summary>Waits the given scaled game time.</summary>
        public static async Task Seconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
                await nextFrame();
        }

        /// <summary>Waits the given real time (ignores time scale).</summary>
        public static async Task SecondsRealtime(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
                await nextFrame();
        }

        /// <summary>Waits as long as the condition is true (checked once per frame).</summary>
        public static async Task While(Func<bool> condition)
        {
            while (condition())
                await nextFrame();
        }
    }
}
