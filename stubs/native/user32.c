/* Stands in for Windows' user32.dll on Linux: the window functions the Win32 class and the
   Outlook add-in import. There are no native windows here, so lookups by class or title find
   nothing; window longs, parents and hidden states set through these functions are kept in a
   small table and read back, and so is the foreground window SetForegroundWindow names. */
#include <stdint.h>
#include <stdlib.h>
#include <pthread.h>

typedef uint16_t WCHAR;

typedef struct { void *hwnd; int index; intptr_t value; } Entry;

static Entry *entries;
static int count, capacity;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Indexes 1 to 4 are never GWL_* indexes (they are 0 or negative): they hold the parent,
   whether ShowWindow hid the window, and its position and size set through SetWindowPos. */
#define PARENT_INDEX 1
#define HIDDEN_INDEX 2
#define POS_INDEX 3
#define SIZE_INDEX 4

static intptr_t get_value(void *hwnd, int index)
{
    intptr_t value = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < count; i++)
        if (entries[i].hwnd == hwnd && entries[i].index == index)
            value = entries[i].value;
    pthread_mutex_unlock(&lock);
    return value;
}

static intptr_t set_value(void *hwnd, int index, intptr_t value)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < count; i++)
    {
        if (entries[i].hwnd == hwnd && entries[i].index == index)
        {
            intptr_t old = entries[i].value;
            entries[i].value = value;
            pthread_mutex_unlock(&lock);
            return old;
        }
    }
    if (count == capacity)
    {
        capacity = capacity ? capacity * 2 : 16;
        entries = realloc(entries, capacity * sizeof(Entry));
    }
    entries[count++] = (Entry){ hwnd, index, value };
    pthread_mutex_unlock(&lock);
    return 0;
}

static void *foreground;

void *GetForegroundWindow(void) { return foreground; }

void *FindWindowW(const WCHAR *className, const WCHAR *windowName) { return 0; }

int GetWindowTextLengthW(void *hwnd) { return 0; }

int GetWindowTextW(void *hwnd, WCHAR *text, int maxCount)
{
    if (maxCount > 0)
        text[0] = 0;
    return 0;
}

void *GetParent(void *hwnd) { return (void *)get_value(hwnd, PARENT_INDEX); }

void *SetParent(void *child, void *newParent) { return (void *)set_value(child, PARENT_INDEX, (intptr_t)newParent); }

/* Returns whether the window was visible before, as Windows does. */
int ShowWindow(void *hwnd, int cmdShow) { return !set_value(hwnd, HIDDEN_INDEX, cmdShow == 0); }

int IsWindowVisible(void *hwnd) { return !get_value(hwnd, HIDDEN_INDEX); }

/* The next window after childAfter (or the first) whose parent, set through SetParent, is
   parent; class and title are not kept, so only null ones match. */
void *FindWindowExW(void *parent, void *childAfter, const WCHAR *className, const WCHAR *windowName)
{
    void *found = 0;
    int passed = childAfter == 0;
    if (className || windowName)
        return 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < count && !found; i++)
    {
        if (entries[i].index != PARENT_INDEX || (void *)entries[i].value != parent)
            continue;
        if (passed)
            found = entries[i].hwnd;
        else if (entries[i].hwnd == childAfter)
            passed = 1;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

/* Geometry is what SetWindowPos set (empty until then), taken as screen coordinates of windows
   placed at the screen's origin, so points stay as they are. */
int GetWindowRect(void *hwnd, int32_t *rect)
{
    intptr_t pos = get_value(hwnd, POS_INDEX), size = get_value(hwnd, SIZE_INDEX);
    rect[0] = (int32_t)(pos >> 32);
    rect[1] = (int32_t)pos;
    rect[2] = rect[0] + (int32_t)(size >> 32);
    rect[3] = rect[1] + (int32_t)size;
    return 1;
}

int ScreenToClient(void *hwnd, int32_t *point) { return 1; }

int SetWindowPos(void *hwnd, void *insertAfter, int x, int y, int cx, int cy, uint32_t flags)
{
    if (!(flags & 0x2)) /* SWP_NOMOVE */
        set_value(hwnd, POS_INDEX, ((intptr_t)x << 32) | (uint32_t)y);
    if (!(flags & 0x1)) /* SWP_NOSIZE */
        set_value(hwnd, SIZE_INDEX, ((intptr_t)cx << 32) | (uint32_t)cy);
    return 1;
}

intptr_t SendMessageW(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }

int RedrawWindow(void *hwnd, const void *rcUpdate, void *rgnUpdate, uint32_t flags) { return 1; }

int32_t GetWindowLongW(void *hwnd, int index) { return (int32_t)get_value(hwnd, index); }

int32_t SetWindowLongW(void *hwnd, int index, int32_t value) { return (int32_t)set_value(hwnd, index, value); }

intptr_t GetWindowLongPtrW(void *hwnd, int index) { return get_value(hwnd, index); }

intptr_t SetWindowLongPtrW(void *hwnd, int index, intptr_t value) { return set_value(hwnd, index, value); }

int SetLayeredWindowAttributes(void *hwnd, uint32_t crKey, uint8_t alpha, uint32_t flags) { return 1; }

int DestroyIcon(void *icon) { return 1; }

int SetForegroundWindow(void *hwnd)
{
    foreground = hwnd;
    return 1;
}
