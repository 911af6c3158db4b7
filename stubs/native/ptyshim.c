/* STAND-IN for a serial cable's modem lines (LD_PRELOAD library). A pty has no DTR/RTS, and Mono's
 * SerialPort.Open fails when the ioctl that sets them is refused; this answers success to the
 * modem-line requests when the real call fails, and passes every other call through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
  static int (*real)(int, unsigned long, ...);
  va_list ap;
  void *arg;
  int ret;
  va_start(ap, request);
  arg = va_arg(ap, void *);
  va_end(ap);
  if (real == NULL) real = dlsym(RTLD_NEXT, "ioctl");
  ret = real(fd, request, arg);
  if (ret != 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
    if (request == TIOCMGET && arg != NULL) *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR;
    return 0;
  }
  return ret;
}
