/*
 * Stand-in for ISDK.dll, the InkSaver printer driver SDK, for running under
 * Mono on Linux. It holds the ISCI_* functions that PrIS3Library calls:
 * Get/SetInkSaverEnabled, Get/SetEconomizeRate, Get/SetSavingMethod,
 * Get/SetMonochromeMode, Get/SetTargetPrinter, Get/SetLogMaxDay,
 * LoadEmbededInfo, GetEmbededLong, GetEmbededString, GetPrinterType,
 * GetColorCaps, GetAccessLevel, ClearTemporarySettings and SetSaveSettings.
 * It is part of libprstub.so; SuperPrint.dll.config maps ISDK.dll to it.
 *
 * It does not save ink: it keeps the SDK's settings, per printer and per
 * settings scope (SETTINGS\ALL, SETTINGS\TEMPORARY, ...), in its own ini
 * file ($ISDK_SETTINGS, else $HOME/.ISDK.ini):
 *   [<printer or scope>] Enabled, EconomizeRate, SavingMethod (raw value),
 *                        MonochromeMode, and, read only,
 *                        PrinterType (default 0, inkjet) and
 *                        ColorCaps (default 3, colour and monochrome)
 *   [ISDK]               TargetPrinter, LogMaxDay, SaveSettings, and, read
 *                        only, AccessLevel and Installed (0: every call
 *                        answers ISCIERR_NOT_INSTALLED, or an unknown
 *                        printer type and colour caps)
 * Embedded job information needs a GDI metafile handle, which Mono does not
 * have: ISCI_LoadEmbededInfo and the ISCI_GetEmbeded* calls answer
 * ISCIERR_NOVALUE.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "prstub.h"

enum {
    ISCIERR_SUCCESS,
    ISCIERR_NOT_INSTALLED,
    ISCIERR_QUEUE_NOT_EMPTY,
    ISCIERR_CANNOT_STOP_SPOOLER,
    ISCIERR_INSUFFICIENT_BUFFER,
    ISCIERR_NOT_ENABLED,
    ISCIERR_NOVALUE
};

#define SDK "ISDK"
#define TEMPORARY "SETTINGS\\TEMPORARY"

static const char *settings_file(void)
{
    static char path[4096];
    const char *env = getenv("ISDK_SETTINGS"), *home = getenv("HOME");
    if (env && *env)
        return env;
    snprintf(path, sizeof path, "%s/.ISDK.ini", home ? home : "/tmp");
    return path;
}

static char *get_str(const char *section, const char *key, const char *def)
{
    char *v = stub_ini_find(settings_file(), section, key);
    return v ? v : strdup(def);
}

static int get_int(const char *section, const char *key, int def)
{
    char *v = stub_ini_find(settings_file(), section, key);
    int r = v ? atoi(v) : def;
    free(v);
    return r;
}

static int installed(void)
{
    return get_int(SDK, "Installed", 1) != 0;
}

static int set_str(const char *section, const char *key, const char *value)
{
    if (!installed())
        return ISCIERR_NOT_INSTALLED;
    return stub_ini_write(settings_file(), section, key, value) ? ISCIERR_SUCCESS : ISCIERR_NOVALUE;
}

static int set_int(const char *section, const char *key, int value)
{
    char buf[32];
    snprintf(buf, sizeof buf, "%d", value);
    return set_str(section, key, buf);
}

static int printer_set(const uint16_t *printer, const char *key, int value)
{
    char *p = stub_utf8(printer);
    int r = p ? set_int(p, key, value) : ISCIERR_NOVALUE;
    free(p);
    return r;
}

static int printer_get(const uint16_t *printer, const char *key, int def, int *value)
{
    char *p = stub_utf8(printer);
    if (!installed()) {
        free(p);
        return ISCIERR_NOT_INSTALLED;
    }
    if (!p)
        return ISCIERR_NOVALUE;
    *value = get_int(p, key, def);
    free(p);
    return ISCIERR_SUCCESS;
}

/* Copies text with the SDK's length protocol: *len is the buffer size in
 * characters; too small a buffer gives ISCIERR_INSUFFICIENT_BUFFER and the
 * needed size, terminator included. */
static int copy_out(const char *text, uint16_t *buf, int32_t *len)
{
    uint16_t probe[4096];
    int32_t need = (int32_t)stub_utf16(text, probe, 4096) + 1;
    if (!buf || *len < need) {
        *len = need;
        return ISCIERR_INSUFFICIENT_BUFFER;
    }
    stub_utf16(text, buf, (uint32_t)*len);
    *len = need;
    return ISCIERR_SUCCESS;
}

int ISCI_GetInkSaverEnabled(const uint16_t *printer, uint8_t *enabled)
{
    int v = 1, r = printer_get(printer, "Enabled", 1, &v);
    if (r == ISCIERR_SUCCESS)
        *enabled = v != 0;
    return r;
}

int ISCI_SetInkSaverEnabled(const uint16_t *printer, int enabled)
{
    return printer_set(printer, "Enabled", enabled != 0);
}

int ISCI_GetEconomizeRate(const uint16_t *printer, int32_t *rate)
{
    return printer_get(printer, "EconomizeRate", 25, rate);
}

int ISCI_SetEconomizeRate(const uint16_t *printer, int32_t rate)
{
    return printer_set(printer, "EconomizeRate", rate);
}

int ISCI_GetSavingMethod(const uint16_t *printer, int32_t *value)
{
    return printer_get(printer, "SavingMethod", 0, value);
}

int ISCI_SetSavingMethod(const uint16_t *printer, int32_t value)
{
    return printer_set(printer, "SavingMethod", value);
}

int ISCI_GetMonochromeMode(const uint16_t *printer, uint8_t *mode)
{
    int v = 0, r = printer_get(printer, "MonochromeMode", 0, &v);
    if (r == ISCIERR_SUCCESS)
        *mode = v != 0;
    return r;
}

int ISCI_SetMonochromeMode(const uint16_t *printer, int mode)
{
    return printer_set(printer, "MonochromeMode", mode != 0);
}

int ISCI_GetTargetPrinter(uint16_t *printer, int32_t *len)
{
    char *v;
    int r;
    if (!installed())
        return ISCIERR_NOT_INSTALLED;
    v = get_str(SDK, "TargetPrinter", "");
    r = copy_out(v, printer, len);
    free(v);
    return r;
}

int ISCI_SetTargetPrinter(const uint16_t *printer)
{
    char *p = stub_utf8(printer);
    int r = set_str(SDK, "TargetPrinter", p ? p : "");
    free(p);
    return r;
}

int ISCI_LoadEmbededInfo(void *hemf)
{
    (void)hemf;
    return installed() ? ISCIERR_NOVALUE : ISCIERR_NOT_INSTALLED;
}

int ISCI_GetEmbededLong(int32_t id, int32_t *value)
{
    (void)id;
    (void)value;
    return installed() ? ISCIERR_NOVALUE : ISCIERR_NOT_INSTALLED;
}

int ISCI_GetEmbededString(int32_t id, uint16_t *value, int32_t *len)
{
    (void)id;
    (void)value;
    (void)len;
    return installed() ? ISCIERR_NOVALUE : ISCIERR_NOT_INSTALLED;
}

int ISCI_GetLogMaxDay(int32_t *days)
{
    if (!installed())
        return ISCIERR_NOT_INSTALLED;
    *days = get_int(SDK, "LogMaxDay", 30);
    return ISCIERR_SUCCESS;
}

int ISCI_SetLogMaxDay(int32_t days)
{
    return set_int(SDK, "LogMaxDay", days);
}

int ISCI_GetPrinterType(const uint16_t *printer)
{
    char *p = installed() ? stub_utf8(printer) : NULL;
    int r = p ? get_int(p, "PrinterType", 0) : 3;
    free(p);
    return r;
}

int ISCI_ClearTemporarySettings(void)
{
    return set_str(TEMPORARY, NULL, NULL);
}

int ISCI_GetAccessLevel(int32_t *level)
{
    if (!installed())
        return ISCIERR_NOT_INSTALLED;
    *level = get_int(SDK, "AccessLevel", 0);
    return ISCIERR_SUCCESS;
}

int ISCI_GetColorCaps(const uint16_t *printer)
{
    char *p = installed() ? stub_utf8(printer) : NULL;
    int r = p ? get_int(p, "ColorCaps", 3) : 0;
    free(p);
    return r;
}

int ISCI_SetSaveSettings(int save)
{
    return set_int(SDK, "SaveSettings", save != 0);
}
