/* Stand-in for spapi.dll (the SOBAL reader library), with the functions that Sobal.cs calls. so_CommSetup links to
 * the device stand-in at 127.0.0.1:SPAPI_PORT (default 4336), which sends one tag a line: EPC[,antenna]. A read
 * returns the tags that have arrived, 21 when none has, and 1 when the device has gone. */
#include <stdint.h>
#include "linedev.h"

typedef struct {
	unsigned char epc_length; /* PC + EPC bytes */
	unsigned char antenna;
	unsigned char pc[2];
	unsigned char epc[62];
	unsigned char crc[2];
} tag_id;

int32_t so_CommSetup(int32_t type, int32_t port, int32_t speed)
{
	int fd = dev_connect("SPAPI_PORT", 4336);
	return fd < 0 ? -1 : fd + 1;
}

int32_t so_CommDelete(int32_t comm) { return close(comm - 1); }
int32_t so_SetRegion(int32_t comm, unsigned char region) { return comm > 0 ? 0 : 1; }
int32_t so_SetSelectBankSetting(int32_t comm, unsigned char bank, unsigned char tid_length) { return comm > 0 ? 0 : 1; }
int32_t so_SetTxPAPower(int32_t comm, int16_t power) { return comm > 0 ? 0 : 1; }

int32_t su_ReadTagID_Single(int32_t comm, tag_id *tags, unsigned char *count, unsigned char pattern)
{
	char line[160];
	int found = 0;
	while (found < *count) {
		int n = dev_readline(comm - 1, line, sizeof line, found == 0 ? 200 : 0);
		if (n == -2)
			return 1;
		if (n < 0)
			break;
		if (n == 0)
			continue;
		char *comma = strchr(line, ',');
		memset(&tags[found], 0, sizeof(tag_id));
		tags[found].antenna = comma ? (unsigned char)atoi(comma + 1) : 1;
		if (comma)
			*comma = 0;
		int bytes = dev_hex(line, tags[found].epc, 62);
		tags[found].pc[0] = (unsigned char)((bytes / 2) << 3);
		tags[found].epc_length = (unsigned char)(2 + bytes);
		found++;
	}
	*count = (unsigned char)found;
	return found > 0 ? 0 : 21;
}
