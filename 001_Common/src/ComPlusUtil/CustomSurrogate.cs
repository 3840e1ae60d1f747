using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;

using System.Security.Permissions;
using Common.Threading;

using Common.Logging;

namespace Common.ComPlusUtil
{
    /// <summary>
    /// Runs a COM+ surrogate for one application id on a separate thread, because
    /// CoRegisterSurrogateEx does not return while the surrogate is registered.
    /// </summary>
    public class CustomSurrogate
    {
        private Thread mSurrogateThread;

        //
        // The thread-id - used to determine if the surrogate-process is running
        // under the context of the service or a seperate thread...to be used
        // for debugging purposes.
        //
        private int mSurrogateThreadId;
        /// <summary>
        /// 0 until the surrogate thread records its id, then 1. Written with Interlocked so other
        /// threads see the change.
        /// </summary>
        private int mSurrogateThreadIdSet;
        #region RegisterTask class

        class RegisterTask
        {
            private static readonly ILog cLog = LogFactory.GetLogger(typeof(RegisterTask));

            /// <summary>
            /// Register waits up to 60000 ms for the start signal, then another 10 ms.
            /// </summary>
            const int cMaxStartWaitTimeoutMS = 60000;
            const int cMaxWaitAfterStartTimeoutMS = 10;

            string mAppId;
            CustomSurrogate mOwnerSurrogateObj;
            ManualResetEvent mStartedEvent;

            internal RegisterTask(string pAppId, CustomSurrogate pSurrogate)
            {
                mAppId = pAppId;
                mOwnerSurrogateObj = pSurrogate;
                mStartedEvent = new ManualResetEvent(false);
            }

            internal void RegisterStart()
            {
                try
                {
                    int aCurrentThreadId = Common.Threading.Util.GetCurrentThreadId();

                    Interlocked.Exchange(ref mOwnerSurrogateObj.mSurrogateThreadId, aCurrentThreadId);
                    Interlocked.Exchange(ref mOwnerSurrogateObj.mSurrogateThreadIdSet, 1);

                    // Registers again each time the call returns, until Unregister has been
                    // called on mOwnerSurrogateObj.
                    do
                    {
                        // mAppId must be a GUID string; otherwise Guid throws FormatException. The
                        // event is then never set, so Register waits the full 60 seconds.
                        Guid aAppIdGuid = new Guid(mAppId);

                        // The following invocation will not return until you directly
                        // or indirectly call CoRevokeSurrogate - or the surrogate service
                        // is terminated without the COM+/DTC subsystems...

                        if (cLog.IsInfoEnabled)
                        {
                            cLog.Info("Calling CoRegisterSurrogateEx() for AppId of \"" + aAppIdGuid + "\"");
                        }

                        //
                        // Signal that we've "started" (well...almost) as soon as we're
                        // ready to call the CoRegisterSurrogateEx() method ...
                        //
                        mStartedEvent.Set();

                        // The event is set before this call because the call blocks; setting it
                        // afterwards would hold Register until shutdown. Later loop passes set it
                        // again with no effect.
                        int aResult = CustomSurrogate.CoRegisterSurrogateEx(ref aAppIdGuid, IntPtr.Zero);

                        if (aResult != 0)
                        {
                            throw new COMException("CoRegisterSurrogateEx() Failed", aResult);
                        }

                        if (cLog.IsInfoEnabled)
                        {
                            cLog.Info("COM+ CoRegisterSurrogateEx() has exited");
                        }

                        //
                        // We also need to watch for the specific death case where the COM+
                        // service is de-activated.  If we still need to run, then we need to
                        // go back and restart the CoRegisterSurrogateEx() method...
                        //
                    } while (!mOwnerSurrogateObj.IsUnregistered());


                    if (cLog.IsInfoEnabled)
                    {
                        cLog.Info("COM+ Subsystem shutdown");
                    }
                }
                catch (COMException ce)
                {
                    // Failures are only logged. The thread then ends, and Register's caller is not
                    // told.
                    cLog.Error("Failure trying to register surrogate COM process, HRESULT = " + ce.ErrorCode, ce);
                }
                catch (Exception e)
                {
                    cLog.Error("Failure trying to register surrogate COM process", e);
                }
            }

            //
            // Ensure's that the other thread has made it really, really far by waiting
            // for a masximum amount of time, did this wait thing so we at least know
            // that some time elapsed...
            //

            internal void WaitForStart()
            {
                // The wait result is ignored, so Register returns after the timeout even if the
                // thread never signalled.
                mStartedEvent.WaitOne(cMaxStartWaitTimeoutMS, false);

                //
                // Just an additional hedge to assure that our thread is really brought online
                //
                Thread.Sleep(cMaxWaitAfterStartTimeoutMS);
            }

        }

        #endregion // RegisterTask

        private static readonly ILog cLog = LogFactory.GetLogger(typeof(CustomSurrogate));

        [DllImport("ole32.dll")]
        private static extern int CoRegisterSurrogateEx(ref Guid appId, IntPtr unused);

        private static CustomSurrogate sSurrogate = new CustomSurrogate();

        public CustomSurrogate()
        {
            mIsUnregistered = 0;
        }

        public static CustomSurrogate getInstance()
        {
            return sSurrogate;
        }

        public bool IsUnregistered()
        {
            return (mIsUnregistered > 0);
        }

        //
        // Starts a surrogate in its own thread and waits for it to be signaled that it's
        // been created on its own thread
        //
        public void Register(string pAppId)
        {
            RegisterTask aTask = new RegisterTask(pAppId, this);

            // A new Thread is a foreground thread, so the process stays alive while the surrogate
            // loop runs.
            mSurrogateThread = new Thread(aTask.RegisterStart);

            mSurrogateThread.Start();

            aTask.WaitForStart();
        }

        int mIsUnregistered;
        //
        // Unregister the surrogate by marking it as unregistered
        //
        public void Unregister(string pAppId)
        {
            // Only raises the flag from 0 to 1; nothing here makes CoRegisterSurrogateEx return.
            // The flag is never cleared, so later registrations on this instance will not loop.
            if (!IsUnregistered())
                Interlocked.Increment(ref mIsUnregistered);

            //
            // Turns out we don't need to do anything because as soon as Unregister is called,
            // the code within the CoRegisterSurrogateEx() will exit, causing the code
            // in RegisterStart to fail "out" because we're no longer registered...
            //
        }

    }

}
