/* Shared helpers of the Windows API and ISDK stand-ins (libprstub.so). */
#ifndef PRSTUB_H
#define PRSTUB_H
#include <stdint.h>

char *stub_utf8(const uint16_t *s);
uint32_t stub_utf16(const char *s, uint16_t *buf, uint32_t size);
/* ini file of UTF-8 text: the value of key in section (malloc'd) or NULL */
char *stub_ini_find(const char *file, const char *section, const char *key);
/* sets key in section (value NULL removes the key, key NULL the section); 0 on failure */
int stub_ini_write(const char *file, const char *section, const char *key, const char *value);

#endif
