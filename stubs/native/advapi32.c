/* Stand-in for the service control manager calls of Windows' advapi32.dll that
   Common.ComPlusUtil.ComPlusInstaller makes: OpenSCManager, LockServiceDatabase, OpenService,
   ChangeServiceConfig, ChangeServiceConfig2, UnlockServiceDatabase and CloseServiceHandle. It hands
   out handles and keeps each service's binary path, display name and description (info level 1) in
   a text file <service>.service in the folder named by SCM_STUB_DIR (the current folder when unset). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_SERVICES 64
#define FIRST_SERVICE_HANDLE 100
/* Above the 32-bit range, as handles in a 64-bit process can be. */
#define SCM_HANDLE ((intptr_t)0x180000001LL)
#define LOCK_HANDLE ((intptr_t)0x180000002LL)

typedef struct {
    int mOpen;
    char mName[256];
    char mPath[1024];
    char mDisplayName[256];
    char mDescription[1024];
} Service;

static Service sServices[MAX_SERVICES];

static void ServiceFile(const Service *pService, char *pFile, size_t pSize)
{
    const char *lDir = getenv("SCM_STUB_DIR");
    snprintf(pFile, pSize, "%s/%s.service", lDir && *lDir ? lDir : ".", pService->mName);
}

static void ReadLine(FILE *pIn, const char *pKey, char *pValue, size_t pSize)
{
    char lLine[2048];
    size_t lKeyLen = strlen(pKey);
    rewind(pIn);
    while (fgets(lLine, sizeof lLine, pIn)) {
        if (strncmp(lLine, pKey, lKeyLen) == 0 && lLine[lKeyLen] == '=') {
            lLine[strcspn(lLine, "\n")] = 0;
            snprintf(pValue, pSize, "%s", lLine + lKeyLen + 1);
        }
    }
}

static int Save(const Service *pService)
{
    char lFile[1400];
    FILE *lOut;
    ServiceFile(pService, lFile, sizeof lFile);
    lOut = fopen(lFile, "w");
    if (!lOut)
        return 0;
    fprintf(lOut, "BinaryPathName=%s\nDisplayName=%s\nDescription=%s\n",
            pService->mPath, pService->mDisplayName, pService->mDescription);
    fclose(lOut);
    return 1;
}

static Service *Find(intptr_t pHandle)
{
    intptr_t lIndex = pHandle - FIRST_SERVICE_HANDLE;
    if (lIndex < 0 || lIndex >= MAX_SERVICES || !sServices[lIndex].mOpen)
        return 0;
    return &sServices[lIndex];
}

intptr_t OpenSCManager(const char *pMachineName, const char *pDatabaseName, int pDesiredAccess)
{
    (void)pMachineName; (void)pDatabaseName; (void)pDesiredAccess;
    return SCM_HANDLE;
}

intptr_t LockServiceDatabase(intptr_t pSCManager)
{
    return pSCManager == SCM_HANDLE ? LOCK_HANDLE : 0;
}

int UnlockServiceDatabase(intptr_t pLock)
{
    return pLock == LOCK_HANDLE;
}

intptr_t OpenService(intptr_t pSCManager, const char *pServiceName, int pDesiredAccess)
{
    char lFile[1400];
    FILE *lIn;
    int i;
    (void)pDesiredAccess;
    if (pSCManager != SCM_HANDLE || !pServiceName)
        return 0;
    for (i = 0; i < MAX_SERVICES && sServices[i].mOpen; i++)
        ;
    if (i == MAX_SERVICES)
        return 0;
    memset(&sServices[i], 0, sizeof sServices[i]);
    sServices[i].mOpen = 1;
    snprintf(sServices[i].mName, sizeof sServices[i].mName, "%s", pServiceName);
    ServiceFile(&sServices[i], lFile, sizeof lFile);
    lIn = fopen(lFile, "r");
    if (lIn) {
        ReadLine(lIn, "BinaryPathName", sServices[i].mPath, sizeof sServices[i].mPath);
        ReadLine(lIn, "DisplayName", sServices[i].mDisplayName, sizeof sServices[i].mDisplayName);
        ReadLine(lIn, "Description", sServices[i].mDescription, sizeof sServices[i].mDescription);
        fclose(lIn);
    }
    return FIRST_SERVICE_HANDLE + i;
}

/* The type, start type, error control, group, tag, dependencies and account are not kept. */
int ChangeServiceConfig(intptr_t pService, uint32_t pServiceType, uint32_t pStartType, uint32_t pErrorControl,
                        const char *pBinaryPathName, const char *pLoadOrderGroup, void *pTagId,
                        const char *pDependencies, const char *pServiceStartName, const char *pPassword,
                        const char *pDisplayName)
{
    Service *lService = Find(pService);
    (void)pServiceType; (void)pStartType; (void)pErrorControl; (void)pLoadOrderGroup; (void)pTagId;
    (void)pDependencies; (void)pServiceStartName; (void)pPassword;
    if (!lService)
        return 0;
    if (pBinaryPathName)
        snprintf(lService->mPath, sizeof lService->mPath, "%s", pBinaryPathName);
    if (pDisplayName)
        snprintf(lService->mDisplayName, sizeof lService->mDisplayName, "%s", pDisplayName);
    return Save(lService);
}

typedef struct {
    const char *lpDescription;
} SERVICE_DESCRIPTION;

int ChangeServiceConfig2(intptr_t pService, int pInfoLevel, const SERVICE_DESCRIPTION *pInfo)
{
    Service *lService = Find(pService);
    if (!lService || pInfoLevel != 1 || !pInfo)
        return 0;
    snprintf(lService->mDescription, sizeof lService->mDescription, "%s", pInfo->lpDescription ? pInfo->lpDescription : "");
    return Save(lService);
}

int CloseServiceHandle(intptr_t pHandle)
{
    Service *lService = Find(pHandle);
    if (lService)
        lService->mOpen = 0;
    return pHandle != 0;
}
