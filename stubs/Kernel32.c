/*
 * Stand-in for the few Windows Kernel32 functions that SharedMemoryInt32 calls, so that its named
 * shared block works under Mono on Linux. A block is a POSIX shared-memory object of the same name,
 * shared by every process that opens it. Each handle holds a shared flock on its own descriptor,
 * so a block is "already existing" exactly while some handle to it is open, and one that nobody
 * holds any more is made anew, zero-filled, as on Windows.
 * Build: gcc -shared -fPIC -o libKernel32.so Kernel32.c
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define MAX_VIEWS 64

/* The views mapped by MapViewOfFile, so that UnmapViewOfFile knows their length. */
static struct { void *address; size_t length; } views[MAX_VIEWS];

/* Only a block with no file behind it is made: fileHandle, attributes and protect are not read. */
intptr_t CreateFileMapping(intptr_t fileHandle, void *attributes, uint32_t protect, uint32_t sizeHigh,
                           uint32_t sizeLow, const char *name)
{
    char path[256] = "/";
    strncat(path, name, sizeof(path) - 2);
    for (char *c = path + 1; *c; c++)
    {
        if (*c == '/' || *c == '\\')
        {
            *c = '_';
        }
    }
    int fd = shm_open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
    {
        return 0;
    }
    uint32_t lastError;
    if (flock(fd, LOCK_EX | LOCK_NB) == 0)
    {
        /* Nobody holds the block: it is new, or left behind by a process that has ended. */
        off_t size = ((off_t)sizeHigh << 32) | sizeLow;
        if (ftruncate(fd, 0) != 0 || ftruncate(fd, size) != 0)
        {
            close(fd);
            return 0;
        }
        lastError = 0;
    }
    else
    {
        lastError = ERROR_ALREADY_EXISTS;
    }
    flock(fd, LOCK_SH);
    /* Under Mono, Marshal.GetLastWin32Error gives the errno that a SetLastError call left. */
    errno = (int)lastError;
    return fd + 1;
}

/* Maps the whole block, read and write; the last error is left as CreateFileMapping set it. */
void *MapViewOfFile(intptr_t handle, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, uint32_t bytes)
{
    struct stat status;
    if (fstat((int)handle - 1, &status) != 0)
    {
        return NULL;
    }
    void *address = mmap(NULL, status.st_size, PROT_READ | PROT_WRITE, MAP_SHARED, (int)handle - 1, 0);
    if (address == MAP_FAILED)
    {
        return NULL;
    }
    for (int i = 0; i < MAX_VIEWS; i++)
    {
        if (views[i].address == NULL)
        {
            views[i].address = address;
            views[i].length = status.st_size;
            break;
        }
    }
    return address;
}

int32_t UnmapViewOfFile(void *address)
{
    for (int i = 0; i < MAX_VIEWS; i++)
    {
        if (views[i].address == address)
        {
            views[i].address = NULL;
            return munmap(address, views[i].length) == 0;
        }
    }
    return 0;
}

int32_t CloseHandle(intptr_t handle)
{
    return close((int)handle - 1) == 0;
}
