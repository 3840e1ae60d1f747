/* Stand-in for Windows' kernel32.dll: only GetSystemInfo and GetCurrentThreadId, which
   Common.Threading.Util calls, answered from this machine. */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

void GetSystemInfo(SYSTEM_INFO *pInfo)
{
    long lProcessors = sysconf(_SC_NPROCESSORS_ONLN);
    memset(pInfo, 0, sizeof(*pInfo));
    pInfo->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    pInfo->dwNumberOfProcessors = (uint32_t)(lProcessors > 0 ? lProcessors : 1);
}

int GetCurrentThreadId(void)
{
    return (int)syscall(SYS_gettid);
}
