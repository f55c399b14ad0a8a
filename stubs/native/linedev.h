/* Stand-in helper (not a vendor part): the link that the native stand-ins keep with the device stand-in
 * (stubs/device.py) on 127.0.0.1, at the port an environment variable names: one line a request or a tag. */
#include <arpa/inet.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int dev_connect(const char *variable, int default_port)
{
	const char *value = getenv(variable);
	struct sockaddr_in addr;
	int fd = socket(AF_INET, SOCK_STREAM, 0);
	memset(&addr, 0, sizeof addr);
	addr.sin_family = AF_INET;
	addr.sin_port = htons(value ? atoi(value) : default_port);
	addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	if (fd >= 0 && connect(fd, (struct sockaddr *)&addr, sizeof addr) == 0)
		return fd;
	if (fd >= 0)
		close(fd);
	return -1;
}

/* Reads one line (without CR/LF) within timeout_ms: the length, 0 for an empty line, -1 for none, -2 when closed. */
static int dev_readline(int fd, char *line, int size, int timeout_ms)
{
	int n = 0;
	for (;;) {
		struct pollfd p = { fd, POLLIN, 0 };
		char c;
		if (poll(&p, 1, n == 0 ? timeout_ms : 1000) <= 0)
			return -1;
		if (read(fd, &c, 1) != 1)
			return -2;
		if (c == '\n') {
			line[n] = 0;
			return n;
		}
		if (c != '\r' && n < size - 1)
			line[n++] = c;
	}
}

/* Sends a request line and reads its answer. */
static int dev_ask(int fd, const char *request, char *answer, int size)
{
	if (write(fd, request, strlen(request)) < 0)
		return -2;
	return dev_readline(fd, answer, size, 2000);
}

/* Hex text to bytes; returns the byte count. */
static int dev_hex(const char *hex, unsigned char *bytes, int size)
{
	int n = 0;
	while (hex[0] && hex[1] && n < size) {
		char pair[3] = { hex[0], hex[1], 0 };
		bytes[n++] = (unsigned char)strtol(pair, NULL, 16);
		hex += 2;
	}
	return n;
}
