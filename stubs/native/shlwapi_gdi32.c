/*
 * Stand-in for the three Windows functions that EvvaTo.BRANELORFilenameEdit calls from shlwapi.dll
 * and gdi32.dll, which Mono on Linux lacks: PathCompactPath, SelectObject and DeleteObject.
 * EvvaTo.dll.config maps them here (libshlwapi_gdi32.so, built by EvvaTo/EvvaTo.csproj).
 * Under Mono, Graphics.GetHdc() hands out the libgdiplus GpGraphics and Font.ToHfont() the Font's
 * own libgdiplus GpFont, which the Font frees itself. SelectObject remembers the font selected into
 * each DC; PathCompactPath measures candidate texts in that font with libgdiplus (GdipMeasureString
 * on a private 1x1 bitmap) and keeps the first that fits the given width in pixels: the full path,
 * else the directory cut short + "..." + the file name, else the file name cut short + "...".
 * DeleteObject frees nothing, as the handle belongs to the Font. Strings arrive as UTF-8 (Mono's
 * CharSet.Auto on Linux).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { float X, Y, Width, Height; } RectF;
extern int GdipCreateBitmapFromScan0(int, int, int, int, void *, void **);
extern int GdipGetImageGraphicsContext(void *, void **);
extern int GdipMeasureString(void *, const unsigned short *, int, void *, const RectF *, void *,
                             RectF *, int *, int *);

#define MAX_DC 16
static struct { void *hdc, *font; } selected[MAX_DC];

void *SelectObject(void *hdc, void *obj) {
    int i, free_slot = -1;
    for (i = 0; i < MAX_DC; i++) {
        if (selected[i].hdc == hdc) {
            void *old = selected[i].font;
            selected[i].font = obj;
            if (!obj) selected[i].hdc = NULL;
            return old;
        }
        if (!selected[i].hdc && free_slot < 0) free_slot = i;
    }
    if (obj && free_slot >= 0) {
        selected[free_slot].hdc = hdc;
        selected[free_slot].font = obj;
    }
    return NULL;
}

int DeleteObject(void *obj) {
    return obj != NULL;
}

/* Width in pixels of the UTF-8 text s[0..n) in font. */
static float measure(void *font, const char *s, int n) {
    static void *graphics;
    unsigned short *w = malloc((n + 1) * 2 * sizeof *w);
    int len = 0, i = 0;
    RectF layout = {0, 0, 0, 0}, box = {0, 0, 0, 0};
    if (!graphics) {
        void *bitmap;
        GdipCreateBitmapFromScan0(1, 1, 0, 0x26200A /* 32bpp ARGB */, NULL, &bitmap);
        GdipGetImageGraphicsContext(bitmap, &graphics);
    }
    while (i < n) { /* UTF-8 to UTF-16 */
        unsigned char c = s[i];
        unsigned cp = c, extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) cp = c & (0x3F >> extra);
        for (i++; extra-- && i < n; i++) cp = cp << 6 | (s[i] & 0x3F);
        if (cp >= 0x10000) {
            w[len++] = 0xD800 | ((cp - 0x10000) >> 10);
            cp = 0xDC00 | (cp & 0x3FF);
        }
        w[len++] = cp;
    }
    GdipMeasureString(graphics, w, len, font, &layout, NULL, &box, NULL, NULL);
    free(w);
    return box.Width;
}

/* Start of the UTF-8 character before position n. */
static int previous(const char *s, int n) {
    for (n--; n > 0 && (s[n] & 0xC0) == 0x80; n--) ;
    return n;
}

/* The result fits when it is no longer than the caller's path (its buffer) and no wider than dx. */
static int fits(void *font, const char *s, int len, unsigned dx) {
    return (int)strlen(s) <= len && measure(font, s, strlen(s)) <= dx;
}

int PathCompactPath(void *hdc, char *path, unsigned dx) {
    void *font = NULL;
    int i, len = strlen(path), name, cut, keep;
    char *out;
    for (i = 0; i < MAX_DC; i++)
        if (selected[i].hdc == hdc) font = selected[i].font;
    if (!font) return 0;
    if (measure(font, path, len) <= dx) return 1;
    for (name = len; name > 0 && path[name - 1] != '/' && path[name - 1] != '\\'; name--) ;
    cut = name > 0 ? name - 1 : 0; /* the separator before the file name */
    out = malloc(len + 4);
    keep = cut;
    do { /* directory cut short */
        keep = keep > 0 ? previous(path, keep) : 0;
        sprintf(out, "%.*s...%s", keep, path, path + cut);
    } while (keep > 0 && !fits(font, out, len, dx));
    for (keep = len - name; keep > 0 && !fits(font, out, len, dx); ) { /* file name cut short */
        keep = previous(path + name, keep);
        sprintf(out, "%.*s...", keep, path + name);
    }
    out[len] = '\0';
    strcpy(path, out);
    free(out);
    return 1;
}
