/*
 * Runs a one-shot background watcher for the evaluation period. If the low 16 bits of the license
 * value are nonzero when the type initialises, a background thread rechecks them every hour. The
 * first time they read zero, the thread raises the trial-elapsed handlers once and ends.
 * Subscribers are added and removed without locks on one shared delegate field.
 */
using System;
using System.Threading;

namespace Devart.ReviewAssistant.Server
{
    public static partial class TrialChecker
    {
        /// <summary>
        /// No thread is started when the length is already zero, so in that case the event is never
        /// raised.
        /// </summary>
        static TrialChecker()
        {
            if (GetTrialLength() > 0)
            {
                s_CheckerThread = CreateCheckerThread();
                s_CheckerThread.IsBackground = true;
                s_CheckerThread.Start();
            }
        }

        private static readonly Thread s_CheckerThread;

        private static EventHandler InternalTrialElapsed;

        public static void AddTrialElapsedEvent(EventHandler value)
        {
            EventHandler odlValue;
            EventHandler cmpValue = InternalTrialElapsed;
            do
            {
                odlValue = cmpValue;
                EventHandler newValue = (EventHandler)Delegate.Combine(odlValue, value);
                // Retries until no other thread has changed the delegate between the read and the
                // swap, so concurrent subscriptions are not lost.
                cmpValue = Interlocked.CompareExchange(ref InternalTrialElapsed, newValue, odlValue);
            } while (cmpValue != odlValue);
        }

        public static void RemoveTrialElapsedEvent(EventHandler value)
        {
            EventHandler odlValue;
            EventHandler cmpValue = InternalTrialElapsed;
            do
            {
                odlValue = cmpValue;
                EventHandler newValue = (EventHandler)Delegate.Remove(odlValue, value);
                cmpValue = Interlocked.CompareExchange(ref InternalTrialElapsed, newValue, odlValue);
            } while (cmpValue != odlValue);
        }

        public static bool IsEvaluationMode()
        {
            return GetTrialLength() > 0;
        }

        public static int GetTrialLength()
        {
            // Keeps only the low 16 bits, giving 0 to 65535; for example, a value of 0x0003001E
            // yields 30.
            int length = new LicenseData().GetValue() & 0xffff;
            return length;
        }

#pragma warning disable 612
        private static Thread CreateCheckerThread()
        {
            return new Thread(delegate()
                                  {
                                      while (true)
                                      {
                                          if (IsEvaluationMode())
                                          {
                                              Thread.Sleep(3600000);//1 hour
                                          }
                                          else
                                          {
                                              if (InternalTrialElapsed != null)
                                              {
                                                  InternalTrialElapsed(null, EventArgs.Empty);
                                              }
                                              // The loop exits after one notification, so handlers
                                              // added later are never called by this thread.
                                              break;
                                          }
                                      }
                                  });
        }
#pragma warning restore 612
    }
}
