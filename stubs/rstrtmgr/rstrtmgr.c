/*
 * Stand-in for the Windows Restart Manager (rstrtmgr.dll), built to librstrtmgr.so for
 * FunctionCore's FileUtil: the four calls it makes. A process holds a registered file when one of
 * the links under /proc/<pid>/fd points at it; its name comes from /proc/<pid>/comm. Strings are
 * UTF-16, as the managed side marshals them; a '\' in a path is read as '/'.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define MAX_SESSIONS 64

typedef struct { int dwProcessId; uint32_t dwLowDateTime, dwHighDateTime; } RM_UNIQUE_PROCESS;
typedef struct
{
    RM_UNIQUE_PROCESS Process;
    WCHAR strAppName[256];
    WCHAR strServiceShortName[64];
    int ApplicationType;
    uint32_t AppStatus;
    uint32_t TSSessionId;
    int bRestartable;
} RM_PROCESS_INFO;

typedef struct { int open; char **files; uint32_t count; } SESSION;

static SESSION sessions[MAX_SESSIONS];

static SESSION *session_of(uint32_t handle)
{
    return handle < MAX_SESSIONS && sessions[handle].open ? &sessions[handle] : NULL;
}

int RmStartSession(uint32_t *pSessionHandle, int dwSessionFlags, const WCHAR *strSessionKey)
{
    for (uint32_t i = 0; i < MAX_SESSIONS; i++)
        if (!sessions[i].open)
        {
            sessions[i].open = 1;
            *pSessionHandle = i;
            return ERROR_SUCCESS;
        }
    return ERROR_MORE_DATA;
}

int RmEndSession(uint32_t handle)
{
    SESSION *session = session_of(handle);
    if (!session) return ERROR_INVALID_HANDLE;
    for (uint32_t i = 0; i < session->count; i++) free(session->files[i]);
    free(session->files);
    memset(session, 0, sizeof *session);
    return ERROR_SUCCESS;
}

int RmRegisterResources(uint32_t handle, uint32_t nFiles, const WCHAR **rgsFilenames, uint32_t nApplications, void *rgApplications, uint32_t nServices, const WCHAR **rgsServiceNames)
{
    SESSION *session = session_of(handle);
    if (!session) return ERROR_INVALID_HANDLE;
    session->files = realloc(session->files, sizeof(char *) * (session->count + nFiles));
    for (uint32_t f = 0; f < nFiles; f++)
    {
        char path[PATH_MAX], resolved[PATH_MAX];
        size_t n = 0;
        for (const WCHAR *c = rgsFilenames[f]; *c && n + 1 < sizeof path; c++)
            path[n++] = *c == '\\' ? '/' : (*c < 0x80 ? (char)*c : '?');
        path[n] = 0;
        session->files[session->count++] = strdup(realpath(path, resolved) ? resolved : path);
    }
    return ERROR_SUCCESS;
}

static int holds_file(const char *pid, SESSION *session)
{
    char folder[PATH_MAX], link[PATH_MAX * 2], target[PATH_MAX];
    snprintf(folder, sizeof folder, "/proc/%s/fd", pid);
    DIR *dir = opendir(folder);
    if (!dir) return 0;
    int found = 0;
    for (struct dirent *entry; !found && (entry = readdir(dir));)
    {
        snprintf(link, sizeof link, "%s/%s", folder, entry->d_name);
        ssize_t n = readlink(link, target, sizeof target - 1);
        if (n <= 0) continue;
        target[n] = 0;
        for (uint32_t i = 0; i < session->count && !found; i++) found = strcmp(target, session->files[i]) == 0;
    }
    closedir(dir);
    return found;
}

int RmGetList(uint32_t handle, uint32_t *pnProcInfoNeeded, uint32_t *pnProcInfo, RM_PROCESS_INFO *rgAffectedApps, uint32_t *lpdwRebootReasons)
{
    SESSION *session = session_of(handle);
    if (!session) return ERROR_INVALID_HANDLE;
    uint32_t found = 0;
    DIR *proc = opendir("/proc");
    for (struct dirent *entry; proc && (entry = readdir(proc));)
    {
        if (entry->d_name[0] < '0' || entry->d_name[0] > '9' || !holds_file(entry->d_name, session)) continue;
        if (rgAffectedApps && found < *pnProcInfo)
        {
            RM_PROCESS_INFO *info = &rgAffectedApps[found];
            char path[PATH_MAX], name[256] = "";
            memset(info, 0, sizeof *info);
            info->Process.dwProcessId = atoi(entry->d_name);
            snprintf(path, sizeof path, "/proc/%s/comm", entry->d_name);
            FILE *comm = fopen(path, "r");
            if (comm && fgets(name, sizeof name, comm)) name[strcspn(name, "\n")] = 0;
            if (comm) fclose(comm);
            for (size_t i = 0; name[i] && i < 255; i++) info->strAppName[i] = (unsigned char)name[i];
        }
        found++;
    }
    if (proc) closedir(proc);
    *lpdwRebootReasons = 0;
    *pnProcInfoNeeded = found;
    if (found > *pnProcInfo)
    {
        *pnProcInfo = 0;
        return ERROR_MORE_DATA;
    }
    *pnProcInfo = found;
    return ERROR_SUCCESS;
}
