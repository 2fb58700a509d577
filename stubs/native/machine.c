/* Stand-in support: reads and writes the machine description, an INI file named by SUPERRAID_MACHINE, else
   machine.ini in the current directory. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "machine.h"

static const char *machine_path(void)
{
    const char *path = getenv("SUPERRAID_MACHINE");
    return path ? path : "machine.ini";
}

static char *read_all(void)
{
    FILE *f = fopen(machine_path(), "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size_t n = fread(text, 1, size, f);
    text[n] = 0;
    fclose(f);
    return text;
}

/* Finds the line of section/key in text: start of the value and end of the line. */
static int find(char *text, const char *section, const char *key, char **value, char **end)
{
    int in_section = 0;
    size_t key_length = strlen(key);
    for (char *line = text; *line; )
    {
        char *eol = strchr(line, '\n');
        if (!eol)
            eol = line + strlen(line);
        if (line[0] == '[')
            in_section = (size_t)(eol - line) >= strlen(section) + 2 && strncmp(line + 1, section, strlen(section)) == 0
                && line[strlen(section) + 1] == ']';
        else if (in_section && strncmp(line, key, key_length) == 0 && line[key_length] == '=')
        {
            *value = line + key_length + 1;
            *end = (eol > *value && eol[-1] == '\r') ? eol - 1 : eol;
            return 1;
        }
        line = *eol ? eol + 1 : eol;
    }
    return 0;
}

int machine_get(const char *section, const char *key, char *value, size_t size)
{
    char *text = read_all(), *start, *end;
    int found = text && find(text, section, key, &start, &end);
    if (found)
    {
        size_t n = (size_t)(end - start) < size - 1 ? (size_t)(end - start) : size - 1;
        memcpy(value, start, n);
        value[n] = 0;
    }
    free(text);
    return found;
}

int machine_set(const char *section, const char *key, const char *value)
{
    char *text = read_all(), *start, *end;
    int found = text && find(text, section, key, &start, &end);
    if (found)
    {
        FILE *f = fopen(machine_path(), "wb");
        fwrite(text, 1, start - text, f);
        fputs(value, f);
        fputs(end, f);
        fclose(f);
    }
    free(text);
    return found;
}
