/*
 * Stand-in for the vendor's native flashing DLLs used by VeldaNix.Flashers.Fuu: rl78flash.dll,
 * rl78ubl.dll, rx62nubl.dll, rx651subl.dll, dfu-programmer.dll, libusb0.dll and bgmgbl.dll.
 * Compiled once per library with -DLIB_<NAME> and -DLIBNAME="\"<name>.dll\""; each build exports
 * exactly the entry points the C# DllImport declarations of that library use.
 * A flash reports its parameters as verbose lines, reads the firmware file, and "writes" it in
 * chunks while reporting the progress in percent; nothing is sent to any device.
 */
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef LIB_LIBUSB0

/* libusb-win32: the version of the library {major, minor, micro, nano} and of its driver. */
struct usb_version
{
    struct { int major, minor, micro, nano; } dll;
    struct { int major, minor, micro, nano; } driver;
};

const struct usb_version *usb_get_version(void)
{
    static const struct usb_version version = { { 1, 0, 0, 0 }, { 1, 0, 0, 0 } };
    return &version;
}

#else

typedef void (*callback_t)(const char *line);

static callback_t cb_verbose;
static callback_t cb_progress;

static void verbose(const char *fmt, ...)
{
    char line[1024];
    va_list ap;

    if (cb_verbose == NULL)
        return;
    va_start(ap, fmt);
    vsnprintf(line, sizeof(line), fmt, ap);
    va_end(ap);
    cb_verbose(line);
}

static void progress(int percent)
{
    char text[8];

    if (cb_progress == NULL)
        return;
    snprintf(text, sizeof(text), "%d", percent);
    cb_progress(text);
}

static const char *str(const char *s)
{
    return (s != NULL) ? s : "(null)";
}

/* The shared flash: reads the whole firmware file, then "writes" it chunk by chunk. */
static int do_flash(const char *filename)
{
    FILE *f = (filename != NULL) ? fopen(filename, "rb") : NULL;
    char *data = NULL;
    size_t size = 0, capacity = 0, n, written;
    int reported = 0;

    while (f != NULL)
    {
        if (size == capacity)
        {
            capacity = capacity ? 2 * capacity : 65536;
            data = realloc(data, capacity);
        }
        n = fread(data + size, 1, capacity - size, f);
        size += n;
        if (n == 0)
            break;
    }
    if (f == NULL || ferror(f))
    {
        verbose("Error: can't read the firmware file %s", str(filename));
        if (f != NULL)
            fclose(f);
        free(data);
        return 0;
    }
    fclose(f);

    verbose("Firmware file: %s (%zu bytes)", filename, size);
    verbose("Writing...");
    progress(0);
    for (written = 0; written < size; written += n)
    {
        n = (size - written < 1024) ? size - written : 1024;
        while (reported + 10 <= (int)((written + n) * 100 / size))
        {
            reported += 10;
            progress(reported);
        }
    }
    if (reported < 100)
        progress(100);
    verbose("Done: %zu bytes written", size);
    free(data);
    return 1;
}

void SetVerboseCallback(callback_t cb)
{
    cb_verbose = cb;
}

void SetProgressCallback(callback_t cb)
{
    cb_progress = cb;
}

const char *GetLibraryVersion(void)
{
    return LIBNAME " stand-in 1.0.0";
}

#endif

#ifdef LIB_RL78UBL
int FlashEx(const char *cpu, const char *comm, const char *filename, int fast, uint32_t breakMs)
{
    verbose("CPU: %s", str(cpu));
    verbose("Port: %s", str(comm));
    verbose("Baud rate: %s", fast ? "fast" : "slow");
    verbose("Break: %u ms", (unsigned)breakMs);
    return do_flash(filename);
}

int Flash(const char *cpu, const char *comm, const char *filename)
{
    return FlashEx(cpu, comm, filename, 0, 0);
}
#endif

#ifdef LIB_RL78FLASH
int flashcore_RL78_ex(const char *cpu, const char *device, const char *filename, int erase_data)
{
    verbose("CPU: %s", cpu ? cpu : "default");
    verbose("Port: %s", str(device));
    verbose("Erase data flash: %s", erase_data ? "yes" : "no");
    return do_flash(filename);
}

int flashcore_RL78(const char *device, const char *filename)
{
    return flashcore_RL78_ex(NULL, device, filename, 0);
}
#endif

#ifdef LIB_RX62NUBL
int flashcore_RX62N_core(const char *filename, const char *address)
{
    verbose("Address: %s", str(address));
    return do_flash(filename);
}
#endif

#ifdef LIB_RX651SUBL
int flashcore_RX651(const char *cpu, const char *comm, const char *filename, int baudrate)
{
    verbose("CPU: %s", str(cpu));
    verbose("Port: %s", str(comm));
    verbose("Baud rate: %d", baudrate);
    return do_flash(filename);
}
#endif

#ifdef LIB_DFU_PROGRAMMER
int dfu_programmer(const char *target, const char *command, const char *filename, const char *options,
                   const char *vendor_id, const char *product_id)
{
    verbose("Target: %s", str(target));
    verbose("Command: %s", str(command));
    verbose("Options: %s", options ? options : "");
    verbose("Device: vendor %s, product %s", vendor_id ? vendor_id : "any", product_id ? product_id : "any");
    if (command == NULL || strcmp(command, "flash") != 0)
    {
        verbose("Error: unsupported command %s", str(command));
        return 0;
    }
    return do_flash(filename);
}
#endif

#ifdef LIB_BGMGBL
bool FlashEx(const char *comm, const char *filename)
{
    verbose("Port: %s", str(comm));
    return do_flash(filename) != 0;
}
#endif
