/*
 * Holds a log record whose Type and Event serialize as enum names, and a job runner that executes
 * queued actions one at a time on a single thread-pool thread. LogData.Clone copies every property
 * into a new instance, so the copy can be edited without touching the source record. In
 * WorkerThread, a lock guards the queue, and a manual-reset event wakes the loop whenever Add
 * enqueues work. Dispose clears a flag and signals the event, so the loop exits the next time it
 * wakes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;

namespace InsMan.Cmn
{
    /// <summary>
    /// ログデータ
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// 基本情報
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LogType Type { get; set; }

        /// <summary>
        /// イベント情報
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LogEvent Event { get; set; }

        /// <summary>
        /// 会社ID
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// パスワード
        /// </summary>
        public string Pass { get; set; } = string.Empty;

        /// <summary>
        /// 使用者名
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 環境タイプ
        /// </summary>
        public DataShape DataShape { get; set; }

        /// <summary>
        /// 製品区分
        /// </summary>
        public ProductShape ProductShape { get; set; }

        /// <summary>
        /// 環境名
        /// </summary>
        public string EnvName { get; set; } = string.Empty;

        /// <summary>
        /// コントローラ名称
        /// </summary>
        public string EnvDomain { get; set; } = string.Empty;

        /// <summary>
        /// バージョン
        /// </summary>
        public string Ver { get; set; } = string.Empty;

        /// <summary>
        /// 処理時間
        /// </summary>
        public string TotalTime { get; set; } = string.Empty;

        /// <summary>
        /// UNIQ_KEY
        /// </summary>
        public string UniqKey { get; set; } = string.Empty;

        /// <summary>
        /// エラーコード
        /// </summary>
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// Step
        /// </summary>
        public string Step { get; set; } = string.Empty;

        /// <summary>
        /// アンチ製品
        /// </summary>
        public string AntiProduct { get; set; } = string.Empty;

        /// <summary>
        /// Member-wise copy. String properties end up referring to the same string instances, which
        /// is harmless because strings are immutable.
        /// </summary>
        public LogData Clone()
        {
            return new LogData()
            {
                Type = this.Type,
                Event = this.Event,
                Id = this.Id,
                Pass = this.Pass,
                Name = this.Name,
                DataShape = this.DataShape,
                ProductShape = this.ProductShape,
                EnvName = this.EnvName,
                EnvDomain = this.EnvDomain,
                Ver = this.Ver,
                TotalTime = this.TotalTime,
                UniqKey = this.UniqKey,
                Error = this.Error,
                Step = this.Step,
                AntiProduct = this.AntiProduct,
            };
        }

    }

    /// <summary>
    /// Jobs run in FIFO order on the one pool thread that the constructor starts; no two jobs ever
    /// run at the same time.
    /// </summary>
    public class WorkerThread : IDisposable
    {
        private System.Collections.Generic.Queue<Action> jobs = new System.Collections.Generic.Queue<Action>();
        /// <summary>
        /// Volatile so the pool thread sees the write made by Dispose without taking the lock.
        /// </summary>
        private volatile bool running = true;

        /// <summary>
        /// Stays signaled while jobs may be waiting. Execute resets it under the same lock that Add
        /// uses, and only after finding the queue empty, so a job added at that moment cannot be
        /// missed.
        /// </summary>
        private System.Threading.ManualResetEvent ev = new System.Threading.ManualResetEvent(false);

        public WorkerThread()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(Execute);
        }

        private void Execute(object o)
        {
            // WaitOne with no timeout blocks until Add or Dispose signals. Each pass takes at most
            // one job, so the loop keeps cycling for as long as the event stays set.
            while(ev.WaitOne())
            {
                // Checked right after waking, so jobs still queued when Dispose is called are
                // dropped rather than run.
                if (!running) break;
                Action job = null;
                lock (jobs)
                {
                    if (jobs.Count > 0){
                        job = jobs.Dequeue();
                    }else{
                        ev.Reset();
                    }
                }
                // The job runs outside the lock, so Add is never blocked while a long job
                // executes.
                if (job != null)
                {
                    try
                    {
                        job();
                    }
                    catch (Exception) // ジョブの失敗で後続のジョブとプロセスを止めない
                    {
                    }
                }
            }
        }

        public void Add(Action job)
        {
            lock (jobs)
            {
                jobs.Enqueue(job);
                ev.Set();
            }
        }

        /// <summary>
        /// True while at least one job is waiting. A job that is currently running has already been
        /// dequeued and is not counted.
        /// </summary>
        public bool JobExists()
        {
            return (0 < jobs.Count);
        }

        public void Dispose()
        {
            running = false;

            // Setting the event after clearing running wakes a loop blocked in WaitOne, so it can
            // see the flag and exit.
            ev.Set();
        }
    }
}
