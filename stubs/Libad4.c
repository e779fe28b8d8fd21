/*
 * Stand-in for the device maker's native Libad4 library, which drives the USB digital-IO devices.
 * It has only the functions that OutputController calls. The devices that exist are read from
 * LIBAD4_DEVICES when ad_open is called, as name:product id pairs, e.g. LINE00:4711,LINE01:4712.
 * Every ad_discrete_out and ad_close is written as one line to the file named by LIBAD4_LOG, else
 * to stderr: that record is what the program did to the devices.
 * Build: gcc -shared -fPIC -o libLibad4.so Libad4.c
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_HANDLES 64

/* The layout of ProductInfo in NativeMethods.cs. */
struct product_info
{
    int product_id;
    int revision;
    char name[0x20];
    char description[0x100];
};

/* The opened devices; a handle is an index into this table. */
static struct { int open; int product_id; char name[0x20]; } devices[MAX_HANDLES];

static void record(const char *format, ...)
{
    const char *path = getenv("LIBAD4_LOG");
    FILE *log = (path != NULL && *path != '\0') ? fopen(path, "a") : NULL;
    va_list arguments;
    va_start(arguments, format);
    vfprintf(log != NULL ? log : stderr, format, arguments);
    va_end(arguments);
    if (log != NULL)
    {
        fclose(log);
    }
}

int ad_open(const char *name)
{
    const char *list = getenv("LIBAD4_DEVICES");
    size_t length = strlen(name);
    while (list != NULL && *list != '\0')
    {
        if (length < sizeof(devices[0].name) && strncmp(list, name, length) == 0 && list[length] == ':')
        {
            for (int handle = 0; handle < MAX_HANDLES; handle++)
            {
                if (!devices[handle].open)
                {
                    devices[handle].open = 1;
                    devices[handle].product_id = atoi(list + length + 1);
                    strcpy(devices[handle].name, name);
                    return handle;
                }
            }
            return -1;
        }
        list = strchr(list, ',');
        list = (list == NULL) ? NULL : list + 1;
    }
    return -1;
}

static int is_open(int handle)
{
    return handle >= 0 && handle < MAX_HANDLES && devices[handle].open;
}

int ad_get_product_info(int handle, int id, struct product_info *info, int size)
{
    if (!is_open(handle))
    {
        return -1;
    }
    struct product_info found = { devices[handle].product_id, 1, "", "Stand-in digital-IO device" };
    strcpy(found.name, devices[handle].name);
    memcpy(info, &found, (size_t)size < sizeof(found) ? (size_t)size : sizeof(found));
    return 0;
}

int ad_set_line_direction(int handle, int line, int direction)
{
    return is_open(handle) ? 0 : -1;
}

/* The low 16 bits of line are the line number; the bits above name the digital-IO channel. */
int ad_discrete_out(int handle, int line, int mask, int value)
{
    if (!is_open(handle))
    {
        return -1;
    }
    record("%s line %d = %d\n", devices[handle].name, line & 0xffff, value);
    return 0;
}

int ad_close(int handle)
{
    if (!is_open(handle))
    {
        return -1;
    }
    devices[handle].open = 0;
    record("%s closed\n", devices[handle].name);
    return 0;
}
