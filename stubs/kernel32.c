/* Windows の kernel32.dll の代わり (スタブ): /proc からプロセスの一覧を作る。
   gcc -shared -fPIC -o stubs/kernel32.so stubs/kernel32.c で作り、LD_PRELOAD で読み込む */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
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
    char path[64];
    while ((e = readdir(d))) {
        int pid = atoi(e->d_name), ppid;
        FILE *f;
        if (pid <= 0) continue;
        snprintf(path, sizeof path, "/proc/%d/stat", pid);
        if (!(f = fopen(path, "r"))) continue;
        int n = fscanf(f, "%*d (%*[^)]) %*c %d", &ppid);
        fclose(f);
        if (n != 1) continue;
        pe->th32ProcessID = pid;
        pe->th32ParentProcessID = pid == getpid() ? parent : ppid;
        return 1;
    }
    return 0;
}

int Process32First(DIR *d, PROCESSENTRY32 *pe)
{
    rewinddir(d);
    return Process32Next(d, pe);
}
