/* Stand-in for Windows' ole32.dll: only CoRegisterSurrogateEx, which Common.ComPlusUtil.CustomSurrogate
   calls. It is declared there with PreserveSig=false and an int result, so it also receives a pointer
   for that result. It stands for the surrogate running: it returns success after a short run, and the
   caller registers again until it is unregistered. */
#include <stdint.h>
#include <time.h>

int CoRegisterSurrogateEx(const void *pAppId, void *pUnused, int32_t *pResult)
{
    struct timespec lRun = { 0, 50 * 1000 * 1000 };
    (void)pAppId;
    (void)pUnused;
    nanosleep(&lRun, 0);
    *pResult = 0;
    return 0;
}
