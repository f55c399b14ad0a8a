/* Stand-in for a serial port's modem lines on a pseudo-terminal, loaded with LD_PRELOAD: Mono's SerialPort sets DTR
 * and RTS and reads CTS, DSR and CD by ioctl, which a pty refuses. On a pty those calls succeed here, and the lines
 * read as held (CTS, DSR, CD), as a connected device holds them. Other descriptors and calls go to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list args;
	void *arg;
	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int result = real_ioctl(fd, request, arg);
	if (result == -1 && ptsname(fd) == NULL && isatty(fd)) {
		switch (request) {
		case TIOCMGET:
			*(int *)arg = TIOCM_CTS | TIOCM_DSR | TIOCM_CD | TIOCM_DTR | TIOCM_RTS;
			return 0;
		case TIOCMSET:
		case TIOCMBIS:
		case TIOCMBIC:
			return 0;
		}
	}
	return result;
}
