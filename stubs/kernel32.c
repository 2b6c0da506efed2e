/* Windows の kernel32.dll の代わり (スタブ): /proc からプロセスの一覧を作る。
   gcc -shared -fPIC -o stubs/kernel32.so stubs/kernel32.c で作り、LD_PRELOAD で読み込む */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct {
    unsigned dwSize, cntUsage, th32ProcessID;
    void *th32DefaultHeapID;
    unsigned th32ModuleID, cntThreads, th32ParentProcessID;
    int pcPriClassBase;
    unsigned dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

static DIR *snapshot;
static int parent;

/* Windows では親が終了しても親のIDは変わらないので、読み込まれたときの親を覚えておく */
__attribute__((constructor)) static void init(void) { parent = getppid(); }

void *CreateToolhelp32Snapshot(unsigned flags, unsigned pid)
{
    if (snapshot) closedir(snapshot);
    snapshot = opendir("/proc");
    return snapshot;
}

int Process32Next(DIR *d, PROCESSENTRY32 *pe)
{
    struct dirent *e;
    char path[64], buf[4096], *a = buf, *x;
    FILE *f;
    int pid, ppid, n;
    while ((e = readdir(d))) {
        snprintf(path, sizeof path, "/proc/%s/stat", e->d_name);
        if ((pid = atoi(e->d_name)) <= 0 || !(f = fopen(path, "r"))) continue;
        n = fscanf(f, "%*d (%*[^)]) %*c %d", &ppid);
        fclose(f);
        if (n != 1) continue;
        pe->th32ProcessID = pid;
        pe->th32ParentProcessID = pid == getpid() ? parent : ppid;
        /* exe のファイル名。mono が動かすプロセスなら、その .exe の名前 */
        snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
        n = (f = fopen(path, "r")) ? fread(buf, 1, sizeof buf - 1, f) : 0;
        if (f) fclose(f);
        buf[n] = 0;
        snprintf(pe->szExeFile, 260, "%s", basename(buf));
        if (!strncmp(pe->szExeFile, "mono", 4))
            for (; a < buf + n; a += strlen(a) + 1)
                if ((x = strrchr(a, '.')) && !strcmp(x, ".exe")) {
                    snprintf(pe->szExeFile, 260, "%s", basename(a));
                    break;
                }
        return 1;
    }
    return 0;
}

int Process32First(DIR *d, PROCESSENTRY32 *pe)
{
    rewinddir(d);
    return Process32Next(d, pe);
}
