/*
 * Stand-in for the Windows system libraries (not part of the program): on hosts without Windows,
 * fennerix.exe.config maps user32.dll, gdi32.dll, kernel32.dll's Global* functions, shell32.dll
 * and ole32.dll to this library; Mono's own CoCreateInstance (behind `new` on a ComImport class)
 * finds it as libole32.so on the LD_LIBRARY_PATH that stubs/run sets. It implements only the entry
 * points fennerix calls, with plain answers: a one-slot OLE clipboard, registered clipboard format
 * names, font smoothing on, no key down, SendMessage 0, a shell folder picker that answers the
 * folder named by FENNERIX_PICK_FOLDER, and shell, icon, cursor and other COM class calls that fail.
 * Build: gcc -shared -fPIC -o libwin32stub.so win32stub.c -lpthread
 */
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
typedef int32_t BOOL;
typedef uint32_t UINT;
typedef uint16_t WCHAR; /* UTF-16, as Mono marshals CharSet.Unicode strings */
typedef void *HANDLE;

#define S_OK ((HRESULT)0)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define HRESULT_FROM_WIN32_ERROR_CANCELLED ((HRESULT)0x800704C7)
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

/* ---- ole32/shell: the shell folder picker (FileOpenDialog), the one class CoCreateInstance knows.
   Show picks the folder named by FENNERIX_PICK_FOLDER at once; unset or not a folder, it answers
   cancelled. GetResult then hands back a shell item whose display name is that path, and GetFolder
   (the folder the dialog browses) one for its parent, as when the user picks it in its parent's list. ---- */

typedef struct {
    uint32_t data1;
    uint16_t data2, data3;
    uint8_t data4[8];
} GUID;

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID CLSID_FileOpenDialog = {0xDC1C5A9C, 0xE88A, 0x4DDE, {0xA5, 0xA1, 0x60, 0xF8, 0x2A, 0x20, 0xAE, 0xF7}};
static const GUID IID_IModalWindow = {0xB4DB1657, 0x70D7, 0x485E, {0x8E, 0x3E, 0x6F, 0xCB, 0x5A, 0x5C, 0x18, 0x02}};
static const GUID IID_IFileDialog = {0x42F85136, 0xDB7E, 0x439C, {0x85, 0xF1, 0xE4, 0x07, 0x5D, 0x13, 0x5F, 0xC8}};
static const GUID IID_IFileOpenDialog = {0xD57C7288, 0xD4AD, 0x4768, {0xBE, 0x02, 0x9D, 0x96, 0x95, 0x32, 0xD9, 0x60}};
static const GUID IID_IShellItem = {0x43826D1E, 0xE718, 0x42EE, {0xBC, 0x55, 0xA1, 0xE2, 0x61, 0xC3, 0x7B, 0xFE}};

/* The dialog and its shell item: a reference count and a path (the dialog's once Show picked it). */
typedef struct {
    const void *lpVtbl;
    int refs;
    UINT options;
    char *path;
} ShellObject;

/* Vtables in the order of src/fennerix/IFileOpenDialog.cs (IModalWindow, IFileDialog, then
   IFileOpenDialog) and IShellItem.cs after IUnknown's three; slots the program never calls are empty. */
typedef struct {
    IUnknownVtbl unknown;
    HRESULT (*Show)(ShellObject *self, HANDLE owner);
    void *SetFileTypes, *SetFileTypeIndex, *GetFileTypeIndex, *Advise, *Unadvise;
    HRESULT (*SetOptions)(ShellObject *self, UINT options);
    HRESULT (*GetOptions)(ShellObject *self, UINT *options);
    void *SetDefaultFolder, *SetFolder;
    HRESULT (*GetFolder)(ShellObject *self, ShellObject **item);
    void *GetCurrentSelection, *SetFileName, *GetFileName, *SetTitle, *SetOkButtonLabel, *SetFileNameLabel;
    HRESULT (*GetResult)(ShellObject *self, ShellObject **item);
    void *AddPlace, *SetDefaultExtension, *Close, *SetClientGuid, *ClearClientData, *SetFilter, *GetResults,
        *GetSelectedItems;
} FileOpenDialogVtbl;

typedef struct {
    IUnknownVtbl unknown;
    void *BindToHandler, *GetParent;
    HRESULT (*GetDisplayName)(ShellObject *self, UINT sigdn, WCHAR **name);
    void *GetAttributes, *Compare;
} ShellItemVtbl;

static const FileOpenDialogVtbl g_dialogVtbl;
static const ShellItemVtbl g_itemVtbl;

static ShellObject *newShellObject(const void *vtbl, const char *path)
{
    ShellObject *object = calloc(1, sizeof(ShellObject));
    if (object) {
        object->lpVtbl = vtbl;
        object->refs = 1;
        object->path = path ? strdup(path) : NULL;
    }
    return object;
}

static HRESULT shellQueryInterface(IUnknown *self, const void *riid, void **ppv)
{
    int dialog = ((ShellObject *)self)->lpVtbl == &g_dialogVtbl;
    if (!memcmp(riid, &IID_IUnknown, sizeof(GUID)) ||
        (dialog && (!memcmp(riid, &IID_IModalWindow, sizeof(GUID)) || !memcmp(riid, &IID_IFileDialog, sizeof(GUID)) ||
                    !memcmp(riid, &IID_IFileOpenDialog, sizeof(GUID)))) ||
        (!dialog && !memcmp(riid, &IID_IShellItem, sizeof(GUID)))) {
        self->lpVtbl->AddRef(self);
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}

static UINT shellAddRef(IUnknown *self)
{
    return __atomic_add_fetch(&((ShellObject *)self)->refs, 1, __ATOMIC_SEQ_CST);
}

static UINT shellRelease(IUnknown *self)
{
    ShellObject *object = (ShellObject *)self;
    int refs = __atomic_sub_fetch(&object->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0) {
        free(object->path);
        free(object);
    }
    return refs;
}

static HRESULT dialogShow(ShellObject *self, HANDLE owner)
{
    const char *folder = getenv("FENNERIX_PICK_FOLDER");
    struct stat info;
    if (!folder || stat(folder, &info) != 0 || !S_ISDIR(info.st_mode))
        return HRESULT_FROM_WIN32_ERROR_CANCELLED;
    free(self->path);
    self->path = strdup(folder);
    return self->path ? S_OK : E_OUTOFMEMORY;
}

static HRESULT dialogSetOptions(ShellObject *self, UINT options)
{
    self->options = options;
    return S_OK;
}

static HRESULT dialogGetOptions(ShellObject *self, UINT *options)
{
    *options = self->options;
    return S_OK;
}

static HRESULT dialogGetResult(ShellObject *self, ShellObject **item)
{
    *item = self->path ? newShellObject(&g_itemVtbl, self->path) : NULL;
    return *item ? S_OK : E_FAIL;
}

static HRESULT dialogGetFolder(ShellObject *self, ShellObject **item)
{
    char *slash;
    if (dialogGetResult(self, item) != S_OK)
        return E_FAIL;
    /* The path up to its last slash; "/" for a folder at the root. */
    slash = strrchr((*item)->path, '/');
    if (slash)
        slash[slash == (*item)->path] = 0;
    return S_OK;
}

/* The path as UTF-16 in malloc'd memory: Mono frees an out LPWStr with g_free, which is free. */
static HRESULT itemGetDisplayName(ShellObject *self, UINT sigdn, WCHAR **name)
{
    const unsigned char *s = (const unsigned char *)self->path;
    WCHAR *out = malloc((strlen(self->path) + 1) * sizeof(WCHAR));
    *name = out;
    if (!out)
        return E_OUTOFMEMORY;
    while (*s) {
        /* UTF-8 to UTF-16: a lead byte and its continuation bytes, astral planes as surrogate pairs */
        int extra = *s >= 0xF0 ? 3 : *s >= 0xE0 ? 2 : *s >= 0xC0 ? 1 : 0;
        uint32_t c = *s++ & (0x7F >> extra);
        for (; extra > 0 && (*s & 0xC0) == 0x80; extra--)
            c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            *out++ = (WCHAR)(0xD800 | ((c - 0x10000) >> 10));
            c = 0xDC00 | (c & 0x3FF);
        }
        *out++ = (WCHAR)c;
    }
    *out = 0;
    return S_OK;
}

static const FileOpenDialogVtbl g_dialogVtbl = {
    {shellQueryInterface, shellAddRef, shellRelease},
    .Show = dialogShow,
    .SetOptions = dialogSetOptions,
    .GetOptions = dialogGetOptions,
    .GetFolder = dialogGetFolder,
    .GetResult = dialogGetResult,
};

static const ShellItemVtbl g_itemVtbl = {
    {shellQueryInterface, shellAddRef, shellRelease},
    .GetDisplayName = itemGetDisplayName,
};

HRESULT CoCreateInstance(const void *clsid, IUnknown *outer, UINT context, const void *iid, void **ppv)
{
    IUnknown *dialog;
    HRESULT hr;
    if (!ppv)
        return E_INVALIDARG;
    *ppv = NULL;
    if (memcmp(clsid, &CLSID_FileOpenDialog, sizeof(GUID)))
        return REGDB_E_CLASSNOTREG;
    dialog = (IUnknown *)newShellObject(&g_dialogVtbl, NULL);
    if (!dialog)
        return E_OUTOFMEMORY;
    hr = shellQueryInterface(dialog, iid, ppv);
    shellRelease(dialog);
    return hr;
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
