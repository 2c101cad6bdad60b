/* Stands in for Windows' kernel32.dll on Linux: LoadLibrary/GetProcAddress over dlopen/dlsym,
   and CreateFile over open(2), the handle being the file descriptor. Linux file systems have no
   alternate data streams, so CreateFile on "file:stream" fails as on a FAT volume. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t WCHAR;

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define ERROR_INVALID_NAME 123
#define ERROR_MOD_NOT_FOUND 126

/* UTF-16 to UTF-8, with Windows path separators turned into slashes. */
static char *to_path(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\')
            c = '/';
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

typedef struct Module { char *name; void *handle; struct Module *next; } Module;

static Module *modules;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* As on Windows, a name without a path gives the module of that name already loaded, wherever it
   was loaded from. Otherwise the name is tried as given, then the file of that name in this
   library's folder, which is the program's folder. */
void *LoadLibraryW(const WCHAR *fileName)
{
    char *path = to_path(fileName);
    const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    void *h = NULL, *loaded = NULL;
    Dl_info self;
    pthread_mutex_lock(&lock);
    for (Module *m = modules; m && name == path && !loaded; m = m->next)
        if (strcasecmp(m->name, name) == 0)
            loaded = m->handle;
    if (!loaded)
        h = dlopen(path, RTLD_NOW);
    if (!loaded && !h && dladdr((void *)LoadLibraryW, &self) && self.dli_fname)
    {
        const char *slash = strrchr(self.dli_fname, '/');
        size_t dirLen = slash ? (size_t)(slash - self.dli_fname) + 1 : 0;
        char *local = malloc(dirLen + strlen(name) + 1);
        memcpy(local, self.dli_fname, dirLen);
        strcpy(local + dirLen, name);
        h = dlopen(local, RTLD_NOW);
        free(local);
    }
    if (h)
    {
        Module *m = malloc(sizeof(Module));
        m->name = strdup(name);
        m->handle = h;
        m->next = modules;
        modules = m;
    }
    else
        h = loaded;
    pthread_mutex_unlock(&lock);
    free(path);
    if (!h)
        errno = ERROR_MOD_NOT_FOUND;
    return h;
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

void *CreateFileW(const WCHAR *fileName, uint32_t access, uint32_t shareMode, void *securityAttributes,
                  uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    static const int dispositionFlags[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    int flags = (access & GENERIC_READ) && (access & GENERIC_WRITE) ? O_RDWR
        : (access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY;
    if (creationDisposition < 6)
        flags |= dispositionFlags[creationDisposition];
    char *path = to_path(fileName);
    const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    int fd = -1;
    if (strchr(name, ':'))
        errno = ERROR_INVALID_NAME;
    else
        fd = open(path, flags | O_CLOEXEC, 0666);
    free(path);
    return (void *)(intptr_t)fd;
}
