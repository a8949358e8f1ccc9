/* Stand-in for VFBPlus2.dlx, the host application's native side: the host, its script engine,
 * the renderer with its frame buffer and the image engine. A plain stand-in, not a rebuild: every
 * export the plug-in imports, each doing the plainest thing that lets the plug-in run.
 * Strings are the ANSI forms. Environment: VFBPLUS_HOME, VFBPLUS_SLAVE, VFBPLUS_RENDER_SIZE,
 * VFBPLUS_OPEN_FILE, VFBPLUS_SAVE_FILE, VFBPLUS_BAKE_POLLS, VFBPLUS_CLIPBOARD_EMPTY.
 * Build: gcc -shared -fPIC -o VFBPlus2.dlx stubs/vfbplus2dlx.c -lm (stb from libstb-dev) */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <math.h>
#include <assert.h>
#include <limits.h>
#include <stdarg.h>
#include <sys/stat.h>

#pragma GCC visibility push(hidden)
#define STB_IMAGE_IMPLEMENTATION
#include <stb/stb_image.h>
#define STB_IMAGE_WRITE_IMPLEMENTATION
#include <stb/stb_image_write.h>
#pragma GCC visibility pop

/* ---- host glue ---- */

static void copystr(char *dst, const char *src, int cap)
{
	snprintf(dst, cap, "%s", src ? src : "");
}

/* the path with backslashes turned into slashes */
static void fixpath(char *dst, const char *src, int cap)
{
	copystr(dst, src, cap);
	for (; *dst; dst++)
		if (*dst == '\\')
			*dst = '/';
}

static void homedir(char *sb, const char *sub)
{
	char path[1024];
	const char *home = getenv("VFBPLUS_HOME");
	if (home && *home)
		snprintf(path, sizeof path, "%s/%s", home, sub);
	else
		snprintf(path, sizeof path, "%s/.vfbplus2/%s", getenv("HOME") ? getenv("HOME") : ".", sub);
	for (char *p = path + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			mkdir(path, 0755);
			*p = '/';
		}
	mkdir(path, 0755);
	copystr(sb, path, 1024);
}

void GetPlugCfgDirPath(char *sb) { homedir(sb, "config"); }
void GetStartupScriptDirPath(char *sb) { homedir(sb, "scripts"); }
void GetTempDirPath(char *sb) { homedir(sb, "temp"); }
void DisableAccel(void) {}
void EnableAccel(void) {}
int RegisterDialog(void *hwnd) { return 1; }
int UnregisterDialog(void *hwnd) { return 1; }
void RemoveVFBHWnd(void *hwnd) {}
void ShowVFB(void) {}
int GetFlyoffTime(void) { return 300; }
float GetCurrentGamma(void) { return 2.2f; }

/* one fixed dark theme */
void GetMaxUIColor(int id, uint8_t *r, uint8_t *g, uint8_t *b)
{
	int c;
	switch (id) {
	case 0: c = 0x444444; break;  /* background */
	case 1: c = 0xdcdcdc; break;  /* text */
	case 5: c = 0x5a5a5a; break;  /* highlight */
	case 6: c = 0x2a2a2a; break;  /* shadow */
	case 7: c = 0x333333; break;  /* window */
	case 12: c = 0xdcdcdc; break; /* window text */
	case 25: c = 0x5d80a8; break; /* pressed button */
	default: c = 0x444444;
	}
	*r = c >> 16;
	*g = (c >> 8) & 255;
	*b = c & 255;
}

int IsRenderSlave(void)
{
	const char *s = getenv("VFBPLUS_SLAVE");
	return s && !strcmp(s, "1");
}

void ExecuteMaxScript(const char *text)
{
	printf("script: %s\n", text ? text : "");
	fflush(stdout);
}

static int logMode;
static char logFile[1024];

void SetLoggingMode(int mode) { logMode = mode; }
void SetLoggingFile(const char *file) { fixpath(logFile, file, sizeof logFile); }

void VFBLogToFile(const char *text)
{
	FILE *f = *logFile ? fopen(logFile, "a") : NULL;
	if (f) {
		fprintf(f, "%s\n", text ? text : "");
		fclose(f);
	}
}

void VFBLogToListener(const char *text)
{
	printf("log: %s\n", text ? text : "");
	fflush(stdout);
}

static uint8_t clamped[3];
static int rttCapture;

void SetClampedColor(uint8_t r, uint8_t g, uint8_t b)
{
	clamped[0] = r;
	clamped[1] = g;
	clamped[2] = b;
}

void SetRTTCapture(int state) { rttCapture = state; }

/* the host's texture-bake macro, $VFBPLUS_HOME/macros/Macro_BakeTextures.mcr: patched once, a
 * file already there kept as .bak; 0 patched, 1 already patched, 6 not writable */
int PatchRTTScript(char *backup, int len)
{
	char dir[1024], file[1100], bak[1110], line[64] = "";
	homedir(dir, "macros");
	snprintf(file, sizeof file, "%s/Macro_BakeTextures.mcr", dir);
	copystr(backup, "", len);
	FILE *f = fopen(file, "r");
	if (f) {
		fgets(line, sizeof line, f);
		fclose(f);
		if (strstr(line, "patched"))
			return 1;
		snprintf(bak, sizeof bak, "%s.bak", file);
		if (rename(file, bak))
			return 6;
		copystr(backup, bak, len);
	}
	if (!(f = fopen(file, "w")))
		return 6;
	fputs("-- patched: render to texture output goes to the frame buffer\n", f);
	fclose(f);
	return 0;
}

/* the host button's own checked state, which the host answers through the callback it
 * registers (stand-in only) */
static int (*checkedCallback)(intptr_t);
void SetButtonCheckedCallback(int (*cb)(intptr_t)) { checkedCallback = cb; }
int GetButtonChecked(intptr_t hwnd) { return checkedCallback ? checkedCallback(hwnd) : 0; }

/* the active camera, set by the host (stand-in only); no camera: the view's name, node 0 */
static char cameraName[256];
static int cameraHandle;

void SetActiveCamera(const char *name, int handle)
{
	copystr(cameraName, name, sizeof cameraName);
	cameraHandle = handle;
}

void GetActiveViewName(int rendering, char *name, int *node)
{
	copystr(name, *cameraName ? cameraName : "Perspective", 512);
	*node = cameraHandle;
}

static float quickFactor = 1.0f;

void InvokeQuickRender(float f)
{
	quickFactor = f;
	printf("quickrender: %g\n", f);
	fflush(stdout);
}

void GetRenderOutputSize(int *w, int *h)
{
	const char *s = getenv("VFBPLUS_RENDER_SIZE");
	*w = 640;
	*h = 480;
	if (s)
		sscanf(s, "%dx%d", w, h);
}

int GetImageSaveFilename(char *sb, float *gamma)
{
	const char *s = getenv("VFBPLUS_SAVE_FILE");
	if (!s || !*s)
		return 0;
	copystr(sb, s, 512);
	if (*gamma <= 0)
		*gamma = 2.2f;
	return 1;
}

/* the host grabs, then its script adds the grab to the history through the callback the host
 * registers (stand-in only) */
static void (*grabCallback)(void);
void SetGrabCallback(void (*cb)(void)) { grabCallback = cb; }

int GrabViewport(void)
{
	printf("grab\n");
	fflush(stdout);
	if (grabCallback)
		grabCallback();
	return 1;
}

static int trackSupported, trackActive;

void SetTrackingSupported(int state) { trackSupported = state; }
void SetTrackingActive(int state) { trackActive = state; }

void SetTrackingCoordinates(int x, int y)
{
	printf("tracking: %d %d\n", x, y);
	fflush(stdout);
}

typedef struct { float l, t, r, b; } RECTF;
static RECTF region = { 0.25f, 0.25f, 0.75f, 0.75f };
static int renderType, regionEditing;

int VfbPlusGetRegion(RECTF *r)
{
	*r = region;
	return 1;
}

int VfbPlusSetRegion(RECTF r)
{
	region = r;
	return 1;
}

int IsRegionType(void) { return renderType == 1; }
int GetCurRenderType(void) { return renderType; }
int GetTargetViewport(void) { return 0; }
void InitRegionInterface(void) {}
int IsRegionEditing(void) { return regionEditing; }

/* opening the region editor puts the host in region mode */
void InvokeEditRegion(void)
{
	regionEditing = !regionEditing;
	if (regionEditing)
		renderType = 1;
}

/* the host fills the asked RendererValues through the callback it registers (stand-in only) */
static void (*resolveCallback)(void);
void SetResolveCallback(void (*cb)(void)) { resolveCallback = cb; }
void ResolveStamperParameters(void)
{
	if (resolveCallback)
		resolveCallback();
}

/* ---- images: float RGBA buffers by id ---- */

typedef struct Image { int id, w, h; float *px; struct Image *next; } Image;
static Image *images;

static Image *find(int id)
{
	for (Image *i = images; i; i = i->next)
		if (i->id == id)
			return i;
	return NULL;
}

/* binds a w x h buffer to id, replacing any earlier one */
static Image *newimage(int id, int w, int h)
{
	Image *i = find(id);
	if (!i) {
		i = calloc(1, sizeof *i);
		i->id = id;
		i->next = images;
		images = i;
	}
	free(i->px);
	i->w = w;
	i->h = h;
	i->px = malloc(sizeof(float) * 4 * w * h);
	return i;
}

/* the cache file: "VFBC", int w, h, depth, type, float gamma, char name[32], w*h*4 floats */
static void writecache(const char *filename, Image *i, int depth, int type, float gamma, const char *name)
{
	char path[1024], nm[32] = {0};
	int head[4] = { i->w, i->h, depth, type };
	fixpath(path, filename, sizeof path);
	FILE *f = fopen(path, "wb");
	if (!f)
		return;
	strncpy(nm, name, 31);
	fwrite("VFBC", 1, 4, f);
	fwrite(head, sizeof(int), 4, f);
	fwrite(&gamma, sizeof(float), 1, f);
	fwrite(nm, 1, 32, f);
	fwrite(i->px, sizeof(float), 4 * (size_t)i->w * i->h, f);
	fclose(f);
}

int LoadFromCache(int id, const char *filename, int *w, int *h, int *depth, float *gamma, int *type, char *name)
{
	char path[1024], magic[4], nm[32];
	int head[4];
	float g;
	fixpath(path, filename, sizeof path);
	FILE *f = fopen(path, "rb");
	if (!f)
		return 0;
	int ok = fread(magic, 1, 4, f) == 4 && !memcmp(magic, "VFBC", 4) && fread(head, sizeof(int), 4, f) == 4
		&& fread(&g, sizeof(float), 1, f) == 1 && fread(nm, 1, 32, f) == 32 && head[0] > 0 && head[1] > 0;
	if (ok) {
		Image *i = newimage(id, head[0], head[1]);
		ok = fread(i->px, sizeof(float), 4 * (size_t)i->w * i->h, f) == 4 * (size_t)i->w * i->h;
	}
	fclose(f);
	if (!ok)
		return 0;
	*w = head[0];
	*h = head[1];
	*depth = head[2];
	*type = head[3];
	*gamma = g;
	nm[31] = 0;
	copystr(name, nm, 32);
	return 1;
}

/* fromFilename: name is the file to load; otherwise the host's open dialog, answered by
 * VFBPLUS_OPEN_FILE, and title and fullPath are filled */
int LoadFromFile(int id, const char *filename, int *w, int *h, int *depth, float *gamma, char *name, char *fullPath, int fromFilename)
{
	char path[1024];
	const char *src = fromFilename ? name : getenv("VFBPLUS_OPEN_FILE");
	if (!src || !*src)
		return 0;
	fixpath(path, src, sizeof path);
	int iw, ih, n, hdr = stbi_is_hdr(path);
	stbi_ldr_to_hdr_gamma(2.2f); /* 8-bit files become linear floats; display gamma 2.2 restores them */
	float *data = stbi_loadf(path, &iw, &ih, &n, 4);
	if (!data)
		return 0;
	Image *i = newimage(id, iw, ih);
	memcpy(i->px, data, sizeof(float) * 4 * iw * ih);
	stbi_image_free(data);
	*w = iw;
	*h = ih;
	*depth = hdr ? 32 : 8;
	*gamma = hdr ? 1.0f : 2.2f;
	if (!fromFilename) {
		const char *slash = strrchr(path, '/');
		copystr(name, slash ? slash + 1 : path, 512);
	}
	if (fullPath)
		copystr(fullPath, path, 512);
	writecache(filename, i, *depth, 0, *gamma, "RGB");
	return 1;
}

/* the host's image open dialog, answered by VFBPLUS_OPEN_FILE */
int GetImageOpenFilename(char *sb, int *w, int *h)
{
	char path[1024];
	const char *s = getenv("VFBPLUS_OPEN_FILE");
	int n;
	if (!s || !*s)
		return 0;
	fixpath(path, s, sizeof path);
	copystr(sb, path, 512);
	if (!stbi_info(path, w, h, &n))
		*w = *h = 0;
	return 1;
}

static Image *produce(int id, const char *filename, int type, const char *name, int zdepth, int alpha);

/* VFBPLUS_CLIPBOARD_EMPTY=1: the clipboard holds no picture */
int AddFromClipboard(int id, const char *filename, int *w, int *h)
{
	const char *s = getenv("VFBPLUS_CLIPBOARD_EMPTY");
	if (s && atoi(s))
		return 0;
	Image *i = produce(id, filename, 0, "RGB", 0, 0);
	*w = i->w;
	*h = i->h;
	return 1;
}

/* the procedural stand-in for every host picture: a gradient (R = x/w, G = y/h, B = 0.5, alpha
 * ramp), or a depth ramp for zdepth; sized by the render output size and quick-render factor */
static Image *produce(int id, const char *filename, int type, const char *name, int zdepth, int alpha)
{
	int w, h;
	GetRenderOutputSize(&w, &h);
	w = w * quickFactor > 1 ? (int)(w * quickFactor) : 1;
	h = h * quickFactor > 1 ? (int)(h * quickFactor) : 1;
	Image *i = newimage(id, w, h);
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++) {
			float *p = i->px + 4 * ((size_t)y * w + x);
			if (zdepth) {
				p[0] = p[1] = p[2] = (float)y / h;
				p[3] = 1;
			} else {
				p[0] = (float)x / w;
				p[1] = (float)y / h;
				p[2] = 0.5f;
				p[3] = alpha ? (float)(x + y) / (w + h) : 1;
			}
		}
	writecache(filename, i, 32, type, zdepth ? 1.0f : 2.2f, name);
	return i;
}

void GetViewportImage(int id, const char *filename, int alpha, int *w, int *h)
{
	Image *i = produce(id, filename, 0, "RGB", 0, alpha);
	*w = i->w;
	*h = i->h;
}

void AddFromMXSBitmap(int id, const char *filename, int *w, int *h, float *gamma, float *par)
{
	Image *i = produce(id, filename, 0, "RGB", 0, 1);
	*w = i->w;
	*h = i->h;
	*gamma = 2.2f;
	*par = 1;
}

void InitLiveBuffer(int id, const char *filename, int *w, int *h, float *par)
{
	Image *i = produce(id, filename, 0, "RGB", 0, 1);
	*w = i->w;
	*h = i->h;
	*par = 1;
}

int GetNumActiveRenderElements(void) { return 2; }
unsigned GetRenderProgress(void) { return 100; }

int GetRenderElement(int index, int newId, const char *filename, char *name, int asCopy)
{
	if (index < 0 || index > 1)
		return 0;
	produce(newId, filename, 1, index ? "ZDepth" : "Diffuse", index, 0);
	copystr(name, index ? "ZDepth" : "Diffuse", 32);
	return index + 1;
}

/* VFBPLUS_BAKE_POLLS=n: the bake's elements appear only after n polls */
static int bakePolls;

int InitBakeBuffer(int id, const char *filename, int *w, int *h, float *par)
{
	const char *s = getenv("VFBPLUS_BAKE_POLLS");
	bakePolls = s ? atoi(s) : 0;
	InitLiveBuffer(id, filename, w, h, par);
	return 1;
}

int GetNumActiveBakeElements(void) { return 2; }
int AreBakeElementsAvailable(void) { return bakePolls-- <= 0; }

int GetBakeElement(int index, int newId, const char *filename, char *name, int asCopy, int *w, int *h)
{
	if (index < 0 || index > 1)
		return 0;
	Image *i = produce(newId, filename, 3, index ? "ZDepth" : "Diffuse", index, 0);
	copystr(name, index ? "ZDepth" : "Diffuse", 32);
	*w = i->w;
	*h = i->h;
	return index + 1;
}

/* ---- colour ---- */

static float **luts;
static int numLuts, *lutSizes;

int Create3DLUT(int size, float *values)
{
	size_t n = (size_t)(size + 1) * (size + 1) * (size + 1) * 3;
	luts = realloc(luts, sizeof(float *) * (numLuts + 1));
	lutSizes = realloc(lutSizes, sizeof(int) * (numLuts + 1));
	lutSizes[numLuts] = size;
	luts[numLuts] = malloc(sizeof(float) * n);
	memcpy(luts[numLuts], values, sizeof(float) * n);
	return ++numLuts;
}

void DeleteLUT(int id)
{
	if (id > 0 && id <= numLuts) {
		free(luts[id - 1]);
		luts[id - 1] = NULL;
	}
}

static int nextIcc, cmsCode;
static char cmsMsg[256];

/* a readable file with an ICC header ('acsp' at 36) and RGB data colour space ('RGB ' at 16) */
int CreateIccTransform(const char *filename, int intent, int bpc)
{
	char path[1024];
	unsigned char head[128];
	fixpath(path, filename, sizeof path);
	FILE *f = fopen(path, "rb");
	size_t n = f ? fread(head, 1, sizeof head, f) : 0;
	if (f)
		fclose(f);
	if (!f) {
		cmsCode = 1;
		copystr(cmsMsg, "The file cannot be opened.", sizeof cmsMsg);
	} else if (n < sizeof head || memcmp(head + 36, "acsp", 4)) {
		cmsCode = 11;
		copystr(cmsMsg, "The file is not an ICC profile.", sizeof cmsMsg);
	} else if (memcmp(head + 16, "RGB ", 4)) {
		cmsCode = 9;
		copystr(cmsMsg, "The profile's data colour space is not RGB.", sizeof cmsMsg);
	} else
		return ++nextIcc;
	return 0;
}

void DeleteIccTransform(int id) {}

void GetLastCmsError(int *code, char *msg, int len)
{
	*code = cmsCode;
	if (len > 0)
		copystr(msg, cmsMsg, len);
}

/* ---- depth of field, glare, histogram ---- */

static int zImage, rgbImage, zInvert, glareImage, glarePreset;

/* a 64x64 grey preview of the aperture: a polygon of `sides` blades turned by angle (degrees),
 * rounded towards a circle by roundness, brighter towards the rim by border */
void CreateDoFAperture(int sides, float angle, float roundness, float border, uint8_t *bgr, int stride)
{
	double seg = 2 * M_PI / sides, a = angle * M_PI / 180;
	for (int y = 0; y < 64; y++)
		for (int x = 0; x < 64; x++) {
			double dx = (x - 31.5) / 30, dy = (y - 31.5) / 30, r = sqrt(dx * dx + dy * dy);
			double t = fmod(atan2(dy, dx) - a + 8 * M_PI, seg) - seg / 2;
			double edge = cos(seg / 2) / cos(t);
			edge = edge + (1 - edge) * roundness;
			uint8_t v = r <= edge ? (uint8_t)(255 * (1 - border + border * r / edge)) : 0;
			uint8_t *p = bgr + y * stride + 3 * x;
			p[0] = p[1] = p[2] = v;
		}
}

void SetDoFZSource(int z, int rgb, int invert)
{
	zImage = z;
	rgbImage = rgb;
	zInvert = invert;
}

/* the first channel of the depth source at x,y */
float GetDepthAtPoint(int x, int y)
{
	Image *i = zImage ? find(zImage) : NULL;
	if (!i || x < 0 || y < 0 || x >= i->w || y >= i->h)
		return 0;
	return i->px[4 * ((size_t)y * i->w + x)];
}

void SetGlareImage(int id) { glareImage = id; }
void SetGlarePreset(int id) { glarePreset = id; }

/* source: 32-bit BGRA rows (width = stride / 4); draws the R, G and B histograms over each other
 * into the 24-bit destination, bins across, counts up */
int UpdateHistogram(uint8_t *src, int srcStride, int srcHeight, uint8_t *dst, int dstStride, int dstHeight)
{
	unsigned count[3][256] = {{0}}, top = 1;
	int w = srcStride / 4, dw = dstStride / 3 < 256 ? dstStride / 3 : 256;
	for (int y = 0; y < srcHeight; y++)
		for (int x = 0; x < w; x++)
			for (int c = 0; c < 3; c++)
				count[c][src[y * srcStride + 4 * x + c]]++;
	for (int c = 0; c < 3; c++)
		for (int b = 0; b < 256; b++)
			if (count[c][b] > top)
				top = count[c][b];
	for (int y = 0; y < dstHeight; y++)
		for (int x = 0; x < dw; x++)
			for (int c = 0; c < 3; c++)
				dst[y * dstStride + 3 * x + c] = (double)count[c][x] * dstHeight / top > dstHeight - 1 - y ? 255 : 0;
	return 1;
}

/* ---- processing for display and saving ---- */

enum { PRC_CURVES = 1, PRC_LUTLOG = 2, PRC_SRGB = 4, PRC_MATRIX = 256, PRC_LUTREVERSE = 512,
	CH_CLAMPED = 4096, CH_OPAQUE = 8192, CH_RGB = 16384, CH_RED = 32768, CH_RED_INT = 65536,
	CH_GREEN = 131072, CH_GREEN_INT = 262144, CH_BLUE = 524288, CH_BLUE_INT = 1048576, CH_ALPHA_INT = 2097152 };

static float *curves[4]; /* master, red, green, blue */
static int curveLen[4];

void SetCurveTable(int index, const float *values, int count)
{
	if (index < 0 || index > 3)
		return;
	curves[index] = realloc(curves[index], sizeof(float) * count);
	memcpy(curves[index], values, sizeof(float) * count);
	curveLen[index] = count;
}

void FreeImage(int id)
{
	for (Image **p = &images; *p; p = &(*p)->next)
		if ((*p)->id == id) {
			Image *i = *p;
			*p = i->next;
			free(i->px);
			free(i);
			return;
		}
}

/* the renderer's live buffer is final: its cache file was written when it was made */
void CloseLiveBuffer(int id) {}

/* the buffer of id, read back from its cache file when it was unloaded */
static Image *ensure(int id, const char *cacheFile)
{
	int w, h, depth, type;
	float gamma;
	char name[32];
	if (!find(id) && cacheFile)
		LoadFromCache(id, cacheFile, &w, &h, &depth, &gamma, &type, name);
	return find(id);
}

static float curve(int t, float v)
{
	if (!curves[t])
		return v;
	v = v < 0 ? 0 : v > 1 ? 1 : v;
	return curves[t][(int)(v * (curveLen[t] - 1) + 0.5f)];
}

/* trilinear lookup of in[0..2] (0..1) in a (size+1)^3 table, red fastest */
static void lut3d(int id, const float *in, float *out)
{
	float *t = luts[id - 1], f[3];
	int n = lutSizes[id - 1], s = n + 1, i[3];
	for (int c = 0; c < 3; c++) {
		float x = (in[c] < 0 ? 0 : in[c] > 1 ? 1 : in[c]) * (n - 1);
		i[c] = (int)x;
		f[c] = x - i[c];
	}
	for (int c = 0; c < 3; c++) {
		float v = 0;
		for (int k = 0; k < 8; k++) {
			int dr = k & 1, dg = (k >> 1) & 1, db = k >> 2;
			float w = (dr ? f[0] : 1 - f[0]) * (dg ? f[1] : 1 - f[1]) * (db ? f[2] : 1 - f[2]);
			v += w * t[(((i[2] + db) * s + i[1] + dg) * s + i[0] + dr) * 3 + c];
		}
		out[c] = v;
	}
}

static float srgb(float v)
{
	return v <= 0.0031308f ? 12.92f * v : 1.055f * powf(v, 1 / 2.4f) - 0.055f;
}

static uint8_t byte(float v)
{
	return v <= 0 ? 0 : v >= 1 ? 255 : (uint8_t)(v * 255 + 0.5f);
}

typedef void (*Progress)(int stage, float progress);

/* Processes buffer id (read back from cacheFile if unloaded) into the w x h 8-bit BGRA rows at
 * bgra: the 7-float colour matrix (gains and cross terms per channel, then the offset), gamma or
 * sRGB, contrast around mid grey, the curves, the 3-D LUT lutId (log input, weight, before the
 * curves when reversed), then the display channel. ICC (iccId) and the image engine's filters
 * (values[4..]: DoF, denoise and glare strengths first) take their parameters and pass the
 * pixels through; each active filter stage reports its progress.
 * values: contrast, gamma, LUT weight, ICC weight, DoF, denoise, glare, ... */
int ProcessImage(int id, const char *cacheFile, int flags, const float *m, int lutId, int iccId,
	const float *values, int count, Progress progress, uint8_t *bgra, int stride, int w, int h)
{
	Image *img = ensure(id, cacheFile);
	if (!img)
		return 0;
	float contrast = values[0], gamma = values[1] > 0 ? values[1] : 1, weight = values[2];
	int lut = lutId > 0 && lutId <= numLuts && luts[lutId - 1] && weight > 0;
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++) {
			uint8_t *d = bgra + (size_t)y * stride + 4 * x;
			if (x >= img->w || y >= img->h) {
				d[0] = d[1] = d[2] = d[3] = 0;
				continue;
			}
			const float *p = img->px + 4 * ((size_t)y * img->w + x);
			float v[3] = { p[0], p[1], p[2] }, lin[3], o[3];
			if (flags & PRC_MATRIX) {
				v[0] = m[0] * p[0] + m[3] * p[1] + m[5] * p[2] + m[6];
				v[1] = m[1] * p[0] + m[2] * p[1] + m[5] * p[2] + m[6];
				v[2] = m[1] * p[0] + m[3] * p[1] + m[4] * p[2] + m[6];
			}
			for (int c = 0; c < 3; c++) {
				lin[c] = v[c];
				v[c] = v[c] <= 0 ? 0 : (flags & PRC_SRGB) ? srgb(v[c]) : powf(v[c], 1 / gamma);
				v[c] = (v[c] - 0.5f) * contrast + 0.5f;
			}
			for (int pass = 0; pass < 2; pass++) {
				if (pass == !!(flags & PRC_LUTREVERSE) && (flags & PRC_CURVES))
					for (int c = 0; c < 3; c++)
						v[c] = curve(c + 1, curve(0, v[c]));
				if (pass == !(flags & PRC_LUTREVERSE) && lut) {
					float in[3];
					for (int c = 0; c < 3; c++) /* log input: the Cineon encoding of the linear value */
						in[c] = (flags & PRC_LUTLOG) ? (log10f(lin[c] > 1e-4f ? lin[c] : 1e-4f) * 300 + 685) / 1023 : v[c];
					lut3d(lutId, in, o);
					for (int c = 0; c < 3; c++)
						v[c] += (o[c] - v[c]) * weight;
				}
			}
			float a = p[3];
			if ((flags & CH_CLAMPED) && (v[0] > 1 || v[1] > 1 || v[2] > 1)) {
				v[0] = clamped[0] / 255.0f;
				v[1] = clamped[1] / 255.0f;
				v[2] = clamped[2] / 255.0f;
			}
			if (flags & (CH_RED | CH_GREEN | CH_BLUE))
				for (int c = 0; c < 3; c++)
					if (!(flags & (CH_RED << 2 * c)))
						v[c] = 0;
			for (int c = 0; c < 3; c++)
				if (flags & (CH_RED_INT << 2 * c)) {
					float g = v[c];
					v[0] = v[1] = v[2] = g;
				}
			if (flags & CH_ALPHA_INT)
				v[0] = v[1] = v[2] = a;
			d[0] = byte(v[2]);
			d[1] = byte(v[1]);
			d[2] = byte(v[0]);
			d[3] = (flags & CH_RGB) ? byte(a) : 255;
		}
	for (int s = 0; s < 3 && progress; s++)
		if (4 + s < count && values[4 + s] > 0)
			progress(s, 1.0f);
	(void)iccId;
	return 1;
}

/* Writes filename by its extension: .hdr the float pixels of id, .png/.bmp/.tga/.jpg the w x h
 * processed BGRA rows. 0 on failure or an unknown extension. */
int SaveImageFile(int id, const char *cacheFile, const char *filename, const uint8_t *bgra, int stride, int w, int h)
{
	char path[1024];
	fixpath(path, filename, sizeof path);
	const char *dot = strrchr(path, '.');
	const char *ext = dot ? dot + 1 : "";
	if (!strcasecmp(ext, "hdr")) {
		Image *i = ensure(id, cacheFile);
		return i && stbi_write_hdr(path, i->w, i->h, 4, i->px);
	}
	uint8_t *rgba = malloc((size_t)w * h * 4);
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++) {
			const uint8_t *s = bgra + (size_t)y * stride + 4 * x;
			uint8_t *d = rgba + 4 * ((size_t)y * w + x);
			d[0] = s[2];
			d[1] = s[1];
			d[2] = s[0];
			d[3] = s[3];
		}
	int ok = 0;
	if (!strcasecmp(ext, "png"))
		ok = stbi_write_png(path, w, h, 4, rgba, w * 4);
	else if (!strcasecmp(ext, "bmp"))
		ok = stbi_write_bmp(path, w, h, 4, rgba);
	else if (!strcasecmp(ext, "tga"))
		ok = stbi_write_tga(path, w, h, 4, rgba);
	else if (!strcasecmp(ext, "jpg") || !strcasecmp(ext, "jpeg"))
		ok = stbi_write_jpg(path, w, h, 4, rgba, 95);
	free(rgba);
	return ok;
}
