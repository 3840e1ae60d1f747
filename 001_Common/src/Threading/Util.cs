/*
 * Declares static P/Invoke entry points into kernel32 and user32 for system information and thread
 * handling, using default marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.Threading
{
    public class Util
    {
        // Get information of this system
        [DllImport("kernel32")]
             public extern static void GetSystemInfo(ref SYSTEM_INFO pSI);
        
        [DllImport("user32")]
             public extern static bool PostThreadMessage(int pThreadId, int pMsgId, int pwParam, int plParam); 
        
        [DllImport("kernel32")]
             public extern static bool TerminateThread(IntPtr pThreadHandle, int pExitCode);
        
        /// <summary>
        /// The handle returned by GetCurrentThread is a pseudo-handle that always refers to the
        /// calling thread.
        /// </summary>
        [DllImport("kernel32")]
             public extern static IntPtr GetCurrentThread();
        
        [DllImport("kernel32")]
             public extern static int GetCurrentThreadId();
    }
    
}
