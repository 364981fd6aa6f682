/* Stand-in for the product's native config store ConfigurationObserverLib.dll, with the exports that WeldeLio's
 * HostHelper/HostHelper/ConfigObserverLibNative.cs declares and the encodings it marshals (ids: narrow UTF-8;
 * string values: UTF-16; callback ids: narrow). The properties live in a plain text file, path from the
 * environment variable CONFIG_OBSERVER_STORE (default $HOME/.ConfigurationObserverLib.txt), one property a line:
 *   Name=value            int (decimal), bool (true/false) or string (UTF-8)
 *   Name[]=element        one line per element of a string list; a bare "Name[]" line is an empty list
 * The file is read on every get (so a user may seed or edit it) and rewritten on every set; every set calls the
 * observer's callback with the id that was set. Built by WeldeLio.csproj with gcc into a shared object named
 * ConfigurationObserverLib.dll one folder above WeldeLio.exe, where the import "../ConfigurationObserverLib.dll"
 * finds it under Mono. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*col_callback)(const char **ids, int count);
typedef struct { col_callback cb; char path[4096]; } col_context;
typedef struct { char **lines; int count; } col_lines;

enum { COL_OK = 0, COL_NOT_FOUND = 1, COL_BAD_VALUE = 2, COL_IO_ERROR = 3, COL_UNAVAILABLE = 4 };

static col_lines load(const col_context *ctx)
{
    col_lines l = { NULL, 0 };
    FILE *f = fopen(ctx->path, "r");
    char buf[65536];
    if (!f) return l;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        l.lines = realloc(l.lines, sizeof(char *) * (l.count + 1));
        l.lines[l.count++] = strdup(buf);
    }
    fclose(f);
    return l;
}

static void release(col_lines *l)
{
    for (int i = 0; i < l->count; i++) free(l->lines[i]);
    free(l->lines);
}

/* 1: "id=...", 2: "id[]=..." or "id[]", 0: another property. *value points after the '='. */
static int match(const char *line, const char *id, const char **value)
{
    size_t n = strlen(id);
    if (strncmp(line, id, n) != 0) return 0;
    if (line[n] == '=') { *value = line + n + 1; return 1; }
    if (strncmp(line + n, "[]", 2) == 0 && (line[n + 2] == '=' || line[n + 2] == 0)) {
        *value = line[n + 2] ? line + n + 3 : NULL;
        return 2;
    }
    return 0;
}

static char *find_scalar(const col_lines *l, const char *id)
{
    const char *v;
    for (int i = 0; i < l->count; i++)
        if (match(l->lines[i], id, &v) == 1) return (char *)v;
    return NULL;
}

static size_t utf16_len(const uint16_t *s) { size_t n = 0; while (s[n]) n++; return n; }

/* UTF-8 -> UTF-16 into out (room for 2*strlen+1 units); returns units written, without the terminator. */
static size_t to_utf16(const char *s, uint16_t *out)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? (0x3F >> extra) : 0x7F;
        while (extra-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 | (c >> 10); out[n++] = 0xDC00 | (c & 0x3FF); }
        else out[n++] = (uint16_t)c;
    }
    out[n] = 0;
    return n;
}

/* UTF-16 -> newly allocated UTF-8. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = utf16_len(s);
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

/* Replaces every line of |id| with |count| new lines (list: "id[]=v"; scalar: "id=v"), writes the file and
 * calls the observer back. */
static int store(const col_context *ctx, const char *id, const char **values, int count, int is_list)
{
    col_lines l = load(ctx);
    char tmp[4200];
    const char *v;
    snprintf(tmp, sizeof tmp, "%s.tmp", ctx->path);
    FILE *f = fopen(tmp, "w");
    if (!f) { release(&l); return COL_IO_ERROR; }
    for (int i = 0; i < l.count; i++)
        if (!match(l.lines[i], id, &v)) fprintf(f, "%s\n", l.lines[i]);
    if (is_list && count == 0) fprintf(f, "%s[]\n", id);
    for (int i = 0; i < count; i++) fprintf(f, is_list ? "%s[]=%s\n" : "%s=%s\n", id, values[i]);
    release(&l);
    if (fclose(f) != 0 || rename(tmp, ctx->path) != 0) return COL_IO_ERROR;
    if (ctx->cb) ctx->cb(&id, 1);
    return COL_OK;
}

void *InitialiseConfigurationObserver(col_callback cb)
{
    col_context *ctx = calloc(1, sizeof *ctx);
    const char *path = getenv("CONFIG_OBSERVER_STORE"), *home = getenv("HOME");
    ctx->cb = cb;
    if (path && *path) snprintf(ctx->path, sizeof ctx->path, "%s", path);
    else snprintf(ctx->path, sizeof ctx->path, "%s/.ConfigurationObserverLib.txt", home ? home : ".");
    return ctx;
}

void FreeConfigurationObserver(void *ctx) { free(ctx); }

void COL_FreeAllocatedMemory(void *memory) { free(memory); }

int COL_GetIntConfig(void *ctx, const char *id, int *value)
{
    col_lines l = load(ctx);
    char *v = find_scalar(&l, id), *end;
    int ret = v ? COL_BAD_VALUE : COL_NOT_FOUND;
    if (v && *v) { long n = strtol(v, &end, 10); if (!*end) { *value = (int)n; ret = COL_OK; } }
    release(&l);
    return ret;
}

int COL_GetBoolConfig(void *ctx, const char *id, int *value_as_int)
{
    col_lines l = load(ctx);
    char *v = find_scalar(&l, id);
    int ret = v ? COL_BAD_VALUE : COL_NOT_FOUND;
    if (v && (!strcmp(v, "true") || !strcmp(v, "1"))) { *value_as_int = 1; ret = COL_OK; }
    if (v && (!strcmp(v, "false") || !strcmp(v, "0"))) { *value_as_int = 0; ret = COL_OK; }
    release(&l);
    return ret;
}

int COL_GetStringConfig(void *ctx, const char *id, uint16_t **value, void **memory)
{
    col_lines l = load(ctx);
    char *v = find_scalar(&l, id);
    int ret = COL_NOT_FOUND;
    if (v) {
        *value = *memory = malloc(sizeof(uint16_t) * (2 * strlen(v) + 1));
        to_utf16(v, *value);
        ret = COL_OK;
    }
    release(&l);
    return ret;
}

int COL_GetStringListConfig(void *ctx, const char *id, uint16_t ***value, int *list_length, void **memory)
{
    col_lines l = load(ctx);
    const char *v;
    int n = 0, found = 0;
    size_t units = 0;
    for (int i = 0; i < l.count; i++)
        if (match(l.lines[i], id, &v) == 2) { found = 1; if (v) { n++; units += 2 * strlen(v) + 1; } }
    if (found) {
        /* One block: the n pointers, then the strings they point at. */
        uint16_t **ptrs = malloc(sizeof(uint16_t *) * (n + 1) + sizeof(uint16_t) * (units + 1));
        uint16_t *s = (uint16_t *)(ptrs + n + 1);
        int k = 0;
        for (int i = 0; i < l.count; i++)
            if (match(l.lines[i], id, &v) == 2 && v) { ptrs[k++] = s; s += to_utf16(v, s) + 1; }
        *value = ptrs;
        *memory = ptrs;
        *list_length = n;
    }
    release(&l);
    return found ? COL_OK : COL_NOT_FOUND;
}

int COL_SetIntConfig(void *ctx, const char *id, int value)
{
    char buf[16];
    const char *v = buf;
    snprintf(buf, sizeof buf, "%d", value);
    return store(ctx, id, &v, 1, 0);
}

int COL_SetBoolConfig(void *ctx, const char *id, int value_as_int)
{
    const char *v = value_as_int ? "true" : "false";
    return store(ctx, id, &v, 1, 0);
}

int COL_SetStringConfig(void *ctx, const char *id, const uint16_t *value)
{
    char *v = to_utf8(value);
    int ret = store(ctx, id, (const char **)&v, 1, 0);
    free(v);
    return ret;
}

int COL_SetStringListConfig(void *ctx, const char *id, const uint16_t **value, int list_length)
{
    char **v = malloc(sizeof(char *) * (list_length + 1));
    for (int i = 0; i < list_length; i++) v[i] = to_utf8(value[i]);
    int ret = store(ctx, id, (const char **)v, list_length, 1);
    for (int i = 0; i < list_length; i++) free(v[i]);
    free(v);
    return ret;
}

/* Whether SureClick (Bralara) is enabled depends on the product's licence and activation, which this machine
 * does not have: it answers "not enabled", as every licence stand-in refuses. */
int COL_IsBralaraEnabled(void *ctx, int ignore_template_as_int, int *value_as_int)
{
    *value_as_int = 0;
    return COL_OK;
}

/* Started by the Secure Browser: the parent process is the Secure Browser (process name "brchrome"). */
int COL_HelperStartedBySecureBrowser(void *ctx, int *value_as_int)
{
    char path[64], name[256] = "";
    snprintf(path, sizeof path, "/proc/%d/comm", (int)getppid());
    FILE *f = fopen(path, "r");
    if (!f) return COL_IO_ERROR;
    if (fgets(name, sizeof name, f)) name[strcspn(name, "\n")] = 0;
    fclose(f);
    *value_as_int = strcmp(name, "brchrome") == 0;
    return COL_OK;
}

/* The threat-cloud query parameters are signed with the device's registration, which is not on this machine. */
int COL_GenerateThreatCloudAuthQueryParams(void *ctx, uint16_t **value, void **memory)
{
    return COL_UNAVAILABLE;
}
