using System.Threading;

namespace TeldaDor.ServicePart.Utils
{
    /// <summary>
    /// Runs OnThreadStart once on a foreground thread, then calls OnThreadRun repeatedly until
    /// StopThread sets the stop flag.
    /// </summary>
    public abstract class BaseThread
    {
        private volatile bool _isStopped = false;
        private volatile Thread _thread;

        protected abstract void OnThreadStart();
        protected abstract void OnThreadRun();
        protected abstract void OnThreadStop();

        protected void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Only sets the flag, so a run already in progress finishes first; with block true it
        /// waits up to timeout ms (-1 waits forever) for the thread to end.
        /// </summary>
        public void StopThread(bool block = false, int timeout = -1)
        {
            _isStopped = true;

            if (block)
                _thread.Join(timeout);

            OnThreadStop();
        }

        /// <summary>
        /// With block true, returns only after OnThreadStart has completed on the new thread.
        /// </summary>
        public void Start(bool block = false)
        {
            using (AutoResetEvent startedEvent = new AutoResetEvent(false))
            {
                _thread = new Thread(delegate()
                {
                    OnThreadStart();

                    if (block)
                        startedEvent.Set();

                    while (!_isStopped)
                    {
                        OnThreadRun();
                    }
                });
                // A foreground thread keeps the process alive until the loop exits.
                _thread.IsBackground = false;
                _thread.Start();

                if (block)
                    startedEvent.WaitOne();
            }
        }

        public bool IsRunning()
        {
            return _thread != null && _thread.IsAlive && !_isStopped;
        }
    }
}
