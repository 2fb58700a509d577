/* Stand-in for kernel32 as HardDrive.Win32Api calls it: CreateFile, DeviceIoControl and CloseHandle on the
   disks (\\.\PHYSICALDRIVEn) and volumes of the machine description. Preloaded (LD_PRELOAD), since Mono maps
   kernel32.dll to its own process. DeviceIoControl answers the volume's disk extents, a disk's partition
   table (DRIVE_LAYOUT_INFORMATION_EX) and whether a disk incurs a seek penalty. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "machine.h"

#define IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS 0x00560000u
#define IOCTL_DISK_GET_DRIVE_LAYOUT_EX 0x00070050u
#define IOCTL_STORAGE_QUERY_PROPERTY 0x002D1400u
#define MAX_HANDLES 64
#define HANDLE_BASE 0x100

/* What each handle opened: a disk (partition 0) or a volume (its partition number). */
static struct { int used, disk, partition; } handles[MAX_HANDLES];

typedef struct
{
    char id[64];
    uint64_t offset, size;
} partition_t;

static int get_partition(int disk, int number, partition_t *p)
{
    char section[32], key[32], value[512];
    snprintf(section, sizeof section, "Disk %d", disk);
    snprintf(key, sizeof key, "Partition %d", number);
    if (!machine_get(section, key, value, sizeof value))
        return 0;
    char *offset = strchr(value, '|');
    *offset++ = 0;
    snprintf(p->id, sizeof p->id, "%s", value);
    p->offset = strtoull(offset, &offset, 10);
    p->size = strtoull(offset + 1, NULL, 10);
    return 1;
}

static int get_disk(int disk, const char *key, char *value, size_t size)
{
    char section[32];
    snprintf(section, sizeof section, "Disk %d", disk);
    return machine_get(section, key, value, size);
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                    uint32_t flags, void *template_file)
{
    unsigned disk, partition = 0;
    char value[64];
    partition_t p;
    if (strncasecmp(name, "\\\\.\\PHYSICALDRIVE", 17) == 0)
        disk = (unsigned)atoi(name + 17);
    else if (sscanf(name, "\\\\?\\Volume{%8x-0000-0000-0000-%12x}", &disk, &partition) != 2
             || !get_partition((int)disk, (int)partition, &p))
        return -1;
    if (!get_disk((int)disk, "Size", value, sizeof value))
        return -1;
    for (int i = 0; i < MAX_HANDLES; i++)
    {
        if (!handles[i].used)
        {
            handles[i].used = 1;
            handles[i].disk = (int)disk;
            handles[i].partition = (int)partition;
            return HANDLE_BASE + i;
        }
    }
    return -1;
}

int CloseHandle(intptr_t handle)
{
    if (handle < HANDLE_BASE || handle >= HANDLE_BASE + MAX_HANDLES)
        return 0;
    handles[handle - HANDLE_BASE].used = 0;
    return 1;
}

/* A GUID string such as D3BFE2DE-3DAF-11DF-BA40-E3A556D89593 in its in-memory byte order. */
static void guid_bytes(const char *text, uint8_t *out)
{
    unsigned a, b, c, d[8];
    memset(out, 0, 16);
    if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &a, &b, &c, &d[0], &d[1], &d[2], &d[3], &d[4], &d[5],
               &d[6], &d[7]) != 11)
        return;
    memcpy(out, &a, 4);
    uint16_t b16 = (uint16_t)b, c16 = (uint16_t)c;
    memcpy(out + 4, &b16, 2);
    memcpy(out + 6, &c16, 2);
    for (int i = 0; i < 8; i++)
        out[8 + i] = (uint8_t)d[i];
}

int DeviceIoControl(intptr_t handle, uint32_t code, void *in, int in_size, void *out, int out_size, int *returned,
                    void *overlapped)
{
    if (handle < HANDLE_BASE || handle >= HANDLE_BASE + MAX_HANDLES || !handles[handle - HANDLE_BASE].used)
        return 0;
    int disk = handles[handle - HANDLE_BASE].disk, number = handles[handle - HANDLE_BASE].partition;
    uint8_t *buffer = out;
    char value[64];
    partition_t p;

    if (code == IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS && number != 0 && out_size >= 32)
    {
        /* VOLUME_DISK_EXTENTS: count, then DISK_EXTENT { DiskNumber; StartingOffset; ExtentLength } at 8. */
        get_partition(disk, number, &p);
        memset(buffer, 0, 32);
        *(uint32_t *)buffer = 1;
        *(uint32_t *)(buffer + 8) = (uint32_t)disk;
        *(uint64_t *)(buffer + 16) = p.offset;
        *(uint64_t *)(buffer + 24) = p.size;
        *returned = 32;
        return 1;
    }
    if (code == IOCTL_DISK_GET_DRIVE_LAYOUT_EX && number == 0)
    {
        get_disk(disk, "Style", value, sizeof value);
        int gpt = strcmp(value, "GPT") == 0, count = 0;
        memset(buffer, 0, out_size);
        for (int n = 1; get_partition(disk, n, &p) && 48 + n * 144 <= out_size; n++, count++)
        {
            uint8_t *entry = buffer + 48 + count * 144;
            *(uint32_t *)entry = (uint32_t)gpt;
            *(uint64_t *)(entry + 8) = p.offset;
            *(uint64_t *)(entry + 16) = p.size;
            *(uint32_t *)(entry + 24) = (uint32_t)n;
            if (gpt)
                guid_bytes(p.id, entry + 32);
            else
                entry[32] = (uint8_t)strtoul(p.id, NULL, 16);
        }
        *(uint32_t *)buffer = (uint32_t)gpt;
        *(uint32_t *)(buffer + 4) = (uint32_t)count;
        *returned = 48 + count * 144;
        return 1;
    }
    if (code == IOCTL_STORAGE_QUERY_PROPERTY && number == 0 && in_size >= 8 && *(uint32_t *)in == 7 && out_size >= 12)
    {
        /* DEVICE_SEEK_PENALTY_DESCRIPTOR { Version; Size; IncursSeekPenalty }. */
        get_disk(disk, "Rotating", value, sizeof value);
        memset(buffer, 0, 12);
        *(uint32_t *)buffer = 12;
        *(uint32_t *)(buffer + 4) = 12;
        buffer[8] = strcmp(value, "1") == 0;
        *returned = 12;
        return 1;
    }
    return 0;
}
