/* Stands in for Windows' shell32.dll on Linux: SHGetFileInfo finds no shell icon or type name,
   so the SHFILEINFO comes back zeroed and the call reports failure. */
#include <stdint.h>
#include <string.h>

typedef uint16_t WCHAR;

intptr_t SHGetFileInfoW(const WCHAR *path, uint32_t fileAttributes, void *fileInfo, uint32_t cbFileInfo, uint32_t flags)
{
    memset(fileInfo, 0, cbFileInfo);
    return 0;
}
