// Stand-in for Unity's UnitySynchronizationContext: work posted from the main thread or others
// (an await's continuation) runs on the main thread when the loop pumps it, once per frame.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        /// <summary>Runs what was queued before this call; work queued meanwhile waits for the next frame.</summary>
        internal void Pump()
        {
            int count;
            lock (queue) count = queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback cb, object state) item;
                lock (queue) item = queue.Dequeue();
                try { item.cb(item.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
