/*
 * A single background thread that runs posted actions one at a time, in the order they were
 * posted. postOp enqueues under a lock and wakes the loop, and the loop waits while the queue is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stat.src
{
    internal class StatThread
    {
        private readonly Thread thread;
        private readonly object _locker = new object();
        private readonly Queue<Action> _taskQueue = new Queue<Action>();

        public StatThread()
        {
            thread = new Thread(loop)
            {
                IsBackground = true,
                Name = "zensalio-stat"
            };
        }

        public void postOp(Action action)
        {
            lock (_locker)
            {
                _taskQueue.Enqueue(action);
                Monitor.PulseAll(_locker);
            }
        }

        public void start()
        {
            thread.Start();
        }

        public void stop()
        {
            // Null is the stop marker: actions posted earlier still run, then the loop returns and
            // Join waits for it.
            postOp(null);
            thread.Join();
        }

        private void loop()
        {
            while (true)
            {

                Action action;
                lock (_locker)
                {
                    while (_taskQueue.Count == 0)
                    {
                        Monitor.Wait(_locker);
                    }

                    action = _taskQueue.Dequeue();
                }

                if (action == null)
                {
                    return;
                }

                action();
            }
        }
    }
}
