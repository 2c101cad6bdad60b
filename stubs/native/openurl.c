/* Stands in for Windows' shell opening a URL in the user's browser (Process.Start(url)).
   Mono 6.8 on Linux never reaches xdg-open for a URL: it first looks for the URL as a program
   under the current directory, then gives up. Loaded with LD_PRELOAD, this library makes that
   first look succeed for "<dir>/http(s)://..." and runs `xdg-open <url>` (stubs/bin/xdg-open, the
   browser stand-in, when it is first on PATH) instead of the program. A mailto: link and a file
   that is no program (the log or an attachment the client opens) are handed to xdg-open the same
   way. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *url_in(const char *path)
{
    const char *p;
    struct stat st;
    if (path == NULL || path[0] != '/')
        return NULL;
    if (fstatat(AT_FDCWD, path, &st, 0) == 0 && S_ISREG(st.st_mode) && !(st.st_mode & 0111))
        return path;
    if ((p = strstr(path, "/http://")) == NULL && (p = strstr(path, "/https://")) == NULL && (p = strstr(path, "/mailto:")) == NULL)
        return NULL;
    return p + 1;
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (url_in(path))
        return 0;
    if (!real)
        real = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *buf)
{
    static int (*real)(const char *, struct stat *);
    if (url_in(path) && url_in(path) != path)
    {
        memset(buf, 0, sizeof *buf);
        buf->st_mode = S_IFREG | 0755;
        return 0;
    }
    if (!real)
        real = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "stat");
    return real(path, buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    const char *url = url_in(path);
    if (url)
    {
        char *const open_argv[] = { "xdg-open", (char *)url, NULL };
        return execvpe("xdg-open", open_argv, envp);
    }
    if (!real)
        real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    return real(path, argv, envp);
}
