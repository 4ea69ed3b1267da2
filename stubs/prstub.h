/* Shared helpers of the Windows API and ISDK stand-ins (libprstub.so). */
#ifndef PRSTUB_H
#define PRSTUB_H
#include <stdint.h>

char *stub_utf8(const uint16_t *s);
uint32_t stub_utf16(const char *s, uint16_t *buf, uint32_t size);

#endif
