/*
 * Stand-in for the Windows API the plug-in imports (user32.dll and dwmapi.dll), written on Xlib
 * for Mono's WinForms on X11. Mapped by dllmap in VFBPlus2.dll.config; built by `dotnet build`.
 * Under Mono a control's Handle is its X client window, whose X parent is the control's whole
 * window; child controls are X children of the client window, each again whole -> client.
 * Window class names do not exist on X11: GetClassName answers what StandInSetClassName declared.
 * What has no X counterpart does the plainest thing (menus, focus, scroll bars, locking).
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;
typedef BOOL (*ENUMPROC)(Window, intptr_t);

static Display *dpy;
static int failed;
static int (*oldHandler)(Display *, XErrorEvent *);

static int onError(Display *d, XErrorEvent *e) { failed = 1; return 0; }

/* X errors on the stand-in's own connection (a closed window) are noted, not fatal. */
static Display *begin(void)
{
	if (!dpy) { XInitThreads(); dpy = XOpenDisplay(NULL); }
	XSync(dpy, False);
	failed = 0;
	oldHandler = XSetErrorHandler(onError);
	return dpy;
}

static BOOL end(void)
{
	XSync(dpy, False);
	XSetErrorHandler(oldHandler);
	return !failed;
}

static Window parentOf(Window w)
{
	Window root, parent = 0, *kids = NULL;
	unsigned int n;
	if (XQueryTree(dpy, w, &root, &parent, &kids, &n) && kids) XFree(kids);
	return parent == root ? 0 : parent;
}

/* The control's whole window (the X parent of its client window), or the window itself at the top. */
static Window whole(Window w)
{
	Window p = parentOf(w);
	return p ? p : w;
}

static BOOL enumChildren(Window w, ENUMPROC proc, intptr_t l)
{
	Window root, parent, *kids = NULL;
	unsigned int n;
	if (!XQueryTree(dpy, w, &root, &parent, &kids, &n)) return 1;
	/* X lists children bottom to top; Windows enumerates top to bottom. */
	for (int i = (int)n - 1; i >= 0; i--)
	{
		Window r2, p2, *inner = NULL;
		unsigned int m;
		if (XQueryTree(dpy, kids[i], &r2, &p2, &inner, &m) && inner)
		{
			Window h = m ? inner[0] : 0;
			XFree(inner);
			if (h && (!proc(h, l) || !enumChildren(h, proc, l))) { XFree(kids); return 0; }
		}
	}
	if (kids) XFree(kids);
	return 1;
}

BOOL EnumChildWindows(Window w, ENUMPROC proc, intptr_t l)
{
	begin();
	enumChildren(w, proc, l);
	return end();
}

Window GetParent(Window w)
{
	begin();
	Window p = parentOf(w);
	p = p ? parentOf(p) : 0;
	return end() ? p : 0;
}

/* Class names declared by the host for its own windows. */
static struct { Window w; char name[64]; } classes[256];
static int classCount;

void StandInSetClassName(Window w, const char *name)
{
	if (classCount < 256) { classes[classCount].w = w; strncpy(classes[classCount++].name, name, 63); }
}

int GetClassName(Window w, char *buf, int max)
{
	const char *name = "";
	for (int i = 0; i < classCount; i++) if (classes[i].w == w) name = classes[i].name;
	strncpy(buf, name, max - 1);
	buf[max - 1] = 0;
	return (int)strlen(buf);
}

static BOOL rectOf(Window w, RECT *r)
{
	XWindowAttributes a;
	Window child;
	int x = 0, y = 0;
	begin();
	if (XGetWindowAttributes(dpy, w, &a)) XTranslateCoordinates(dpy, w, a.root, 0, 0, &x, &y, &child);
	if (!end()) return 0;
	r->left = x; r->top = y; r->right = x + a.width; r->bottom = y + a.height;
	return 1;
}

BOOL GetWindowRect(Window w, RECT *r)
{
	begin();
	Window o = whole(w);
	return end() && rectOf(o, r);
}

BOOL GetClientRect(Window w, RECT *r)
{
	if (!rectOf(w, r)) return 0;
	r->right -= r->left; r->bottom -= r->top; r->left = r->top = 0;
	return 1;
}

static BOOL translate(Window w, POINT *p, int toScreen)
{
	Window child;
	begin();
	Window root = DefaultRootWindow(dpy);
	XTranslateCoordinates(dpy, toScreen ? w : root, toScreen ? root : w, p->x, p->y, &p->x, &p->y, &child);
	return end();
}

BOOL ClientToScreen(Window w, POINT *p) { return translate(w, p, 1); }
BOOL ScreenToClient(Window w, POINT *p) { return translate(w, p, 0); }

/* Clearing with exposures makes Mono send WM_PAINT to the window. */
BOOL InvalidateRect(Window w, RECT *r, BOOL erase)
{
	begin();
	if (r) XClearArea(dpy, w, r->left, r->top, r->right - r->left, r->bottom - r->top, True);
	else XClearArea(dpy, w, 0, 0, 0, 0, True);
	XFlush(dpy);
	return end();
}

BOOL ValidateRect(Window w, RECT *r) { return 1; }

/* Mono does not hand the update region on, so the whole client area counts. */
BOOL GetUpdateRect(Window w, RECT *r, BOOL erase) { return GetClientRect(w, r); }

BOOL IsWindow(Window w)
{
	XWindowAttributes a;
	if (!w) return 0;
	begin();
	XGetWindowAttributes(dpy, w, &a);
	return end();
}

BOOL IsWindowVisible(Window w)
{
	XWindowAttributes a;
	if (!w) return 0;
	begin();
	int ok = XGetWindowAttributes(dpy, w, &a);
	return end() && ok && a.map_state == IsViewable;
}

BOOL ShowWindow(Window w, int cmd)
{
	begin();
	Window o = whole(w);
	XWindowAttributes a;
	XGetWindowAttributes(dpy, o, &a);
	if (cmd == 0) XUnmapWindow(dpy, o); else XMapWindow(dpy, o);
	XFlush(dpy);
	return end() && a.map_state != IsUnmapped;
}

BOOL SetWindowPos(Window w, intptr_t after, int x, int y, int cx, int cy, unsigned int flags)
{
	begin();
	Window o = whole(w);
	if (!(flags & 2)) XMoveWindow(dpy, o, x, y);
	if (!(flags & 1)) XResizeWindow(dpy, o, cx, cy);
	if (after == 0 || after == -1) XRaiseWindow(dpy, o);
	XFlush(dpy);
	return end();
}

/* Texts set here are kept per window, since the top-level title is all X has. */
static struct { Window w; uint16_t text[512]; } texts[64];

static int textIndex(Window w, int add)
{
	for (int i = 0; i < 64; i++) if (texts[i].w == w) return i;
	if (!add) return -1;
	for (int i = 0; i < 64; i++) if (!texts[i].w) { texts[i].w = w; return i; }
	return 0;
}

BOOL SetWindowTextW(Window w, const uint16_t *text)
{
	int i = textIndex(w, 1), n = 0;
	char utf8[1536], *o = utf8;
	texts[i].w = w;
	for (; text[n] && n < 511; n++)
	{
		unsigned c = text[n];
		texts[i].text[n] = c;
		if (c < 0x80) *o++ = c;
		else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
		else { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
	}
	texts[i].text[n] = 0;
	*o = 0;
	begin();
	XStoreName(dpy, whole(w), utf8);
	XFlush(dpy);
	return end();
}

int GetWindowTextW(Window w, uint16_t *buf, int max)
{
	int i = textIndex(w, 0), n = 0;
	char *name = NULL;
	if (max <= 0) return 0;
	if (i >= 0)
		for (; texts[i].text[n] && n < max - 1; n++) buf[n] = texts[i].text[n];
	else
	{
		begin();
		XFetchName(dpy, whole(w), &name);
		end();
		for (; name && name[n] && n < max - 1; n++) buf[n] = (unsigned char)name[n];
		if (name) XFree(name);
	}
	buf[n] = 0;
	return n;
}

int GetWindowTextLengthW(Window w)
{
	uint16_t buf[512];
	return GetWindowTextW(w, buf, 512);
}

/*
 * Button messages become X button events on the window; other messages are not delivered.
 * Wheel messages are not either: Mono hands a wheel event to the focused window, so a wheel
 * passed on to a child would come back to its sender.
 */
intptr_t SendMessageW(Window w, int msg, intptr_t wp, intptr_t lp)
{
	int button, press;
	switch (msg)
	{
		case 0x201: button = 1; press = 1; break;
		case 0x202: button = 1; press = 0; break;
		case 0x204: button = 3; press = 1; break;
		case 0x205: button = 3; press = 0; break;
		default: return 0;
	}
	begin();
	XEvent e;
	memset(&e, 0, sizeof e);
	e.xbutton.type = press ? ButtonPress : ButtonRelease;
	e.xbutton.display = dpy;
	e.xbutton.window = w;
	e.xbutton.root = DefaultRootWindow(dpy);
	e.xbutton.x = (short)(lp & 0xFFFF);
	e.xbutton.y = (short)(lp >> 16);
	e.xbutton.button = button;
	e.xbutton.same_screen = True;
	/* Mono reads two presses close in time and place as a double click; these are a second apart. */
	static Time last;
	e.xbutton.time = last += 1000;
	if (!press) e.xbutton.state = button == 1 ? Button1Mask : Button3Mask;
	XSendEvent(dpy, w, True, press ? ButtonPressMask : ButtonReleaseMask, &e);
	XFlush(dpy);
	end();
	return 0;
}

BOOL LockWindowUpdate(Window w) { return 1; }
Window SetFocus(Window w) { return 0; }
BOOL SetForegroundWindow(Window w) { return 1; }
BOOL TrackMouseEvent(void *tme) { return 1; }
BOOL ShowScrollBar(Window w, int bar, BOOL show) { return 1; }
BOOL GetScrollInfo(Window w, int bar, void *si) { return 0; }
BOOL GetComboBoxInfo(Window w, void *info) { return 0; }
intptr_t GetSystemMenu(Window w, BOOL revert) { return 0; }
BOOL AppendMenu(intptr_t menu, int flags, intptr_t id, const char *text) { return 1; }

/* dwmapi: HRESULT DwmIsCompositionEnabled(BOOL*); no compositor here. */
int DwmIsCompositionEnabled(BOOL *enabled) { *enabled = 0; return 0; }
