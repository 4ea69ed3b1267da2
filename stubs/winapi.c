/*
 * Stand-in for the Windows API that Print Expert calls through DllImport
 * (KERNEL32.DLL, shell32.dll), for running under Mono on Linux.
 * Mono loads it in place of those DLLs through the <dllmap> entries in
 * SuperPrint.dll.config and PrInstallerSource.exe.config.
 *
 * kernel32: GetPrivateProfileString, GetPrivateProfileInt,
 *           WritePrivateProfileString (a real ini reader and writer, UTF-8
 *           on disk) and GetLastError.
 * shell32:  SHGetSpecialFolderPath for CSIDL_PROFILE ($HOME, written with
 *           backslashes as Windows gives it).
 * Strings come as UTF-16 (CharSet.Unicode). Paths have '\' turned into '/'.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#include "prstub.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define CSIDL_PROFILE 0x28

static __thread uint32_t last_error;

uint32_t GetLastError(void)
{
    return last_error;
}

char *stub_utf8(const uint16_t *s)
{
    size_t n = 0, i, o = 0;
    char *r;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    r = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80) {
            r[o++] = (char)c;
        } else if (c < 0x800) {
            r[o++] = (char)(0xC0 | (c >> 6));
            r[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            r[o++] = (char)(0xE0 | (c >> 12));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            r[o++] = (char)(0xF0 | (c >> 18));
            r[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[o] = 0;
    return r;
}

/* Copies UTF-8 text into a UTF-16 buffer of size units, always terminated;
 * returns the units written without the terminator. */
uint32_t stub_utf16(const char *s, uint16_t *buf, uint32_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    uint32_t o = 0;
    if (!buf || size == 0)
        return 0;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) {
            c = ((c & 0x07) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F);
            p += 3;
        } else if (c >= 0xE0) {
            c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0) {
            c = ((c & 0x1F) << 6) | (p[0] & 0x3F);
            p += 1;
        }
        if (c >= 0x10000) {
            if (o + 2 >= size)
                break;
            c -= 0x10000;
            buf[o++] = (uint16_t)(0xD800 + (c >> 10));
            buf[o++] = (uint16_t)(0xDC00 + (c & 0x3FF));
        } else {
            if (o + 1 >= size)
                break;
            buf[o++] = (uint16_t)c;
        }
    }
    buf[o] = 0;
    return o;
}

static char *unix_path(const uint16_t *path)
{
    char *p = stub_utf8(path), *c;
    for (c = p; c && *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Finds key in section of file; returns a malloc'd value or NULL. */
char *stub_ini_find(const char *file, const char *section, const char *key)
{
    FILE *f = fopen(file, "r");
    char line[4096], *result = NULL;
    int in = 0;
    if (!f) {
        last_error = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    while (!result && fgets(line, sizeof line, f)) {
        char *l = trim(line), *eq;
        if (*l == '[') {
            char *end = strchr(l, ']');
            if (end)
                *end = 0;
            in = strcasecmp(trim(l + 1), section) == 0;
        } else if (in && *l != ';' && (eq = strchr(l, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(l), key) == 0) {
                char *v = trim(eq + 1);
                size_t n = strlen(v);
                if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) {
                    v[n - 1] = 0;
                    v++;
                }
                result = strdup(v);
            }
        }
    }
    fclose(f);
    return result;
}

uint32_t GetPrivateProfileString(const uint16_t *app, const uint16_t *key, const uint16_t *def,
                                 uint16_t *buf, uint32_t size, const uint16_t *file)
{
    char *a = stub_utf8(app), *k = stub_utf8(key), *p = unix_path(file), *v = NULL, *d;
    uint32_t n;
    if (a && k && p)
        v = stub_ini_find(p, a, k);
    d = stub_utf8(def);
    n = stub_utf16(v ? v : (d ? trim(d) : ""), buf, size);
    free(a);
    free(k);
    free(p);
    free(v);
    free(d);
    return n;
}

uint32_t GetPrivateProfileInt(const uint16_t *app, const uint16_t *key, int32_t def, const uint16_t *file)
{
    char *a = stub_utf8(app), *k = stub_utf8(key), *p = unix_path(file), *v = NULL;
    int32_t r = def;
    if (a && k && p)
        v = stub_ini_find(p, a, k);
    if (v)
        r = (int32_t)strtol(v, NULL, 10);
    free(a);
    free(k);
    free(p);
    free(v);
    return (uint32_t)r;
}

/* Rewrites file with key set to value (value NULL removes the key, key NULL
 * removes the section). */
int stub_ini_write(const char *file, const char *section, const char *key, const char *value)
{
    FILE *f = fopen(file, "r"), *out;
    char *text = NULL, line[4096], tmp[4096];
    size_t len = 0, cap = 0;
    int in = 0, seen = 0, done = 0;

#define EMIT(s)                                             \
    do {                                                    \
        size_t l_ = strlen(s);                              \
        if (len + l_ + 1 > cap) {                           \
            cap = (len + l_ + 1) * 2;                       \
            text = realloc(text, cap);                      \
        }                                                   \
        memcpy(text + len, s, l_ + 1);                      \
        len += l_;                                          \
    } while (0)

    EMIT("");
    while (f && fgets(line, sizeof line, f)) {
        char *l;
        strcpy(tmp, line);
        l = trim(tmp);
        if (*l == '[') {
            char *end = strchr(l, ']');
            if (in && !done && key && value) {
                snprintf(tmp, sizeof tmp, "%s=%s\n", key, value);
                EMIT(tmp);
                done = 1;
            }
            if (end)
                *end = 0;
            in = strcasecmp(trim(l + 1), section) == 0;
            seen |= in;
            if (in && !key)
                continue;
        } else if (in) {
            char *eq;
            if (!key)
                continue;
            if (*l != ';' && (eq = strchr(l, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(l), key) == 0) {
                    if (value && !done) {
                        snprintf(tmp, sizeof tmp, "%s=%s\n", key, value);
                        EMIT(tmp);
                    }
                    done = 1;
                    continue;
                }
            }
        }
        EMIT(line);
        if (line[strlen(line) - 1] != '\n')
            EMIT("\n");
    }
    if (f)
        fclose(f);
    if (key && value && !done) {
        if (!seen) {
            snprintf(tmp, sizeof tmp, "[%s]\n", section);
            EMIT(tmp);
        }
        snprintf(tmp, sizeof tmp, "%s=%s\n", key, value);
        EMIT(tmp);
    }
#undef EMIT
    out = fopen(file, "w");
    if (!out) {
        last_error = errno == ENOENT ? ERROR_PATH_NOT_FOUND : (uint32_t)errno;
        free(text);
        return 0;
    }
    fputs(text, out);
    fclose(out);
    free(text);
    return 1;
}

uint32_t WritePrivateProfileString(const uint16_t *app, const uint16_t *key, const uint16_t *str,
                                   const uint16_t *file)
{
    char *a = stub_utf8(app), *k = stub_utf8(key), *v = stub_utf8(str), *p = unix_path(file);
    uint32_t r = 0;
    if (a && p)
        r = (uint32_t)stub_ini_write(p, a, k, v);
    free(a);
    free(k);
    free(v);
    free(p);
    return r;
}

int SHGetSpecialFolderPath(void *hwnd, uint16_t *path, int folder, int create)
{
    const char *home = getenv("HOME");
    char buf[4096], *c;
    (void)hwnd;
    (void)create;
    if (folder != CSIDL_PROFILE || !home)
        return 0;
    snprintf(buf, sizeof buf, "%s", home);
    for (c = buf; *c; c++)
        if (*c == '/')
            *c = '\\';
    stub_utf16(buf, path, 260);
    return 1;
}
