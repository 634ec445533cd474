/*
 * Stand-in for the native library Bridge_Win64 behind WelmeTor.UnityApp.Bridge.BridgeNative: it reads an exported
 * Bridge folder and hands Bridge.cs what the real library hands it:
 *   materials.json   the materials (an array of {id, name, rawJson, standardJson})   -> ReadMaterialsJSON
 *   properties.json  the element properties (an array; "[]" when the file is absent)  -> ReadPropertiesJSON
 *   geometry.bin     the binary geometry that Bridge.ReadGeometry parses               -> ReadGeometryPath/Size
 *   textures         by the name a material gives: <folder>/<name>, else <folder>/textures/<file name>
 *                                                                                     -> ReadTextureSize/ReadTexture
 * Open answers -1 (and logs an error) for a folder without materials.json. Built by the WelmeTor.UnityApp.Bridge
 * project with the C compiler into libBridge_Win64.so, which Mono loads for [DllImport("Bridge_Win64")].
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*log_func)(const char *message);

#define MAX_HANDLES 64

static log_func log_info, log_warn, log_error;
static char *folders[MAX_HANDLES];
static char *last_strings[MAX_HANDLES];

static void say(log_func f, const char *format, const char *arg)
{
    char message[4096];
    if (!f) return;
    snprintf(message, sizeof message, format, arg);
    f(message);
}

static char *join(const char *folder, const char *name)
{
    size_t n = strlen(folder) + strlen(name) + 2;
    char *path = malloc(n);
    snprintf(path, n, "%s/%s", folder, name);
    return path;
}

static char *read_file(const char *path, int64_t *size)
{
    FILE *f = fopen(path, "rb");
    char *data;
    long n;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc((size_t)n + 1);
    if (fread(data, 1, (size_t)n, f) != (size_t)n) { free(data); fclose(f); return NULL; }
    data[n] = 0;
    fclose(f);
    if (size) *size = n;
    return data;
}

static int valid(int32_t handle)
{
    return handle >= 0 && handle < MAX_HANDLES && folders[handle];
}

/* The handle's last answered string stays alive until the next one (or Close). */
static const char *keep(int32_t handle, char *s)
{
    free(last_strings[handle]);
    last_strings[handle] = s;
    return s;
}

void SetLogFunc(log_func f) { log_info = f; }
void SetLogWarnFunc(log_func f) { log_warn = f; }
void SetLogErrorFunc(log_func f) { log_error = f; }

int32_t Open(const char *path)
{
    char *materials = join(path, "materials.json");
    FILE *f = fopen(materials, "rb");
    int32_t i;
    free(materials);
    if (!f) { say(log_error, "Open: %s holds no materials.json", path); return -1; }
    fclose(f);
    for (i = 0; i < MAX_HANDLES; i++)
    {
        if (!folders[i]) { folders[i] = strdup(path); say(log_info, "Open: %s", path); return i; }
    }
    say(log_error, "Open: too many open folders (%s)", path);
    return -1;
}

void Close(int32_t handle)
{
    if (!valid(handle)) return;
    free(folders[handle]);
    folders[handle] = NULL;
    free(last_strings[handle]);
    last_strings[handle] = NULL;
}

static const char *read_json(int32_t handle, const char *name, const char *fallback)
{
    char *path, *data;
    if (!valid(handle)) return fallback;
    path = join(folders[handle], name);
    data = read_file(path, NULL);
    free(path);
    if (!data) { say(log_warn, "%s is absent", name); return keep(handle, strdup(fallback)); }
    return keep(handle, data);
}

const char *ReadMaterialsJSON(int32_t handle) { return read_json(handle, "materials.json", "[]"); }
const char *ReadPropertiesJSON(int32_t handle) { return read_json(handle, "properties.json", "[]"); }

const char *ReadGeometryPath(int32_t handle)
{
    if (!valid(handle)) return "";
    return keep(handle, join(folders[handle], "geometry.bin"));
}

int64_t ReadGeometrySize(int32_t handle)
{
    int64_t size = 0;
    char *path, *data;
    if (!valid(handle)) return 0;
    path = join(folders[handle], "geometry.bin");
    data = read_file(path, &size);
    free(path);
    free(data);
    return data ? size : 0;
}

static char *read_texture(int32_t handle, const char *name, int64_t *size)
{
    const char *slash = strrchr(name, '/'), *backslash = strrchr(name, '\\');
    const char *base = slash > backslash ? slash + 1 : backslash ? backslash + 1 : name;
    char *path = join(folders[handle], name), *in_textures, *data = read_file(path, size);
    free(path);
    if (data) return data;
    in_textures = malloc(strlen(base) + 10);
    sprintf(in_textures, "textures/%s", base);
    path = join(folders[handle], in_textures);
    data = read_file(path, size);
    free(path);
    free(in_textures);
    if (!data) say(log_warn, "texture %s is absent", name);
    return data;
}

int64_t ReadTextureSize(int32_t handle, const char *name)
{
    int64_t size = 0;
    char *data;
    if (!valid(handle)) return 0;
    data = read_texture(handle, name, &size);
    if (!data) return 0;
    free(data);
    return size;
}

int64_t ReadTexture(int32_t handle, const char *name, unsigned char *buffer, int32_t size)
{
    int64_t actual = 0;
    char *data;
    if (!valid(handle)) return 0;
    data = read_texture(handle, name, &actual);
    if (!data) return 0;
    if (actual > size) actual = size;
    memcpy(buffer, data, (size_t)actual);
    free(data);
    return actual;
}
