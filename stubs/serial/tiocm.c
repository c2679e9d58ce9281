/*
 * Stand-in for the serial line's modem signals (DTR, RTS, CTS ...), which a pseudo-terminal has not.
 * Preloaded (LD_PRELOAD), it answers TIOCMGET/TIOCMSET itself when the real ioctl fails with ENOTTY,
 * so that Mono's SerialPort.Open accepts a socat pty; every other call goes on to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_bits;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)arg = modem_bits;
        else
            modem_bits = *(int *)arg;
        return 0;
    }
    return ret;
}
