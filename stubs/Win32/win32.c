/*
 * Stand-in for the few Windows DLL functions (msvcrt, user32, kernel32, shell32) that
 * Rennonor.dll calls through P/Invoke and Mono does not have. Built by gcc with Rennonor and
 * mapped to it by Mono's dllmap in Rennonor.dll.config. Each function does the plain work the
 * callers rely on; there is no window manager behind it.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>
#include <stdlib.h>

/* msvcrt: the floating-point control word is kept here and returned, as _controlfp does. */
static unsigned int control_word = 0x0008001F;

unsigned int _controlfp(unsigned int value, unsigned int mask)
{
	control_word = (control_word & ~mask) | (value & mask);
	return control_word;
}

/* user32: there is no system-wide record of input here, so the call fails as Windows lets it. */
int GetLastInputInfo(void *info)
{
	(void) info;
	return 0;
}

/* user32: hot keys are kept by id; an id can be registered once until it is unregistered. */
#define MAX_HOTKEYS 64
static int hotkey_ids[MAX_HOTKEYS];
static int hotkey_count;

int RegisterHotKey(int hwnd, int id, unsigned int modifiers, unsigned int vk)
{
	(void) hwnd; (void) modifiers; (void) vk;
	for (int i = 0; i < hotkey_count; i++)
		if (hotkey_ids[i] == id)
			return 0;
	if (hotkey_count == MAX_HOTKEYS)
		return 0;
	hotkey_ids[hotkey_count++] = id;
	return 1;
}

int UnregisterHotKey(int hwnd, int id)
{
	(void) hwnd;
	for (int i = 0; i < hotkey_count; i++)
		if (hotkey_ids[i] == id) {
			hotkey_ids[i] = hotkey_ids[--hotkey_count];
			return 1;
		}
	return 0;
}

/*
 * user32: with no window manager, no window is ever minimized, and there is nobody to ask for the
 * foreground: a window handle is answered as Windows answers for a shown, unminimized window,
 * and a zero handle, which is no window, fails.
 */
int IsIconic(void *hwnd)
{
	(void) hwnd;
	return 0;
}

int ShowWindowAsync(void *hwnd, int cmd)
{
	(void) cmd;
	return hwnd != NULL;
}

int SetForegroundWindow(void *hwnd)
{
	return hwnd != NULL;
}

/* user32: no native control answers messages here. */
intptr_t SendMessage(void *hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
	(void) hwnd; (void) msg; (void) wparam; (void) lparam;
	return 0;
}

/* kernel32: string atoms from 0xC000 up; the same name (case ignored) gives the same atom. */
#define MAX_ATOMS 256
static char *atoms[MAX_ATOMS];
static int atom_count;

unsigned short GlobalAddAtom(const char *name)
{
	for (int i = 0; i < atom_count; i++)
		if (strcasecmp(atoms[i], name) == 0)
			return (unsigned short) (0xC000 + i);
	if (atom_count == MAX_ATOMS)
		return 0;
	atoms[atom_count] = strdup(name);
	return (unsigned short) (0xC000 + atom_count++);
}

/*
 * shell32 and user32 icons. Under Mono an icon handle is a libgdiplus image, so the icon handed
 * out is a blank image of the asked size, and DestroyIcon disposes of it. GDI+ is started here
 * when the process has not started it yet.
 */
typedef int (*create_bitmap_fn)(int, int, int, int, void *, void **);
typedef int (*dispose_image_fn)(void *);

struct startup_input {
	uint32_t version;
	void *debug_callback;
	int suppress_background_thread;
	int suppress_external_codecs;
};
typedef int (*startup_fn)(uintptr_t *, const struct startup_input *, void *);

static void *gdiplus(const char *name)
{
	static void *lib;
	if (!lib)
		lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
	if (!lib)
		lib = dlopen("libgdiplus.so", RTLD_LAZY);
	return lib ? dlsym(lib, name) : NULL;
}

struct shfileinfo {
	void *hIcon;
	int iIcon;
	unsigned int dwAttributes;
	uint16_t szDisplayName[260];
	uint16_t szTypeName[80];
};

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1
#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

intptr_t SHGetFileInfoW(const uint16_t *path, unsigned int attributes, struct shfileinfo *info,
	unsigned int size, unsigned int flags)
{
	(void) path; (void) attributes; (void) size;
	memset(info, 0, sizeof *info);
	if (flags & SHGFI_ICON) {
		create_bitmap_fn create = (create_bitmap_fn) gdiplus("GdipCreateBitmapFromScan0");
		startup_fn startup = (startup_fn) gdiplus("GdiplusStartup");
		struct startup_input input = { 1, NULL, 0, 0 };
		uintptr_t token;
		int side = (flags & SHGFI_SMALLICON) ? 16 : 32;
		if (!create)
			return 0;
		int status = create(side, side, 0, PixelFormat32bppARGB, NULL, &info->hIcon);
		if (status == GdiplusNotInitialized && startup && startup(&token, &input, NULL) == 0)
			status = create(side, side, 0, PixelFormat32bppARGB, NULL, &info->hIcon);
		if (status != 0)
			return 0;
	}
	return 1;
}

int DestroyIcon(void *icon)
{
	dispose_image_fn dispose = (dispose_image_fn) gdiplus("GdipDisposeImage");
	return icon && dispose && dispose(icon) == 0;
}
