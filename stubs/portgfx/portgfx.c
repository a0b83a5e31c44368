/* Stands in for the port's native library portgfx: one game controller that the host plugs in,
 * the keyboard and cursor of the OS, the controller icons, and the renderer's settings, kept in a
 * plain text file. Each call that changes something adds a line to a log, which the host reads
 * with PortHostLog. The PortHost calls are the host's own and not part of the library. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SETTINGS 6

static int s_plugged, s_buttons, s_generation, s_capture, s_snap, s_cursor_x, s_cursor_y;
static float s_axes[4];
static unsigned char s_down[512];
static char *s_log;
static size_t s_log_len;

static const char *const s_setting_names[SETTINGS] = {
    "upscaling", "sharpness", "hdr", "anisotropic", "shadows", "float_targets" };
static const int s_setting_max[SETTINGS] = { 1, 8, 1, 1, 1, 1 };
static const int s_setting_default[SETTINGS] = { 1, 4, 0, 1, 0, 0 };

static void log_line(const char *format, ...)
{
    va_list ap, again;
    va_start(ap, format);
    va_copy(again, ap);
    int n = vsnprintf(NULL, 0, format, ap);
    va_end(ap);
    s_log = realloc(s_log, s_log_len + n + 2);
    vsnprintf(s_log + s_log_len, n + 1, format, again);
    va_end(again);
    s_log_len += n;
    s_log[s_log_len++] = '\n';
    s_log[s_log_len] = 0;
}

int PortPadRead(float *axes)
{
    if (!s_plugged) return -1;
    memcpy(axes, s_axes, sizeof s_axes);
    axes[4] = axes[5] = 0.0f;
    return s_buttons;
}

void PortPadCapture(int on)
{
    s_capture = on != 0;
    log_line("capture %s", s_capture ? "on" : "off");
}

void PortPadSnap(int on)
{
    s_snap = on != 0;
    log_line("snap %s", s_snap ? "on" : "off");
}

/* The key that a Unity KeyCode number stands for on the keyboard, or NULL. */
static const char *key_name(int code, char *buf)
{
    static const struct { int code; const char *name; } named[] = {
        { 8, "Backspace" }, { 9, "Tab" }, { 13, "Return" }, { 27, "Escape" }, { 32, "Space" },
        { 266, "KeypadPeriod" }, { 267, "KeypadDivide" }, { 268, "KeypadMultiply" },
        { 269, "KeypadMinus" }, { 270, "KeypadPlus" }, { 271, "KeypadEnter" }, { 272, "KeypadEquals" },
        { 273, "Up" }, { 274, "Down" }, { 275, "Right" }, { 276, "Left" },
        { 303, "RightShift" }, { 304, "LeftShift" }, { 305, "RightControl" }, { 306, "LeftControl" },
        { 307, "RightAlt" }, { 308, "LeftAlt" }, { 309, "RightCommand" }, { 310, "LeftCommand" },
    };
    for (size_t i = 0; i < sizeof named / sizeof named[0]; i++)
        if (named[i].code == code) return named[i].name;
    if ((code >= 'a' && code <= 'z') || (code >= '0' && code <= '9'))
        sprintf(buf, "%c", code >= 'a' ? code - 'a' + 'A' : code);
    else if (code >= 256 && code <= 265)
        sprintf(buf, "Keypad%d", code - 256);
    else if (code >= 282 && code <= 296)
        sprintf(buf, "F%d", code - 281);
    else
        return NULL;
    return buf;
}

int PortPadKey(int unityKeyCode, int down)
{
    char buf[16];
    const char *name = key_name(unityKeyCode, buf);
    if (!name) return 0;
    down = down != 0;
    if (s_down[unityKeyCode] != down) log_line("key %s %s", name, down ? "down" : "up");
    s_down[unityKeyCode] = down;
    return 1;
}

/* x and y from the top left, kept on the screen. */
void PortPadWarp(int x, int y, int width, int height)
{
    s_cursor_x = x < 0 ? 0 : x >= width ? width - 1 : x;
    s_cursor_y = y < 0 ? 0 : y >= height ? height - 1 : y;
    log_line("warp %d %d", s_cursor_x, s_cursor_y);
}

int PortPadGlyphs(void)
{
    return s_generation;
}

/* A disc of the glyph's own colour on a clear square, as RGBA bytes. */
int PortPadGlyph(int glyph, int size, unsigned char *pixels)
{
    if (glyph < 0 || glyph > 18 || size <= 0) return 0;
    float c = (size - 1) / 2.0f;
    for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            unsigned char *p = pixels + 4 * (y * size + x);
            int inside = (x - c) * (x - c) + (y - c) * (y - c) <= c * c;
            p[0] = 60 + glyph * 10;
            p[1] = 240 - glyph * 12;
            p[2] = glyph * 97 % 256;
            p[3] = inside ? 255 : 0;
        }
    return 1;
}

void PortGfxFail(const char *message)
{
    log_line("fail %s", message);
}

static const char *settings_path(void)
{
    const char *path = getenv("PORTGFX_SETTINGS");
    return path && *path ? path : "portgfx.settings";
}

static void load_settings(int *values)
{
    memcpy(values, s_setting_default, sizeof s_setting_default);
    FILE *f = fopen(settings_path(), "r");
    if (!f) return;
    char name[64];
    int value;
    while (fscanf(f, "%63s %d", name, &value) == 2)
        for (int i = 0; i < SETTINGS; i++)
            if (!strcmp(name, s_setting_names[i]) && value >= 0 && value <= s_setting_max[i]) values[i] = value;
    fclose(f);
}

int PortGfxGet(int id)
{
    int values[SETTINGS];
    if (id < 0 || id >= SETTINGS) return 0;
    load_settings(values);
    return values[id];
}

int PortGfxSet(int id, int value)
{
    int values[SETTINGS];
    if (id < 0 || id >= SETTINGS || value < 0 || value > s_setting_max[id]) return 0;
    load_settings(values);
    values[id] = value;
    FILE *f = fopen(settings_path(), "w");
    if (!f) return 0;
    for (int i = 0; i < SETTINGS; i++) fprintf(f, "%s %d\n", s_setting_names[i], values[i]);
    if (fclose(f) != 0) return 0;
    log_line("set %s %d", s_setting_names[id], value);
    return 1;
}

int PortGfxPixelScale(void)
{
    const char *scale = getenv("PORTGFX_PIXEL_SCALE");
    return scale && *scale ? atoi(scale) : 2;
}

/* The host's side. A controller plugged in after none brings a new generation of icons. */
void PortHostPad(int buttons, float lx, float ly, float rx, float ry)
{
    if (!s_plugged) s_generation++;
    s_plugged = 1;
    s_buttons = buttons;
    s_axes[0] = lx; s_axes[1] = ly; s_axes[2] = rx; s_axes[3] = ry;
}

void PortHostUnplug(void)
{
    s_plugged = 0;
    s_buttons = 0;
}

void PortHostMouse(int x, int y)
{
    s_cursor_x = x;
    s_cursor_y = y;
}

void PortHostCursor(int *x, int *y)
{
    *x = s_cursor_x;
    *y = s_cursor_y;
}

/* The log since the last call, which the caller frees. */
char *PortHostLog(void)
{
    char *out = strdup(s_log ? s_log : "");
    free(s_log);
    s_log = NULL;
    s_log_len = 0;
    return out;
}
