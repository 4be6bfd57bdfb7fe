using System.Collections.Generic;

namespace Jalledex
{
    public class SyncHelp : Singleton<SyncHelp>
    {
        // 在主线程中运行
        public delegate void Runnable();

        /// <summary>
        /// Run may be called from any thread. The list is only touched under mLock.
        /// </summary>
        private List<Runnable> mRunnables = new List<Runnable>();
        private object mLock = new object();

        // 投入一个需要在主线程中运行的事情
        public void Run(Runnable runnable)
        {
            if (runnable == null)
                return;

            lock (mLock)
            {
                mRunnables.Add(runnable);
            }
        }

        /// <summary>
        /// Called once per frame from Engine.Update. Runs the callbacks queued before this call in
        /// queue order, taking each off the queue before it runs; one queued during the batch runs
        /// on a later frame. Callbacks run inside the lock, so Run from other threads waits for the
        /// whole batch.
        /// </summary>
        public void Update()
        {
            lock (mLock)
            {
                int count = mRunnables.Count;
                if (count <= 0)
                    return;

                for (int i = 0; i < count; ++i)
                {
                    Runnable runnable = mRunnables[0];
                    mRunnables.RemoveAt(0);
                    runnable();
                }
            }
        }
    }
}
