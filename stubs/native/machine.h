/* Stand-in support: the machine description (see stubs/Machine.cs), for the native stand-ins. */
#ifndef MACHINE_H
#define MACHINE_H
#include <stddef.h>

/* Copies the value of section/key into value; returns 0 when it is missing. */
int machine_get(const char *section, const char *key, char *value, size_t size);
/* Replaces the value of an existing section/key; returns 0 when it is missing. */
int machine_set(const char *section, const char *key, const char *value);

#endif
