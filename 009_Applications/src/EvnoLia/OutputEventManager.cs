/*
 * Delivers workflow output to a document through a FIFO queue, drained on thread-pool tasks, so
 * the workflow thread does not wait on the output document. Each public handler wraps its message
 * in an action, marks it as droppable or not, and queues it. Process lets only one drainer run at
 * a time. When the backlog exceeds 25, it discards droppable items from the front, so
 * hardware-status and activity messages are dropped but errors and pauses are kept.
 */
using System;
using TalviTo.FlowDocumentManager;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvnoLiaActivities;

using System.Threading;

namespace EvnoLia
{
    public class OutputEventManager
    {
        private EvnoLiaDocument m_Doc = null;
        /// <summary>
        /// Guarded by lock on itself. Every enqueue, dequeue and count check happens under that
        /// lock.
        /// </summary>
        private Queue<ActionPair> m_Queue = new Queue<ActionPair>();
        /// <summary>
        /// Taken with TryEnter so that only one Process runs at a time. Other tasks that find it
        /// held simply return.
        /// </summary>
        private object m_QueueWorkLocker = new object();
        
        public OutputEventManager(EvnoLiaDocument doc)
        {
            m_Doc = doc;
        }

        class ActionPair
        {
            public Action Action;
            /// <summary>
            /// True marks status and activity messages that may be discarded under backlog. Faults
            /// and pauses are queued as false.
            /// </summary>
            public bool Ignorable;

            public ActionPair(Action action, bool bIgnorable)
            {
                Action = action;
                Ignorable = bIgnorable;
            }
        }

        public void OnWorkflowFaulted(DateTime EventTime, string Message, string CodeSource, string ActivitySource, string StackTrace)
        {
            Queue(() => {
                m_Doc.OutputError( EventTime, Message, CodeSource, ActivitySource, StackTrace);
            }, false);
        }

        public void OnWorkflowHardwareStatus(string Message)
        {
            Queue(() => {
                m_Doc.OutputHardwareStatus(Message);
            }, true);
        }

        public void OnWorkflowPauseMessage(string Message)
        {
            Queue(() => {
                m_Doc.OutputMessageBoxPause(Message);
            }, false);
        }

        public void OnWorkflowActivityMessage(string Message, bool Highlight)
        {
            Queue(() => {
                m_Doc.OutputActivityMessage(Message, Highlight);
            }, true);
        }
        public void OnWorkflowFailTestPause(FailTestExtension FailTest)
        {
            Queue(() => {
                m_Doc.OutputMessageBoxPause(FailTest.Message);
            }, false);
        }

        /// <summary>
        /// Runs queued actions in order until the queue is empty. Each action runs outside the
        /// queue lock, so new messages can be queued while one is being written.
        /// </summary>
        private void Process()
        {
            bool bAllowReduction = true;
            const int iLimit = 25;
            if (Monitor.TryEnter(m_QueueWorkLocker))
            {
                try
                {
                    
                    while (true)
                    {
                        var pair = (ActionPair)null;
                        bool bDidReduction = false;
                        lock (m_Queue)
                        {
                            if (m_Queue.Count == 0)
                                break;

                            // Example: with 30 queued and the first 3 droppable, those 3 are
                            // removed, leaving 27. Dropping stops at the first non-droppable item
                            // or once the count reaches 25.
                            if (bAllowReduction && m_Queue.Count > iLimit)
                            {
                                while (m_Queue.Count > iLimit)
                                {
                                    pair = m_Queue.Peek();
                                    if (!pair.Ignorable)
                                        break;

                                    bDidReduction = true;
                                    m_Queue.Dequeue();
                                }
                            }

                            // After a reduction, the non-droppable item that was peeked is
                            // dequeued here and then run.
                            if (m_Queue.Count > 0)
                                pair = m_Queue.Dequeue();
                        }

                        if (pair != null && pair.Action != null)
                            pair.Action();

                        if(bDidReduction)
                        {
                            // A short sleep after dropping items gives up the CPU while a backlog
                            // is being cleared.
                            Thread.Sleep(1);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(m_QueueWorkLocker);
                    lock (m_Queue)
                    {
                        // An item queued just before the monitor was released saw TryEnter fail.
                        // Starting a new drainer here makes sure that item is still processed.
                        if (m_Queue.Count > 0)
                            Task.Factory.StartNew(() => this.Process());
                    }
                }
            }
        }

        /// <summary>
        /// Queue up work for a background thread to process
        /// </summary>
        /// <param name="action">Action to perform</param>
        private void Queue(Action action, bool bIgnorable)
        {
            lock(m_Queue)
            {
                m_Queue.Enqueue(new ActionPair(action, bIgnorable));
            }

            // Every enqueue starts a task, but only one drains at a time. The rest find the
            // monitor held and exit.
            Task.Factory.StartNew(() => this.Process());
        }
    }
}
