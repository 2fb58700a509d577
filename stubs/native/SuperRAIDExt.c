/* Stand-in for SuperRAIDExt (BIOS settings through SCEWIN, and the chipset id), over the [BIOS] settings of the
   machine description, each "title|current|options". GetBIOS gives the current value (the staged one, once
   SetBIOS staged it on that handle); WriteData commits the handle's staged values to the machine. The option
   list and CheckPCI's list are SAFEARRAYs, which Mono cannot marshal back off Windows: they return none. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "machine.h"

#define MAX_HANDLES 256
#define MAX_STAGED 32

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

static int valid(int handle)
{
    return handle >= 0 && handle < MAX_HANDLES && handles[handle].used;
}

/* The setting's current value when it exists under that title; returns 0 when it does not. */
static int current(const char *name, const char *title, char *value, size_t size)
{
    char entry[512];
    if (!machine_get("BIOS", name, entry, sizeof entry))
        return 0;
    char *bar = strchr(entry, '|');
    if (!bar || (size_t)(bar - entry) != strlen(title) || strncmp(entry, title, strlen(title)) != 0)
        return 0;
    char *end = strchr(bar + 1, '|');
    if (end)
        *end = 0;
    snprintf(value, size, "%s", bar + 1);
    return 1;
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
    char name[128], title[128], value[128] = "";
    from_bstr(data_name, name, sizeof name);
    from_bstr(data_title, title, sizeof title);
    if (valid(handle) && current(name, title, value, sizeof value))
    {
        for (int i = 0; i < handles[handle].count; i++)
        {
            if (strcmp(handles[handle].staged[i].name, name) == 0)
                snprintf(value, sizeof value, "%s", handles[handle].staged[i].value);
        }
    }
    *current_setting = to_bstr(value);
    return NULL;
}

void SetBIOS(int handle, const uint16_t *data_name, const uint16_t *new_value, const uint16_t *data_title, int number,
             int boot)
{
    char name[128], title[128], value[128], now[128];
    from_bstr(data_name, name, sizeof name);
    from_bstr(data_title, title, sizeof title);
    from_bstr(new_value, value, sizeof value);
    if (!valid(handle) || !current(name, title, now, sizeof now) || handles[handle].count == MAX_STAGED)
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
    return NULL;
}
