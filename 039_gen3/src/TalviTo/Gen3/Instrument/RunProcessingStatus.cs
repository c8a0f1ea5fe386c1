/*
 * Holds a concurrent queue of progress events and a repeating System.Timers.Timer. On each tick
 * the timer hands queued events to the protocolProcessingProgress callback and counts down an
 * optional automatic stop. In Peek mode the head event is refreshed and resent every tick without
 * being removed; in Dequeue mode a batch is drained and sent. Callers queue a startup event with
 * InitializeTimer and start ticking with StartTimerProtocol. StopTimerProtocol flushes the queue
 * and stops after 20 more ticks, while StopTimerRunProtocol stops at once. Forwarding, the Paused
 * setter, the auto-stop and the scan update all lock on this instance.
 */
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;

// using TalviTo.Core; (nothing declares it and nothing here uses it)
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
// using TalviTo.Gen3.Services.DBStoreMgr; (nothing declares it and nothing here uses it)
using TalviTo.Gen3.Services.SampleTrackingMgr;
// using Note = TalviTo.Gen3.Core.Note; (nothing declares it and nothing here uses it)

namespace TalviTo.Gen3.Instrument
{
    public class RunProcessingStatus : IDisposable
    {
        private string m_Error;
        private string m_ScriptFolder;
        private int m_ScriptID;
        private EventReturnMethod m_EventReturnMethod;

        private int m_Interval;
        private int m_EventForwardCount;
        private ConcurrentQueue<EventDataType> m_EventQueue;
        private bool m_Paused;

        /// <summary>
        /// Ticks left before the timer stops itself; -1 means no automatic stop.
        /// </summary>
        private int m_StopTimerInTicks = -1;

        private int m_TimerInterval;
        /// <summary>
        /// The interval in whole seconds, by integer division: 1500 ms gives 1 and 500 ms gives 0.
        /// </summary>
        private int m_TimerIntervalSec;

        private System.Timers.Timer m_ProcessTimer;

        /// <summary>
        /// Receives each batch of forwarded events. While it is null, ticks forward nothing and
        /// events stay queued.
        /// </summary>
        public ServiceControl.ProtocolProcessingProgress protocolProcessingProgress;

        private Logger m_RunLogger;

        /// <summary>
        /// interval is the tick period in milliseconds. The timer is created here but does not tick
        /// until StartTimerProtocol is called.
        /// </summary>
        public RunProcessingStatus(int interval, int eventForwardCount, EventReturnMethod erm)
        {
            this.m_Interval = interval;
            this.m_EventForwardCount = eventForwardCount;
            this.m_EventReturnMethod = erm;

            this.m_EventQueue = new ConcurrentQueue<EventDataType>();
            this.m_Paused = false;

            this.m_TimerInterval = interval;
            this.m_TimerIntervalSec = this.m_TimerInterval / 1000;

            this.SetupTimer(interval);
        }

        private void SetupTimer(int interval)
        {
            this.m_ProcessTimer = new System.Timers.Timer();
            this.m_ProcessTimer.Elapsed += new ElapsedEventHandler(OnReportProcessTimeEvent);
            this.m_ProcessTimer.Interval = interval;
            // AutoReset keeps the timer firing every interval. Elapsed runs on thread-pool
            // threads, so ticks can overlap with each other and with calls from other threads.
            this.m_ProcessTimer.AutoReset = true;
        }

        /// <summary>
        /// Resets for a new run: it clears the pause flag and any leftover events. It then queues a
        /// startup event built from the run name, the process type and the four supplied values.
        /// </summary>
        public void InitializeTimer(string run, ProcessType pt, int phts, int sts, int srts, int tts)
        {
            m_Paused = false;
            this.ClearEventQueue();
            EventDataType startup = new EventDataType(run, pt, phts, sts, srts, tts);
            this.QueueEvent(startup);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing empties the event queue; nothing else is released here.
            if (disposing)
            {
                // get rid of managed resources
                this.ClearEventQueue();
            }
        }

        #region Properties

        public Logger RunLogger
        {
            set { m_RunLogger = value; }
            get { return m_RunLogger; }
        }

        public string Error
        {
            get { return this.m_Error; }
        }

        public bool Paused
        {
            // Read without the lock; only the setter is synchronized.
            get
            {
                return this.m_Paused;
            }
            set
            {
                lock (this)
                {
                    this.m_Paused = value;
                }
            }
        }

        public string ScriptFolder
        {
            get { return this.m_ScriptFolder; }
            set { this.m_ScriptFolder = value; }
        }

        public int ScriptID
        {
            get { return this.m_ScriptID; }
            set { this.m_ScriptID = value; }
        }

        #endregion

        #region Event Queue Methods

        public void QueueEvent(EventDataType edt)
        {
            this.m_EventQueue.Enqueue(edt);
        }

        /// <summary>
        /// Returns null and sets Error when the queue is empty.
        /// </summary>
        public EventDataType DequeueEvent()
        {
            EventDataType edt = null;
            if(this.m_EventQueue.TryDequeue(out edt) == false)
            {
                this.m_Error = "Failed to get next event, no elements to dequeue while DequeueEvent was called.";
                return null;
            }
            return edt;
        }

        /// <summary>
        /// Leaves the head event in the queue. Returns null and sets Error when the queue is empty.
        /// </summary>
        public EventDataType PeekEvent()
        {
            EventDataType edt = null;
            if (this.m_EventQueue.TryPeek(out edt) == false)
            {
                this.m_Error = "Failed to get next event, no elements to peek while PeekEvent was called.";
                return null;
            }
            return edt;
        }

        public void ClearEventQueue()
        {
            // Removes one item at a time until the queue is empty, so items queued during the loop
            // are removed too.
            while (m_EventQueue.IsEmpty == false)
            {
                EventDataType edt;
                this.m_EventQueue.TryDequeue(out edt);
            }
        }

        #endregion

        #region MTTC Event Methods

        /// <summary>
        /// Each tick forwards first and then counts down, so the tick that reaches zero still
        /// forwards before the timer stops.
        /// </summary>
        public void OnReportProcessTimeEvent(Object source, ElapsedEventArgs e)
        {
            ForwardEvents();
            CheckAutoStop();
        }

        private void ForwardEvents()
        {
            if (this.protocolProcessingProgress == null) return;

            // locked until we're done so we don't send duplicates
            lock (this)
            {
                // The lock also covers the callback call below, so a slow callback delays the next
                // tick's forwarding and any Paused change.
                List<EventDataType> lstEvents = new List<EventDataType>();
                EventDataType edt = null;

                // for scripts, we want to get them in order at least once
                if (this.m_EventReturnMethod == EventReturnMethod.Peek)
                {
                    // The head event gets its processing time updated and is resent on each tick
                    // until something else dequeues it.
                    edt = this.PeekEvent();
                    if (edt != null)
                    {
                        this.Update(edt);
                        lstEvents.Add(edt);
                    }
                }
                else
                {
                    // The count check runs before each take, so up to m_EventForwardCount + 1
                    // events go out. With a count of 5, the checks at 0 through 5 pass and 6
                    // events are sent. If the queue empties first, fewer or none are sent.
                    while (lstEvents.Count <= m_EventForwardCount && this.m_EventQueue.TryDequeue(out edt))
                    {
                        lstEvents.Add(edt);
                    }
                }

                // The callback is called on every tick, even with an empty array.
                this.protocolProcessingProgress(lstEvents.ToArray());
            }
        }

        public void PauseTimerProtocol()
        {
            this.Paused = true;
        }

        public void ResumeTimerProtocol()
        {
            this.Paused = false;  
        }

        public void StopTimerRunProtocol()
        {
            this.Paused = false;
            // Stops at once without forwarding the events still queued.
            m_ProcessTimer.Stop();
        }

        public void StopTimerProtocol()
        {
            // With int.MaxValue the Dequeue loop drains the whole queue, and the value stays in
            // place afterwards. Peek mode still sends only the head event.
            this.m_EventForwardCount = int.MaxValue;
            this.ForwardEvents();
            // The timer keeps ticking, and forwarding, for 20 more ticks before it stops itself.
            SetAutoStop(20);
        }

        public void StartTimerProtocol()
        {
            // -1 disables the countdown, so the timer runs until it is stopped explicitly.
            SetAutoStop(-1);
            m_ProcessTimer.Start();
        }

        private void SetAutoStop(int StopInTicks)
        {
            lock (this)
            {
                this.m_StopTimerInTicks = StopInTicks;
            }
        }

        /// <summary>
        /// Counts down only positive values and stops the timer at 0. With 20 set, the 20th tick
        /// brings it to 0 and stops the timer; -1 never reaches 0.
        /// </summary>
        private void CheckAutoStop()
        {
            lock (this)
            {
                if (this.m_StopTimerInTicks > 0)
                {
                    this.m_StopTimerInTicks--;
                }

                if (this.m_StopTimerInTicks == 0)
                {
                    this.m_ProcessTimer.Stop();
                }
            }
        }
        #endregion

        #region Callback Update Methods

        /// <summary>
        /// Refreshes the head event's processing time using the current process, the pause flag and
        /// the interval in whole seconds.
        /// </summary>
        private void Update(EventDataType edt)
        {
            if (edt == null) return;

            edt.LogProcessTime();
            edt.ProcssingTime.Update(edt.CurrentProcess, this.m_Paused, this.m_TimerIntervalSec);
        }

        /// <summary>
        /// Updates the head event from the remaining ticks and percent complete, under the lock,
        /// and returns it. Returns null when the queue is empty.
        /// </summary>
        public EventDataType Update(long remainingTicks, int percentComplete)
        {
            lock (this)
            {
                EventDataType edt = this.PeekEvent();
                if (edt != null)
                {
                    edt.LogProcessTime();
                    edt.ProcssingTime.UpdateForScan(remainingTicks, percentComplete);
                }
                return edt;
            }
        }

        /// <summary>
        /// Works on the head event without taking the lock, and does nothing when the queue is
        /// empty.
        /// </summary>
        public void SetResetStartTime()
        {
            EventDataType edt = this.PeekEvent();
            if (edt != null)
            {
                edt.ProcssingTime.SetResetStartTime();
            }
        }
        #endregion

        public enum EventReturnMethod
        {
            Peek,
            Dequeue
        }

        #region Logger

        /// <summary>
        /// Does nothing without a logger. Any exception from the logger is swallowed, so logging
        /// never interrupts the caller.
        /// </summary>
        private void LogRunMessage(Core.MessageType type, string msg)
        {
            if (m_RunLogger == null) return;

            try
            {
                this.m_RunLogger.LogMessage(type, msg);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
