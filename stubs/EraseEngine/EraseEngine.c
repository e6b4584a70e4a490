/*
 * Stand-in for the native erase engine EraseEngine.dll, which works on devices and is not to be
 * had here: a plain replacement for Linux, built to libEraseEngine.so, with the calls
 * FunctionNative.NativeMethods makes.
 *
 * Drives come from the text file named by the environment variable ERASE_ENGINE_DRIVES, read at
 * InitEalIntern, at RefreshDrivesIntern and on first use:
 *   disk|<serial>|<vendor>|<hdd or ssd>                            starts a disk
 *   region|<mnemonic>|<folder>|<file system>|<size in bytes>       one region of that disk
 * A region's content is the content of its folder. Paths may be written with '\', which is read
 * as '/'. Strings cross the boundary as UTF-16, as the managed side marshals them.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int BOOL;
typedef int (*ENGINE_CALLBACK)(void *record);

#define NAME_LEN 260
#define CLUSTER_SIZE 4096
#define CHUNK_SIZE (1024 * 1024)
#define ERROR_INVALID_FUNCTION 1
#define ERROR_NOT_SUPPORTED 50

enum { OverwriteWithZeros, LowestSecurity, LowSecurity, MediumSecurity, HighSecurity, HighestSecurity };

typedef struct { WCHAR szSerialNumber[NAME_LEN]; WCHAR szVendorName[NAME_LEN]; BOOL bIsSSD; int64_t llSize; } DRIVE_PROPERTY;
typedef struct { WCHAR szMnemonicName[NAME_LEN]; int64_t llStartCluster; int64_t llSize; } REGION_PROPERTY;
typedef struct { WCHAR szFilename[NAME_LEN]; int iProgress; uint64_t ullFoundCount; } ANALYZE_CALLBACK;
typedef struct
{
    int64_t llItemDoneSize, llTotalBytesA;
    int eProcessStep; uint32_t dwWin32Error;
    int iPassCurr, iPassTotal, iItemCurr, iItemTotal, iProgress, iTimeRemain;
    BOOL bIsItemFound, bIsItemDone, bIsErrorOccurred, bCheckForCancelOnly, bIsItemErase, bIsStepChange;
    WCHAR szItemName[NAME_LEN];
} LISTEARSE_CALLBACK;
typedef struct
{
    int64_t llTotalBytesA, llTotalBytesE, llFSRecordTotal, llFreeFSRecordCurr, llFreeFSRecordTotal, llFreeFSTotalBytesE,
        llClusterTipFileCurr, llClusterTipFileTotal, llFreeSpaceClusterCurr, llFreeSpaceClusterTotal, llFreeClsuterTotalBytesE;
    int eProcessStep; uint32_t dwWin32Error, dwSeError;
    int iDiskId, iRegionId, iPassCurr, iPassTotal, iProgress, iTimeRemain;
    BOOL bIsStepChange, bCheckForCancelOnly, bIsErrorOccurred;
    WCHAR szClusterTipFileName[NAME_LEN];
} FREESPACEWIPING_CALLBACK;
typedef struct { int iPassCurr; int iProgress; uint32_t dwWin32Error; WCHAR szItemName[NAME_LEN]; } LISTMOVE_CALLBACK;
typedef struct { int iDiskId; int iPassCurr; int iProgress; uint32_t dwWin32Error; } DISKEARSE_CALLBACK;
typedef struct
{
    uint32_t dwDiskId, dwRegionNumber; int sem;
    BOOL bAnalyzeOnly, bIsDoClusterTips, bIsDoFsRecords, bIsDoFreeSpace;
    ENGINE_CALLBACK cb;
} ERASEFREESPACE_PARAM;

typedef struct { char mnemonic[NAME_LEN]; char folder[4096]; long long size; long long startCluster; } REGION;
typedef struct { char serial[NAME_LEN]; char vendor[NAME_LEN]; int ssd; int regionCount; REGION *regions; } DISK;
typedef struct { char **items; int count; } LIST;

static DISK *disks;
static int diskCount;
static int drivesRead;
static int updateInterval;
static long long lastReport;

/* ---- strings ---- */

static void to_wide(WCHAR *out, const char *in, size_t max)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s && n + 2 < max)
    {
        uint32_t c = *s++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((s[0] & 63) << 12) | ((s[1] & 63) << 6) | (s[2] & 63); s += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((s[0] & 63) << 6) | (s[1] & 63); s += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (s[0] & 63); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 | (c >> 10); out[n++] = 0xDC00 | (c & 0x3FF); }
        else out[n++] = (WCHAR)c;
    }
    out[n] = 0;
}

/* UTF-16 to a new UTF-8 string, '\' read as '/'. */
static char *from_wide(const WCHAR *in)
{
    size_t len = 0;
    while (in[len]) len++;
    char *out = malloc(len * 3 + 1), *o = out;
    for (size_t i = 0; i < len; i++)
    {
        uint32_t c = in[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len) c = 0x10000 + ((c - 0xD800) << 10) + (in[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 63); *o++ = 0x80 | ((c >> 6) & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return out;
}

static void list_add(LIST *list, const char *item)
{
    list->items = realloc(list->items, sizeof(char *) * (list->count + 1));
    list->items[list->count++] = strdup(item);
}

static void list_free(LIST *list)
{
    for (int i = 0; i < list->count; i++) free(list->items[i]);
    free(list->items);
    list->items = NULL;
    list->count = 0;
}

/* ---- drives ---- */

static void read_drives(void)
{
    for (int i = 0; i < diskCount; i++) free(disks[i].regions);
    free(disks);
    disks = NULL;
    diskCount = 0;
    drivesRead = 1;
    const char *name = getenv("ERASE_ENGINE_DRIVES");
    FILE *file = name ? fopen(name, "r") : NULL;
    if (!file) return;
    char line[8192];
    while (fgets(line, sizeof line, file))
    {
        line[strcspn(line, "\r\n")] = 0;
        char *fields[6] = { 0 };
        int n = 0;
        for (char *save = NULL, *f = strtok_r(line, "|", &save); f && n < 6; f = strtok_r(NULL, "|", &save)) fields[n++] = f;
        if (n >= 4 && strcmp(fields[0], "disk") == 0)
        {
            disks = realloc(disks, sizeof(DISK) * (diskCount + 1));
            DISK *disk = &disks[diskCount++];
            memset(disk, 0, sizeof *disk);
            snprintf(disk->serial, NAME_LEN, "%s", fields[1]);
            snprintf(disk->vendor, NAME_LEN, "%s", fields[2]);
            disk->ssd = strcasecmp(fields[3], "ssd") == 0;
        }
        else if (n >= 5 && strcmp(fields[0], "region") == 0 && diskCount > 0)
        {
            DISK *disk = &disks[diskCount - 1];
            disk->regions = realloc(disk->regions, sizeof(REGION) * (disk->regionCount + 1));
            REGION *region = &disk->regions[disk->regionCount];
            snprintf(region->mnemonic, NAME_LEN, "%s", fields[1]);
            snprintf(region->folder, sizeof region->folder, "%s", fields[2]);
            region->size = atoll(fields[4]);
            region->startCluster = disk->regionCount == 0 ? 0
                : disk->regions[disk->regionCount - 1].startCluster + (disk->regions[disk->regionCount - 1].size + CLUSTER_SIZE - 1) / CLUSTER_SIZE;
            disk->regionCount++;
        }
    }
    fclose(file);
}

static REGION *find_region(uint32_t diskId, uint32_t regionNumber)
{
    if (!drivesRead) read_drives();
    if (diskId >= (uint32_t)diskCount || regionNumber >= (uint32_t)disks[diskId].regionCount) return NULL;
    return &disks[diskId].regions[regionNumber];
}

void InitEalIntern(void) { read_drives(); }

void RefreshDrivesIntern(void) { read_drives(); }

uint32_t GetDriveCountIntern(void)
{
    if (!drivesRead) read_drives();
    return diskCount;
}

uint32_t GetDriveRegionsCountIntern(uint32_t diskId)
{
    return diskId < GetDriveCountIntern() ? disks[diskId].regionCount : 0;
}

BOOL GetDrivePropertyIntern(uint32_t driveNumber, DRIVE_PROPERTY **property)
{
    static DRIVE_PROPERTY record;
    *property = NULL;
    if (driveNumber >= GetDriveCountIntern()) return 0;
    DISK *disk = &disks[driveNumber];
    memset(&record, 0, sizeof record);
    to_wide(record.szSerialNumber, disk->serial, NAME_LEN);
    to_wide(record.szVendorName, disk->vendor, NAME_LEN);
    record.bIsSSD = disk->ssd;
    for (int i = 0; i < disk->regionCount; i++) record.llSize += disk->regions[i].size;
    *property = &record;
    return 1;
}

BOOL GetRegionPropertyIntern(uint32_t diskId, uint32_t regionNumber, REGION_PROPERTY **property)
{
    static REGION_PROPERTY record;
    REGION *region = find_region(diskId, regionNumber);
    *property = NULL;
    if (!region) return 0;
    memset(&record, 0, sizeof record);
    to_wide(record.szMnemonicName, region->mnemonic, NAME_LEN);
    record.llStartCluster = region->startCluster;
    record.llSize = region->size;
    *property = &record;
    return 1;
}

int GetMaxActionPossible(void) { return (int)GetDriveCountIntern(); }

void SetUpdateInterval(int interval) { updateInterval = interval; }

/* ---- files ---- */

static long long now_ms(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return (long long)tv.tv_sec * 1000 + tv.tv_usec / 1000;
}

/* Hands a record to the callback; a record that is not forced waits for the update interval.
   Returns 0 when the callback asks to stop. */
static int report(ENGINE_CALLBACK cb, void *record, int forced)
{
    long long now = now_ms();
    if (!forced && now - lastReport < updateInterval) return 1;
    lastReport = now;
    return cb(record) != 0;
}

static int passes_of(int sem)
{
    static const int passes[] = { 1, 1, 3, 6, 7, 35 };
    return sem >= OverwriteWithZeros && sem <= HighestSecurity ? passes[sem] : 1;
}

static long long file_size(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 ? (long long)st.st_size : 0;
}

/* Files of a folder and its subfolders, and, when folders is given, the subfolders after their
   content. */
static void walk(const char *folder, LIST *files, LIST *folders)
{
    DIR *dir = opendir(folder);
    if (!dir) return;
    struct dirent *entry;
    char path[4096];
    while ((entry = readdir(dir)))
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0) continue;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        struct stat st;
        if (lstat(path, &st) != 0) continue;
        if (S_ISDIR(st.st_mode))
        {
            walk(path, files, folders);
            if (folders) list_add(folders, path);
        }
        else if (S_ISREG(st.st_mode)) list_add(files, path);
    }
    closedir(dir);
}

typedef int (*PASS_PROGRESS)(void *context, int pass, int passTotal, long long done, long long total);

/* Overwrites the first length bytes of an open file once a pass (zeros for OverwriteWithZeros,
   random bytes otherwise), flushing each pass. Returns 0 when stopped, -1 on a write error. */
static int overwrite(FILE *file, long long length, int sem, PASS_PROGRESS progress, void *context)
{
    static unsigned char buffer[CHUNK_SIZE];
    int passTotal = passes_of(sem);
    for (int pass = 1; pass <= passTotal; pass++)
    {
        rewind(file);
        for (long long done = 0; done < length;)
        {
            size_t chunk = length - done < CHUNK_SIZE ? (size_t)(length - done) : CHUNK_SIZE;
            if (sem == OverwriteWithZeros) memset(buffer, 0, chunk);
            else for (size_t i = 0; i < chunk; i++) buffer[i] = (unsigned char)rand();
            if (fwrite(buffer, 1, chunk, file) != chunk) return -1;
            done += chunk;
            if (progress && !progress(context, pass, passTotal, done, length)) return 0;
        }
        if (fflush(file) != 0 || fsync(fileno(file)) != 0) return -1;
        if (progress && length == 0 && !progress(context, pass, passTotal, 0, 0)) return 0;
    }
    return 1;
}

/* Overwrites a file per pass, then deletes it. Returns 1 when done, 0 when stopped, -1 on an
   error with errno set. */
static int shred(const char *path, int sem, PASS_PROGRESS progress, void *context)
{
    FILE *file = fopen(path, "r+b");
    if (!file) return -1;
    int result = overwrite(file, file_size(path), sem, progress, context);
    fclose(file);
    if (result == 1 && unlink(path) != 0) return -1;
    return result;
}

/* Splits a '|' list into paths, stripping the marks ^ (SSD), @ (registry), " (reparse point);
   a folder keeps its trailing '/', a registry key its '@'. */
static void split_list(const WCHAR *wideList, LIST *items)
{
    char *list = from_wide(wideList);
    for (char *save = NULL, *item = strtok_r(list, "|", &save); item; item = strtok_r(NULL, "|", &save))
    {
        while (*item == '^' || *item == '"') item++;
        if (*item) list_add(items, item);
    }
    free(list);
}

/* ---- file lists ---- */

typedef struct { ENGINE_CALLBACK cb; LISTEARSE_CALLBACK record; } LIST_CONTEXT;

static int list_progress(void *context, int pass, int passTotal, long long done, long long total)
{
    LIST_CONTEXT *list = context;
    list->record.iPassCurr = pass;
    list->record.iPassTotal = passTotal;
    list->record.llItemDoneSize = done;
    list->record.iProgress = total ? (int)(done * 100 / total) : 100;
    list->record.bIsItemFound = list->record.bIsItemDone = list->record.bIsStepChange = 0;
    return report(list->cb, &list->record, 0);
}

static BOOL erase_items(LIST *items, int sem, BOOL analyzeOnly, ENGINE_CALLBACK cb)
{
    LIST_CONTEXT context = { cb };
    for (int i = 0; i < items->count; i++) context.record.llTotalBytesA += file_size(items->items[i]);
    for (int i = 0; i < items->count; i++)
    {
        char *item = items->items[i];
        size_t length = strlen(item);
        LISTEARSE_CALLBACK *record = &context.record;
        int isFolder = length > 1 && item[length - 1] == '/';
        long long totalBytes = record->llTotalBytesA;
        memset(record, 0, sizeof *record);
        record->llTotalBytesA = totalBytes;
        record->eProcessStep = analyzeOnly ? 0 : 1;
        record->iItemCurr = i + 1;
        record->iItemTotal = items->count;
        record->iPassTotal = passes_of(sem);
        record->bIsItemFound = record->bIsStepChange = 1;
        record->bIsItemErase = !analyzeOnly;
        to_wide(record->szItemName, item, NAME_LEN);
        if (!report(cb, record, 1)) return 0;
        int result = 1;
        errno = 0;
        if (item[0] == '@') { result = -1; errno = ERROR_NOT_SUPPORTED; }
        else if (analyzeOnly) record->llItemDoneSize = file_size(item);
        else if (isFolder) result = rmdir(item) == 0 ? 1 : -1;
        else result = shred(item, sem, list_progress, &context);
        if (result == 0) return 0;
        record->bIsItemFound = record->bIsStepChange = 0;
        record->bIsItemDone = 1;
        record->iProgress = 100;
        record->bIsErrorOccurred = result < 0;
        record->dwWin32Error = result < 0 ? (errno ? errno : ERROR_INVALID_FUNCTION) : 0;
        if (!report(cb, record, 1)) return 0;
    }
    return 1;
}

BOOL RunList(const WCHAR *szList, int sem, BOOL analyzeOnly, ENGINE_CALLBACK cb, BOOL ignoreSSD)
{
    LIST items = { 0 };
    split_list(szList, &items);
    BOOL result = erase_items(&items, sem, analyzeOnly, cb);
    list_free(&items);
    return result;
}

/* ---- recycle bin ---- */

static void trash_files(const WCHAR *userSid, LIST *files, BOOL foldersOnly)
{
    if (!drivesRead) read_drives();
    char *sid = from_wide(userSid), bin[8192];
    for (int d = 0; d < diskCount; d++)
        for (int r = 0; r < disks[d].regionCount; r++)
        {
            snprintf(bin, sizeof bin, "%s/$Recycle.Bin/%s", disks[d].regions[r].folder, sid);
            struct stat st;
            if (stat(bin, &st) != 0 || !S_ISDIR(st.st_mode)) continue;
            if (foldersOnly) list_add(files, bin);
            else walk(bin, files, NULL);
        }
    free(sid);
}

WCHAR **ListTrashFiles(const WCHAR *userSid, WCHAR ***outPointer, uint32_t *outNumber, BOOL getRecycleBinFolderPerDrive)
{
    LIST files = { 0 };
    trash_files(userSid, &files, getRecycleBinFolderPerDrive);
    *outNumber = files.count;
    *outPointer = NULL;
    if (files.count == 0) return NULL;
    WCHAR **result = malloc(sizeof(WCHAR *) * files.count);
    for (int i = 0; i < files.count; i++)
    {
        size_t size = strlen(files.items[i]) + 1;
        result[i] = malloc(sizeof(WCHAR) * size * 2);
        to_wide(result[i], files.items[i], size * 2);
    }
    list_free(&files);
    *outPointer = result;
    return result;
}

void FreeTrashFiles(WCHAR **trashFiles, uint32_t number)
{
    for (uint32_t i = 0; trashFiles && i < number; i++) free(trashFiles[i]);
    free(trashFiles);
}

BOOL ProcessTrash(const WCHAR *userSid, int sem, BOOL analyzeOnly, ENGINE_CALLBACK cb, BOOL ignoreSSD)
{
    LIST files = { 0 };
    trash_files(userSid, &files, 0);
    BOOL result = erase_items(&files, sem, analyzeOnly, cb);
    list_free(&files);
    return result;
}

/* ---- moving ---- */

typedef struct { ENGINE_CALLBACK cb; LISTMOVE_CALLBACK record; } MOVE_CONTEXT;

static int move_progress(void *context, int pass, int passTotal, long long done, long long total)
{
    MOVE_CONTEXT *move = context;
    move->record.iPassCurr = pass;
    move->record.iProgress = total ? (int)(done * 100 / total) : 100;
    return report(move->cb, &move->record, 0);
}

static int copy_file(const char *source, const char *target)
{
    FILE *in = fopen(source, "rb"), *out = in ? fopen(target, "wb") : NULL;
    char buffer[65536];
    size_t n;
    int ok = in && out;
    while (ok && (n = fread(buffer, 1, sizeof buffer, in)) > 0) ok = fwrite(buffer, 1, n, out) == n;
    if (in) fclose(in);
    if (out && fclose(out) != 0) ok = 0;
    return ok;
}

BOOL MoveFiles(const WCHAR *szList, const WCHAR *szTarget, int sem, ENGINE_CALLBACK cb, BOOL ignoreSSD)
{
    LIST items = { 0 };
    split_list(szList, &items);
    char *target = from_wide(szTarget), path[8192];
    MOVE_CONTEXT context = { cb };
    BOOL result = 1;
    mkdir(target, 0777);
    for (int i = 0; i < items.count && result; i++)
    {
        char *item = items.items[i];
        size_t length = strlen(item);
        int outcome;
        memset(&context.record, 0, sizeof context.record);
        to_wide(context.record.szItemName, item, NAME_LEN);
        errno = 0;
        if (item[0] == '@') { outcome = -1; errno = ERROR_NOT_SUPPORTED; }
        else if (item[length - 1] == '/') outcome = rmdir(item) == 0 ? 1 : -1;
        else
        {
            const char *name = strrchr(item, '/');
            snprintf(path, sizeof path, "%s/%s", target, name ? name + 1 : item);
            outcome = copy_file(item, path) ? shred(item, sem, move_progress, &context) : -1;
        }
        if (outcome == 0) result = 0;
        else
        {
            context.record.iProgress = 100;
            context.record.dwWin32Error = outcome < 0 ? (errno ? errno : ERROR_INVALID_FUNCTION) : 0;
            result = report(cb, &context.record, 1);
        }
    }
    free(target);
    list_free(&items);
    return result;
}

/* ---- regions and disks ---- */

typedef struct { ENGINE_CALLBACK cb; DISKEARSE_CALLBACK record; long long done, total, current; } DISK_CONTEXT;

static int disk_progress(void *context, int pass, int passTotal, long long done, long long total)
{
    DISK_CONTEXT *disk = context;
    long long all = disk->total * passTotal, now = disk->done * passTotal + (long long)(pass - 1) * total + done;
    disk->record.iPassCurr = pass;
    disk->record.iProgress = all ? (int)(now * 100 / all) : 100;
    return report(disk->cb, &disk->record, 0);
}

/* Shreds every file of a region's folder and removes its emptied subfolders. Returns 1 when
   done, 0 when stopped. */
static int erase_region_content(REGION *region, int sem, BOOL analyzeOnly, DISK_CONTEXT *context, long long *fileCount)
{
    LIST files = { 0 }, folders = { 0 };
    walk(region->folder, &files, &folders);
    *fileCount = files.count;
    int result = 1;
    for (int i = 0; i < files.count && result; i++)
    {
        long long size = file_size(files.items[i]);
        int outcome = analyzeOnly ? 1 : shred(files.items[i], sem, disk_progress, context);
        context->done += size;
        context->record.dwWin32Error = outcome < 0 ? errno : 0;
        if (outcome == 0 || (outcome < 0 && !report(context->cb, &context->record, 1))) result = 0;
    }
    for (int i = 0; i < folders.count && result && !analyzeOnly; i++) rmdir(folders.items[i]);
    list_free(&files);
    list_free(&folders);
    return result;
}

static long long folder_bytes(const char *folder)
{
    LIST files = { 0 };
    long long total = 0;
    walk(folder, &files, NULL);
    for (int i = 0; i < files.count; i++) total += file_size(files.items[i]);
    list_free(&files);
    return total;
}

BOOL EraseRegion(uint32_t dwDriveId, uint32_t dwRegionNumber, int sem, BOOL analyzeOnly, const WCHAR *szReportPath, ENGINE_CALLBACK cb, BOOL ignoreSSD)
{
    REGION *region = find_region(dwDriveId, dwRegionNumber);
    if (!region) return 0;
    DISK_CONTEXT context = { cb, { (int)dwDriveId } };
    long long fileCount = 0, bytes = context.total = folder_bytes(region->folder);
    BOOL result = erase_region_content(region, sem, analyzeOnly, &context, &fileCount);
    context.record.iProgress = 100;
    if (result) result = report(cb, &context.record, 1);
    if (szReportPath && szReportPath[0])
    {
        char *reportPath = from_wide(szReportPath);
        FILE *file = fopen(reportPath, "w");
        if (file)
        {
            fprintf(file, "Region %s of disk %s\nFiles: %lld\nBytes: %lld\nPasses: %d\nResult: %s\n", region->mnemonic,
                disks[dwDriveId].serial, fileCount, bytes, passes_of(sem),
                !result ? "stopped" : analyzeOnly ? "analyzed" : "erased");
            fclose(file);
        }
        free(reportPath);
    }
    return result;
}

BOOL EraseDisk(uint32_t dwDriveId, int sem, BOOL analyzeOnly, ENGINE_CALLBACK cb, BOOL ignoreSSD)
{
    if (dwDriveId >= GetDriveCountIntern()) return 0;
    DISK *disk = &disks[dwDriveId];
    DISK_CONTEXT context = { cb, { (int)dwDriveId } };
    long long fileCount;
    for (int r = 0; r < disk->regionCount; r++) context.total += folder_bytes(disk->regions[r].folder);
    for (int r = 0; r < disk->regionCount; r++)
        if (!erase_region_content(&disk->regions[r], sem, analyzeOnly, &context, &fileCount)) return 0;
    context.record.iProgress = 100;
    return report(cb, &context.record, 1);
}

/* ---- free space ---- */

typedef struct { ENGINE_CALLBACK cb; FREESPACEWIPING_CALLBACK record; } FREESPACE_CONTEXT;

static int freespace_progress(void *context, int pass, int passTotal, long long done, long long total)
{
    FREESPACE_CONTEXT *freespace = context;
    FREESPACEWIPING_CALLBACK *record = &freespace->record;
    record->iPassCurr = pass;
    record->iPassTotal = passTotal;
    record->llFreeSpaceClusterCurr = (done + CLUSTER_SIZE - 1) / CLUSTER_SIZE;
    record->llTotalBytesE = record->llFreeClsuterTotalBytesE = (long long)(pass - 1) * total + done;
    record->iProgress = total ? (int)(done * 100 / total) : 100;
    record->bIsStepChange = 0;
    return report(freespace->cb, record, 0);
}

static int freespace_step(FREESPACE_CONTEXT *context, int step)
{
    context->record.eProcessStep = step;
    context->record.bIsStepChange = 1;
    context->record.iProgress = 0;
    return report(context->cb, &context->record, 1);
}

/* Cluster tips and FS records are counted and reported, not written; the free space (the
   region's size less its files) is filled by a temporary file, overwritten per pass, then
   deleted. */
BOOL EraseFreespace(ERASEFREESPACE_PARAM *param, BOOL ignoreSSD)
{
    REGION *region = find_region(param->dwDiskId, param->dwRegionNumber);
    if (!region) return 0;
    FREESPACE_CONTEXT context = { param->cb };
    FREESPACEWIPING_CALLBACK *record = &context.record;
    LIST files = { 0 }, folders = { 0 };
    walk(region->folder, &files, &folders);
    long long used = 0;
    for (int i = 0; i < files.count; i++) used += file_size(files.items[i]);
    long long freeBytes = region->size > used ? region->size - used : 0;
    record->iDiskId = param->dwDiskId;
    record->iRegionId = param->dwRegionNumber;
    record->iPassTotal = passes_of(param->sem);
    record->llTotalBytesA = freeBytes;
    record->llClusterTipFileTotal = files.count;
    record->llFSRecordTotal = record->llFreeFSRecordTotal = files.count + folders.count;
    record->llFreeSpaceClusterTotal = (freeBytes + CLUSTER_SIZE - 1) / CLUSTER_SIZE;
    int result = 1;
    if (param->bIsDoClusterTips && (result = freespace_step(&context, 1)))
        for (int i = 0; i < files.count && result; i++)
        {
            record->llClusterTipFileCurr = i + 1;
            to_wide(record->szClusterTipFileName, files.items[i], NAME_LEN);
            record->iProgress = (int)((i + 1) * 100 / files.count);
            record->bIsStepChange = 0;
            result = report(context.cb, record, 0);
        }
    if (result && param->bIsDoFsRecords && (result = freespace_step(&context, 2)))
    {
        record->llFreeFSRecordCurr = record->llFreeFSRecordTotal;
        record->iProgress = 100;
        record->bIsStepChange = 0;
        result = report(context.cb, record, 1);
    }
    if (result && param->bIsDoFreeSpace && (result = freespace_step(&context, 3)) && !param->bAnalyzeOnly)
    {
        char path[8192];
        snprintf(path, sizeof path, "%s/~freespace.tmp", region->folder);
        FILE *file = fopen(path, "w+b");
        int outcome = file ? overwrite(file, freeBytes, param->sem, freespace_progress, &context) : -1;
        if (outcome < 0)
        {
            record->bIsErrorOccurred = 1;
            record->dwWin32Error = errno;
            report(context.cb, record, 1);
        }
        if (file)
        {
            fclose(file);
            unlink(path);
        }
        result = outcome == 1;
    }
    list_free(&files);
    list_free(&folders);
    return result;
}

/* ---- unerase scan ---- */

BOOL UneraseAnalyze(uint32_t driveId, uint32_t regionNumber, ENGINE_CALLBACK cb)
{
    REGION *region = find_region(driveId, regionNumber);
    if (!region) return 0;
    LIST files = { 0 };
    walk(region->folder, &files, NULL);
    ANALYZE_CALLBACK record;
    BOOL result = 1;
    for (int i = 0; i < files.count && result; i++)
    {
        memset(&record, 0, sizeof record);
        to_wide(record.szFilename, files.items[i], NAME_LEN);
        record.iProgress = (int)((i + 1) * 100 / files.count);
        record.ullFoundCount = i + 1;
        result = report(cb, &record, 1);
    }
    list_free(&files);
    return result;
}
