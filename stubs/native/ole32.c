/* Stand-in for Windows' ole32.dll: only CoRegisterSurrogateEx, which Common.ComPlusUtil.CustomSurrogate
   calls. It stands for the surrogate running: it returns S_OK after a short run, and the caller
   registers again until it is unregistered. Mono does not apply PreserveSig=false to a DllImport, so
   the declaration's int result is this function's return value. */
#include <time.h>

int CoRegisterSurrogateEx(const void *pAppId, void *pUnused)
{
    struct timespec lRun = { 0, 50 * 1000 * 1000 };
    (void)pAppId;
    (void)pUnused;
    nanosleep(&lRun, 0);
    return 0;
}
