/* Stands in for the modem lines (DTR/RTS/CTS/DSR/CD) and UART settings of a real serial port, which a pty has not: LD_PRELOAD shim for Mono's SerialPort. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <linux/serial.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <string.h>
#include <unistd.h>

#define MAXFD 1024
static int lines[MAXFD];

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc, e, *v;

	va_start(ap, req);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	rc = real(fd, req, arg);
	e = errno;
	if (rc == 0 || (e != ENOTTY && e != EINVAL) || fd < 0 || fd >= MAXFD || !isatty(fd))
		return rc;
	/* a tty that has no modem lines: keep them per fd, the far end always ready */
	v = (int *)arg;
	switch (req) {
	case TIOCMGET: *v = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; return 0;
	case TIOCMSET: lines[fd] = *v; return 0;
	case TIOCMBIS: lines[fd] |= *v; return 0;
	case TIOCMBIC: lines[fd] &= ~*v; return 0;
	/* Mono sets a rate without a Bxxx constant (e.g. 500000) through a custom divisor */
	case TIOCGSERIAL:
		memset(arg, 0, sizeof(struct serial_struct));
		((struct serial_struct *)arg)->baud_base = 24000000;
		return 0;
	case TIOCSSERIAL: return 0;
	}
	errno = e;
	return rc;
}
