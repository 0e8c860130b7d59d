/* Stand-in part for the serial port on this machine, not part of the program.
 * LD_PRELOAD library: Mono's SerialPort.Open() sets DTR/RTS with TIOCMGET/TIOCMSET, which a
 * pseudo-terminal refuses with ENOTTY. When the real ioctl fails so, TIOCMGET returns and
 * TIOCMSET stores the modem bits in one variable, so the port opens on the board's stand-in.
 * Build: gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int modemBits;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (realIoctl == NULL)
        realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = realIoctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && request == TIOCMGET)
    {
        *(int *)arg = modemBits;
        return 0;
    }
    if (result == -1 && errno == ENOTTY && request == TIOCMSET)
    {
        modemBits = *(int *)arg;
        return 0;
    }
    return result;
}
