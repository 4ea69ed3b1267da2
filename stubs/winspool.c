/*
 * Stand-in for winspool.drv (OpenPrinter, GetPrinter level 2, ClosePrinter),
 * for running under Mono on Linux; part of libprstub.so, mapped through
 * SuperPrint.dll.config. It answers for the printers Mono knows, the CUPS
 * destinations, read through libcups. Of PRINTER_INFO_2 it fills only what
 * the code reads: Attributes (a queue is a network printer when CUPS marks it
 * remote or its device URI is a network one, else local) and cJobs (the
 * queue's pending, held and printing jobs in CUPS).
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_LEVEL 124
#define ERROR_INVALID_PRINTER_NAME 1801

#define PRINTER_ATTRIBUTE_NETWORK 0x10
#define PRINTER_ATTRIBUTE_LOCAL 0x40
#define CUPS_PRINTER_REMOTE 0x0002
#define CUPS_WHICHJOBS_ACTIVE 0

typedef struct {
    char *name, *value;
} cups_option_t;

typedef struct {
    char *name, *instance;
    int is_default, num_options;
    cups_option_t *options;
} cups_dest_t;

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

static cups_dest_t *(*get_named_dest)(void *, const char *, const char *);
static void (*free_dests)(int, cups_dest_t *);
static const char *(*get_option)(const char *, int, cups_option_t *);
static int (*get_jobs)(void **, const char *, int, int);
static void (*free_jobs)(int, void *);

static int cups(void)
{
    static void *lib;
    if (!lib && (lib = dlopen("libcups.so.2", RTLD_NOW)) != NULL) {
        get_named_dest = (cups_dest_t * (*)(void *, const char *, const char *)) dlsym(lib, "cupsGetNamedDest");
        free_dests = (void (*)(int, cups_dest_t *))dlsym(lib, "cupsFreeDests");
        get_option = (const char *(*)(const char *, int, cups_option_t *))dlsym(lib, "cupsGetOption");
        get_jobs = (int (*)(void **, const char *, int, int))dlsym(lib, "cupsGetJobs");
        free_jobs = (void (*)(int, void *))dlsym(lib, "cupsFreeJobs");
    }
    return lib && get_named_dest && free_dests && get_option && get_jobs && free_jobs;
}

static const char *opt(cups_dest_t *d, const char *name)
{
    const char *v = get_option(name, d->num_options, d->options);
    return v ? v : "";
}

int OpenPrinter(const char *name, void **handle, void *defaults)
{
    cups_dest_t *d;
    (void)defaults;
    *handle = NULL;
    if (!name || !cups() || (d = get_named_dest(NULL, name, NULL)) == NULL) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    free_dests(1, d);
    *handle = strdup(name);
    return 1;
}

int ClosePrinter(void *handle)
{
    if (!handle) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    free(handle);
    return 1;
}

static int network_uri(const char *uri)
{
    static const char *schemes[] = {"ipp:", "ipps:", "http:", "https:", "socket:", "lpd:", "smb:", "dnssd:"};
    size_t i;
    for (i = 0; i < sizeof schemes / sizeof *schemes; i++)
        if (strncmp(uri, schemes[i], strlen(schemes[i])) == 0)
            return 1;
    return 0;
}

int GetPrinter(void *handle, int level, uint8_t *buf, int size, int *needed)
{
    cups_dest_t *d;
    PRINTER_INFO_2 *info = (PRINTER_INFO_2 *)buf;
    void *jobs = NULL;
    long type;
    int n;

    *needed = 0;
    if (level != 2) {
        errno = ERROR_INVALID_LEVEL;
        return 0;
    }
    if (!handle || !cups() || (d = get_named_dest(NULL, handle, NULL)) == NULL) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    *needed = sizeof(PRINTER_INFO_2);
    if (!buf || size < *needed) {
        free_dests(1, d);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(info, 0, sizeof *info);
    type = strtol(opt(d, "printer-type"), NULL, 10);
    info->Attributes = (type & CUPS_PRINTER_REMOTE) || network_uri(opt(d, "device-uri")) ? PRINTER_ATTRIBUTE_NETWORK : PRINTER_ATTRIBUTE_LOCAL;
    n = get_jobs(&jobs, d->name, 0, CUPS_WHICHJOBS_ACTIVE);
    info->cJobs = n > 0 ? (uint32_t)n : 0;
    free_jobs(n, jobs);
    free_dests(1, d);
    return 1;
}
