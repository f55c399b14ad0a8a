/* Stand-in for Rfidts.dll (the DENSO table scanner library), with the functions that UR_20.cs calls. UtsOpen links
 * to the device stand-in at 127.0.0.1:RFIDTS_PORT (default 4337), which sends one tag a line: the UII in hex.
 * UtsGetUii hands over the tags that have arrived since the last call. */
#include <stdint.h>
#include "linedev.h"

typedef struct {
	uint32_t length;
	unsigned char pc[2];
	unsigned char uii[62];
} uii_data;

static int links[256];

uint32_t UtsOpen(unsigned char port)
{
	int fd = dev_connect("RFIDTS_PORT", 4337);
	if (fd < 0)
		return 1;
	links[port] = fd + 1;
	return 0;
}

uint32_t UtsClose(unsigned char port)
{
	if (links[port] == 0)
		return 1;
	close(links[port] - 1);
	links[port] = 0;
	return 0;
}

uint32_t UtsReadUii(unsigned char port)
{
	return links[port] != 0 ? 0 : 1;
}

uint32_t UtsGetUii(unsigned char port, uii_data *buffer, uint32_t size, uint32_t *got, uint32_t *rest)
{
	char line[160];
	*got = 0;
	*rest = 0;
	if (links[port] == 0)
		return 2;
	while (*got < size) {
		int n = dev_readline(links[port] - 1, line, sizeof line, *got == 0 ? 200 : 0);
		if (n == -2) {
			UtsClose(port);
			return 2;
		}
		if (n < 0)
			break;
		if (n == 0)
			continue;
		memset(&buffer[*got], 0, sizeof(uii_data));
		buffer[*got].length = (uint32_t)dev_hex(line, buffer[*got].uii, 62);
		buffer[*got].pc[0] = (unsigned char)((buffer[*got].length / 2) << 3);
		(*got)++;
	}
	return 0;
}
