// Part of the frame host stand-in: the host's diagnosis service, which reads the devices' states
// on a background thread, once or cyclically, until done or cancelled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PWID;
using PWID.EventArgs;
using PWID.Interfaces;

namespace FrameHost
{
    public class AsyncResult : IPACTwareAsyncResult
    {
        public static readonly AsyncResult Done = new AsyncResult { IsCompleted = true };

        public bool IsCompleted { get; set; }
    }

    public class DiagnosisService : IPACTwareDiagnosis
    {
        private object mLock = new object();
        private ManualResetEvent mCancel = new ManualResetEvent(false);
        private AsyncResult mRunning;

        public event EventHandler<PACTwareEventActionDiagnosisUpdateArgs> DiagnosisUpdateEvent;
        public event EventHandler<PACTwareEventActionUpdateCyleFinishArgs> DiagnosisUpdateCycleFinishedEvent;

        public IPACTwareAsyncResult BeginDiagnosisUpdate(string guid, IList<IPACTwareProjectNode> nodes, bool cyclic, int cycleTime)
        {
            AsyncResult lResult = new AsyncResult();
            List<ProjectNode> lNodes = nodes.Cast<ProjectNode>().ToList();

            lock (this.mLock)
            {
                if (this.mRunning != null)
                {
                    return null;
                }
                this.mRunning = lResult;
                this.mCancel.Reset();
            }
            Thread lThread = new Thread(() => this.Run(lNodes, cyclic, cycleTime, lResult));
            lThread.IsBackground = true;
            lThread.Start();
            return lResult;
        }

        public IPACTwareAsyncResult BeginCancelDiagnosisUpdate(string guid)
        {
            lock (this.mLock)
            {
                this.mCancel.Set();
                return this.mRunning ?? AsyncResult.Done;
            }
        }

        private void Run(List<ProjectNode> nodes, bool cyclic, int cycleTime, AsyncResult result)
        {
            bool lGoOn = true;

            while (lGoOn)
            {
                Stopwatch lWatch = Stopwatch.StartNew();
                foreach (ProjectNode lNode in nodes)
                {
                    if (this.mCancel.WaitOne(0))
                    {
                        break;
                    }
                    lNode.ReadDiagnosis();
                }
                lGoOn = cyclic && !this.mCancel.WaitOne(0);
                if (lGoOn)
                {
                    int lDuration = (int)lWatch.ElapsedMilliseconds;
                    EventHandler<PACTwareEventActionUpdateCyleFinishArgs> lCycleFinished = this.DiagnosisUpdateCycleFinishedEvent;
                    if (lCycleFinished != null)
                    {
                        lCycleFinished(this, new PACTwareEventActionUpdateCyleFinishArgs(lDuration));
                    }
                    lGoOn = !this.mCancel.WaitOne(Math.Max(0, cycleTime - lDuration));
                }
            }
            lock (this.mLock)
            {
                this.mRunning = null;
                result.IsCompleted = true;
            }
            EventHandler<PACTwareEventActionDiagnosisUpdateArgs> lUpdated = this.DiagnosisUpdateEvent;
            if (lUpdated != null)
            {
                lUpdated(this, new PACTwareEventActionDiagnosisUpdateArgs());
            }
        }
    }
}
