// Stand-in for the host program (Siemens.Automation.Basics.Synchronizer), not the real host: a small working replacement.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace Siemens.Automation.Basics.Synchronizer
{
    /// <summary>The host's one UI thread: work queued through ISynchronizeInvoke runs there in order.</summary>
    public sealed class ThreadSynchronizer : ISynchronizeInvoke, IDlc, IDisposable
    {
        private readonly BlockingCollection<WorkItem> m_Queue = new BlockingCollection<WorkItem>();
        private readonly Thread m_Thread;

        public ThreadSynchronizer()
        {
            m_Thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            m_Thread.Start();
        }

        public bool InvokeRequired => Thread.CurrentThread != m_Thread;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var item = new WorkItem(method, args);
            m_Queue.Add(item);
            return item;
        }

        public object EndInvoke(IAsyncResult result)
        {
            var item = (WorkItem)result;
            item.AsyncWaitHandle.WaitOne();
            if (item.Error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(item.Error).Throw();
            }
            return item.AsyncState;
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
            {
                return method.DynamicInvoke(args);
            }
            return EndInvoke(BeginInvoke(method, args));
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            Invoke(action, null);
        }

        /// <summary>Waits until everything queued so far has run.</summary>
        public void Flush()
        {
            Run(() => { });
        }

        public void Dispose()
        {
            m_Queue.CompleteAdding();
        }

        private void Loop()
        {
            foreach (var item in m_Queue.GetConsumingEnumerable())
            {
                try
                {
                    item.AsyncState = item.Method.DynamicInvoke(item.Args);
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    item.Error = ex.InnerException;
                }
                item.Done.Set();
            }
        }

        private sealed class WorkItem : IAsyncResult
        {
            internal readonly Delegate Method;
            internal readonly object[] Args;
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal Exception Error;

            internal WorkItem(Delegate method, object[] args)
            {
                Method = method;
                Args = args;
            }

            public object AsyncState { get; internal set; }
            public WaitHandle AsyncWaitHandle => Done;
            public bool CompletedSynchronously => false;
            public bool IsCompleted => Done.WaitOne(0);
        }
    }
}
