/* Stand-in for Windows' ole32.dll: only CoRegisterSurrogateEx, which Common.ComPlusUtil.CustomSurrogate
   calls. It stands for the surrogate running: it returns S_OK after a short run, and the caller
   registers again until it is unregistered. The declaration's int result is this function's
   HRESULT. */
#include <time.h>

int CoRegisterSurrogateEx(const void *pAppId, void *pUnused)
{
    struct timespec lRun = { 0, 50 * 1000 * 1000 };
    (void)pAppId;
    (void)pUnused;
    nanosleep(&lRun, 0);
    return 0;
}
