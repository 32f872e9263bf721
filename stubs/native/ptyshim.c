/* Stand-in for the modem-control lines of a real serial port, loaded with LD_PRELOAD.
 * Mono's SerialPort.Open() sets and reads the modem lines (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC); on a pseudo-terminal the kernel answers those with ENOTTY and Open() fails.
 * This shim lets those four succeed where the kernel says ENOTTY (TIOCMGET reports DSR, CTS
 * and CD up); every other call goes to the real ioctl unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return result;
}
