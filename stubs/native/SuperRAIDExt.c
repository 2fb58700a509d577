/* Stand-in for SuperRAIDExt (BIOS settings through SCEWIN, and the chipset id), over the [BIOS] settings of the
   machine description, each "title|current|options". GetBIOS gives the current value (the staged one, once
   SetBIOS staged it on that handle); WriteData commits the handle's staged values to the machine. GetBIOS's
   option list is the entries after the current value; CheckPCI's list is the PCI ids of the machine's [Devices].
   Both are SAFEARRAYs on Windows, but off Windows Mono does not convert a returned SAFEARRAY: it takes the
   returned pointer as the managed string[] itself. So this library, loaded into the mono process, builds each
   list as a managed string[] through Mono's embedding API, which the mono executable exports. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "machine.h"

#define MAX_HANDLES 256
#define MAX_STAGED 32
#define MAX_OPTIONS 32

typedef struct
{
    char name[128], value[128];
} staged_t;

static struct
{
    int used, count;
    staged_t staged[MAX_STAGED];
} handles[MAX_HANDLES];

/* A BSTR's UTF-16 text as plain 8-bit text (the setting names are ASCII). */
static void from_bstr(const uint16_t *bstr, char *out, size_t size)
{
    size_t i = 0;
    for (; bstr && bstr[i] && i < size - 1; i++)
        out[i] = (char)bstr[i];
    out[i] = 0;
}

/* A BSTR laid out as Mono frees it: the block starts with the byte length, 4 bytes before the text. */
static uint16_t *to_bstr(const char *text)
{
    size_t length = strlen(text);
    uint8_t *block = calloc(1, 4 + length * 2 + 2);
    *(uint32_t *)block = (uint32_t)(length * 2);
    uint16_t *chars = (uint16_t *)(block + 4);
    for (size_t i = 0; i < length; i++)
        chars[i] = (uint8_t)text[i];
    return chars;
}

/* A managed string[] of the texts, built in the calling mono process (see the top). */
static void *managed_strings(char **texts, int count)
{
    void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
    void *(*string_class)(void) = dlsym(RTLD_DEFAULT, "mono_get_string_class");
    void *(*array_new)(void *, void *, uintptr_t) = dlsym(RTLD_DEFAULT, "mono_array_new");
    void *(*string_new)(void *, const char *) = dlsym(RTLD_DEFAULT, "mono_string_new");
    char *(*array_addr)(void *, int, uintptr_t) = dlsym(RTLD_DEFAULT, "mono_array_addr_with_size");
    void (*set_arrayref)(void *, void *, void *) = dlsym(RTLD_DEFAULT, "mono_gc_wbarrier_set_arrayref");
    void *domain = domain_get();
    void *array = array_new(domain, string_class(), count);
    for (int i = 0; i < count; i++)
        set_arrayref(array, array_addr(array, sizeof(void *), i), string_new(domain, texts[i]));
    return array;
}

static int valid(int handle)
{
    return handle >= 0 && handle < MAX_HANDLES && handles[handle].used;
}

/* The setting's current value, and its options as texts in entry, when it exists under that title; returns the
   number of options, or -1 when it does not exist. */
static int current(const char *name, const char *title, char *value, size_t size, char *entry, char **options)
{
    if (!machine_get("BIOS", name, entry, 512))
        return -1;
    char *bar = strchr(entry, '|');
    if (!bar || (size_t)(bar - entry) != strlen(title) || strncmp(entry, title, strlen(title)) != 0)
        return -1;
    int count = 0;
    char *end = strchr(bar + 1, '|');
    if (end)
        *end = 0;
    snprintf(value, size, "%s", bar + 1);
    while (end && count < MAX_OPTIONS)
    {
        options[count++] = end + 1;
        if ((end = strchr(end + 1, '|')))
            *end = 0;
    }
    return count;
}

int Create(int start)
{
    for (int i = 0; i < MAX_HANDLES; i++)
    {
        if (!handles[i].used)
        {
            handles[i].used = 1;
            handles[i].count = 0;
            return i;
        }
    }
    return -1;
}

void Delete(int handle)
{
    if (valid(handle))
        handles[handle].used = 0;
}

void *GetBIOS(int handle, const uint16_t *data_name, uint16_t **current_setting, const uint16_t *data_title,
              int number, int boot)
{
    char name[128], title[128], value[128] = "", entry[512], *options[MAX_OPTIONS];
    int count = -1;
    from_bstr(data_name, name, sizeof name);
    from_bstr(data_title, title, sizeof title);
    if (valid(handle) && (count = current(name, title, value, sizeof value, entry, options)) >= 0)
    {
        for (int i = 0; i < handles[handle].count; i++)
        {
            if (strcmp(handles[handle].staged[i].name, name) == 0)
                snprintf(value, sizeof value, "%s", handles[handle].staged[i].value);
        }
    }
    *current_setting = to_bstr(value);
    return managed_strings(options, count > 0 ? count : 0);
}

void SetBIOS(int handle, const uint16_t *data_name, const uint16_t *new_value, const uint16_t *data_title, int number,
             int boot)
{
    char name[128], title[128], value[128], now[128], entry[512], *options[MAX_OPTIONS];
    from_bstr(data_name, name, sizeof name);
    from_bstr(data_title, title, sizeof title);
    from_bstr(new_value, value, sizeof value);
    if (!valid(handle) || current(name, title, now, sizeof now, entry, options) < 0 || handles[handle].count == MAX_STAGED)
        return;
    staged_t *staged = &handles[handle].staged[handles[handle].count++];
    snprintf(staged->name, sizeof staged->name, "%s", name);
    snprintf(staged->value, sizeof staged->value, "%s", value);
}

int WriteData(int handle, int write)
{
    if (!valid(handle))
        return 0;
    for (int i = 0; write && i < handles[handle].count; i++)
    {
        char entry[512], updated[512];
        machine_get("BIOS", handles[handle].staged[i].name, entry, sizeof entry);
        char *title_end = strchr(entry, '|'), *options = strchr(title_end + 1, '|');
        *title_end = 0;
        snprintf(updated, sizeof updated, "%s|%s%s", entry, handles[handle].staged[i].value, options ? options : "");
        machine_set("BIOS", handles[handle].staged[i].name, updated);
    }
    if (write)
        handles[handle].count = 0;
    return 1;
}

int CheckChipset(void)
{
    char value[16] = "0";
    machine_get("Computer", "Chipset", value, sizeof value);
    return atoi(value);
}

void *CheckPCI(void)
{
    char entries[MAX_OPTIONS][512], key[32], *ids[MAX_OPTIONS];
    int count = 0;
    for (int n = 0; count < MAX_OPTIONS; n++)
    {
        snprintf(key, sizeof key, "Device %d", n);
        if (!machine_get("Devices", key, entries[count], sizeof entries[count]))
            break;
        /* The id up to the device number: PCI\VEN_8086&DEV_2822. */
        char *device = strstr(entries[count], "&DEV_");
        if (strncmp(entries[count], "PCI\\", 4) != 0 || !device)
            continue;
        device[9] = 0;
        ids[count] = entries[count];
        count++;
    }
    return managed_strings(ids, count);
}
