/*
 * Stand-in for the Windows system libraries (not part of the program): on hosts without Windows,
 * fennerix.exe.config maps user32.dll, gdi32.dll, kernel32.dll's Global* functions, shell32.dll
 * and ole32.dll to this library. It implements only the entry points fennerix calls, with plain
 * answers: a one-slot OLE clipboard, registered clipboard format names, font smoothing on, no
 * key down, SendMessage 0, and shell, icon, cursor and COM class calls that fail.
 * Build: gcc -shared -fPIC -o libwin32stub.so win32stub.c -lpthread
 */
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef int32_t BOOL;
typedef uint32_t UINT;
typedef uint16_t WCHAR; /* UTF-16, as Mono marshals CharSet.Unicode strings */
typedef void *HANDLE;

#define S_OK ((HRESULT)0)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define DRAGDROP_S_CANCEL ((HRESULT)0x00040101)
#define SPI_GETFONTSMOOTHING 0x004A

/* COM objects start with a pointer to their vtable; IUnknown's three methods come first. */
typedef struct IUnknown IUnknown;
typedef struct {
    HRESULT (*QueryInterface)(IUnknown *self, const void *riid, void **ppv);
    UINT (*AddRef)(IUnknown *self);
    UINT (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown {
    const IUnknownVtbl *lpVtbl;
};

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- ole32: the clipboard holds one data object ---- */

static IUnknown *g_clipboard;

HRESULT OleSetClipboard(IUnknown *dataObject)
{
    IUnknown *previous;
    if (dataObject)
        dataObject->lpVtbl->AddRef(dataObject);
    pthread_mutex_lock(&g_lock);
    previous = g_clipboard;
    g_clipboard = dataObject;
    pthread_mutex_unlock(&g_lock);
    if (previous)
        previous->lpVtbl->Release(previous);
    return S_OK;
}

HRESULT OleGetClipboard(IUnknown **dataObject)
{
    if (!dataObject)
        return E_INVALIDARG;
    pthread_mutex_lock(&g_lock);
    *dataObject = g_clipboard;
    if (g_clipboard)
        g_clipboard->lpVtbl->AddRef(g_clipboard);
    pthread_mutex_unlock(&g_lock);
    return *dataObject ? S_OK : E_FAIL;
}

/* No drop target exists here: the drag ends at once, with nothing dropped. */
HRESULT DoDragDrop(IUnknown *dataObject, IUnknown *dropSource, UINT okEffects, UINT *effect)
{
    if (effect)
        *effect = 0;
    return DRAGDROP_S_CANCEL;
}

HRESULT CoCreateInstance(const void *clsid, IUnknown *outer, UINT context, const void *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return REGDB_E_CLASSNOTREG;
}

/* ---- kernel32: Global* over malloc'd blocks (Mono's Marshal.AllocHGlobal is malloc) ----
   GlobalAlloc keeps each block's size, so GlobalSize reports the size asked for, as Windows does;
   for other blocks (Marshal.AllocHGlobal) only malloc's usable size is known, which may be larger. */

typedef struct Block {
    void *mem;
    size_t size;
    struct Block *next;
} Block;

static Block *g_blocks;

HANDLE GlobalAlloc(UINT flags, size_t size)
{
    Block *block = malloc(sizeof(Block));
    void *mem = calloc(1, size ? size : 1);
    if (!block || !mem) {
        free(block);
        free(mem);
        return NULL;
    }
    block->mem = mem;
    block->size = size;
    pthread_mutex_lock(&g_lock);
    block->next = g_blocks;
    g_blocks = block;
    pthread_mutex_unlock(&g_lock);
    return mem;
}

size_t GlobalSize(HANDLE mem)
{
    Block *block;
    size_t size;
    if (!mem)
        return 0;
    size = malloc_usable_size(mem);
    pthread_mutex_lock(&g_lock);
    for (block = g_blocks; block; block = block->next) {
        if (block->mem == mem) {
            size = block->size;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return size;
}

/* Frees a block from GlobalAlloc or malloc, forgetting its size. */
static void freeGlobal(HANDLE mem)
{
    Block **link, *block = NULL;
    pthread_mutex_lock(&g_lock);
    for (link = &g_blocks; *link; link = &(*link)->next) {
        if ((*link)->mem == mem) {
            block = *link;
            *link = block->next;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    free(block);
    free(mem);
}

void *GlobalLock(HANDLE mem)
{
    return mem;
}

BOOL GlobalUnlock(HANDLE mem)
{
    return 1;
}

/* ---- ole32: storage mediums ---- */

#define TYMED_HGLOBAL 1
#define TYMED_ISTREAM 4
#define TYMED_ISTORAGE 8

/* STGMEDIUM as Mono marshals System.Runtime.InteropServices.ComTypes.STGMEDIUM: the object
   field pUnkForRelease comes first (Windows' own layout is tymed, unionmember, pUnkForRelease). */
typedef struct {
    IUnknown *pUnkForRelease;
    UINT tymed;
    void *unionmember;
} STGMEDIUM;

HANDLE OleDuplicateData(HANDLE src, uint16_t format, UINT flags)
{
    size_t size;
    void *copy;
    if (!src)
        return NULL;
    size = GlobalSize(src);
    copy = GlobalAlloc(0, size);
    if (copy)
        memcpy(copy, src, size);
    return copy;
}

void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (!medium)
        return;
    /* Interfaces are always released; handles are freed only when no owner is named. */
    if ((medium->tymed == TYMED_ISTREAM || medium->tymed == TYMED_ISTORAGE) && medium->unionmember) {
        IUnknown *unknown = medium->unionmember;
        unknown->lpVtbl->Release(unknown);
    } else if (medium->tymed == TYMED_HGLOBAL && !medium->pUnkForRelease) {
        freeGlobal(medium->unionmember);
    }
    if (medium->pUnkForRelease)
        medium->pUnkForRelease->lpVtbl->Release(medium->pUnkForRelease);
    medium->tymed = 0;
    medium->unionmember = NULL;
    medium->pUnkForRelease = NULL;
}

/* ---- user32: registered clipboard formats, ids from 0xC000, names compared without case ---- */

#define FIRST_FORMAT 0xC000
#define MAX_FORMATS 0x4000

static WCHAR *g_formats[MAX_FORMATS];
static UINT g_formatCount;

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static WCHAR wlower(WCHAR c)
{
    return (c >= 'A' && c <= 'Z') ? (WCHAR)(c - 'A' + 'a') : c;
}

static int wequal_nocase(const WCHAR *a, const WCHAR *b)
{
    for (; *a && *b; a++, b++)
        if (wlower(*a) != wlower(*b))
            return 0;
    return *a == *b;
}

UINT RegisterClipboardFormatW(const WCHAR *name)
{
    UINT i, id = 0;
    size_t size;
    if (!name || !*name)
        return 0;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < g_formatCount; i++) {
        if (wequal_nocase(g_formats[i], name)) {
            id = FIRST_FORMAT + i;
            break;
        }
    }
    if (!id && g_formatCount < MAX_FORMATS) {
        size = (wlen(name) + 1) * sizeof(WCHAR);
        g_formats[g_formatCount] = malloc(size);
        if (g_formats[g_formatCount]) {
            memcpy(g_formats[g_formatCount], name, size);
            id = FIRST_FORMAT + g_formatCount++;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return id;
}

int GetClipboardFormatNameW(UINT format, WCHAR *buffer, int maxCount)
{
    int n = 0;
    const WCHAR *name = NULL;
    if (!buffer || maxCount <= 0)
        return 0;
    format &= 0xFFFF; /* ids are 16-bit; callers may pass them sign-extended from a short */
    pthread_mutex_lock(&g_lock);
    if (format >= FIRST_FORMAT && format - FIRST_FORMAT < g_formatCount)
        name = g_formats[format - FIRST_FORMAT];
    if (name) {
        while (name[n] && n < maxCount - 1) {
            buffer[n] = name[n];
            n++;
        }
        buffer[n] = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return n;
}

/* ---- user32: settings, keys, messages, icons ---- */

BOOL SystemParametersInfoW(UINT action, UINT param, void *value, UINT winIni)
{
    if (action == SPI_GETFONTSMOOTHING && value) {
        *(BOOL *)value = 1;
        return 1;
    }
    return 0;
}

int16_t GetKeyState(int virtualKey)
{
    return 0;
}

intptr_t SendMessageW(HANDLE window, UINT message, uintptr_t wParam, intptr_t lParam)
{
    return 0;
}

BOOL GetIconInfo(HANDLE icon, void *iconInfo)
{
    return 0;
}

HANDLE CreateIconIndirect(void *iconInfo)
{
    return NULL;
}

BOOL DestroyIcon(HANDLE icon)
{
    return 0;
}

/* ---- gdi32 ---- */

BOOL DeleteObject(HANDLE object)
{
    return 0;
}

/* ---- shell32: no shell here, so file information is never found ---- */

uintptr_t SHGetFileInfoW(const WCHAR *path, UINT attributes, void *info, UINT infoSize, UINT flags)
{
    return 0;
}

HRESULT SHGetImageList(int list, const void *iid, void **ppv)
{
    if (ppv)
        *ppv = NULL;
    return E_FAIL;
}
