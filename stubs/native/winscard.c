/* Stand-in for winscard.dll (PC/SC), with the functions that ReaderLibrary's ModWinsCard declares. A context is a
 * link to the device stand-in at 127.0.0.1:PCSC_PORT (default 4335), which answers "READER" with the name of its
 * reader and "UID" with the hex UID of the card on it (an empty line when there is none). */
#include <stdint.h>
#include "linedev.h"

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE 0x80100003
#define SCARD_E_NO_SERVICE 0x8010001D
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002E
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008
#define SCARD_W_REMOVED_CARD 0x80100069
#define SCARD_STATE_CHANGED 0x0002
#define SCARD_STATE_EMPTY 0x0010
#define SCARD_STATE_PRESENT 0x0020

typedef struct {
	const char *name;
	void *user;
	int32_t current_state;
	int32_t event_state;
	int32_t atr_length;
	unsigned char atr[36];
} reader_state;

static int link_of(intptr_t handle) { return (int)handle - 1; }

int32_t SCardEstablishContext(int32_t scope, int32_t reserved1, int32_t reserved2, intptr_t *context)
{
	int fd = dev_connect("PCSC_PORT", 4335);
	if (fd < 0)
		return SCARD_E_NO_SERVICE;
	*context = fd + 1;
	return SCARD_S_SUCCESS;
}

int32_t SCardReleaseContext(intptr_t context)
{
	return close(link_of(context)) == 0 ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

int32_t SCardListReadersA(intptr_t context, const char *groups, char *readers, int32_t *length)
{
	char name[256];
	int n = dev_ask(link_of(context), "READER\n", name, sizeof name);
	if (n < 0)
		return SCARD_E_NO_SERVICE;
	if (n == 0)
		return SCARD_E_NO_READERS_AVAILABLE;
	if (readers != NULL) {
		if (*length < n + 2)
			return SCARD_E_INSUFFICIENT_BUFFER;
		memcpy(readers, name, n);
		readers[n] = readers[n + 1] = 0;
	}
	*length = n + 2;
	return SCARD_S_SUCCESS;
}

static int card_uid(intptr_t context, unsigned char *uid)
{
	char hex[160];
	int n = dev_ask(link_of(context), "UID\n", hex, sizeof hex);
	return n <= 0 ? n : dev_hex(hex, uid, 64);
}

int32_t SCardGetStatusChangeA(intptr_t context, int32_t timeout, reader_state *states, int32_t count)
{
	unsigned char uid[64];
	for (int i = 0; i < count; i++) {
		int n = card_uid(context, uid);
		if (n < 0)
			return SCARD_E_NO_SERVICE;
		states[i].event_state = (n > 0 ? SCARD_STATE_PRESENT : SCARD_STATE_EMPTY) | SCARD_STATE_CHANGED;
	}
	return SCARD_S_SUCCESS;
}

int32_t SCardConnectA(intptr_t context, const char *reader, int32_t share, int32_t protocols, intptr_t *card, int32_t *protocol)
{
	unsigned char uid[64];
	int n = card_uid(context, uid);
	if (n < 0)
		return SCARD_E_NO_SERVICE;
	if (n == 0)
		return SCARD_W_REMOVED_CARD;
	*card = context;
	*protocol = 2;
	return SCARD_S_SUCCESS;
}

/* Answers the GET DATA (UID) command FF CA 00 00 with the card's UID and 90 00; other commands with 6A 81. */
int32_t SCardTransmit(intptr_t card, void *send_pci, const unsigned char *send, int32_t send_length,
	void *recv_pci, unsigned char *recv, int32_t *recv_length)
{
	unsigned char uid[64];
	int n = 0;
	if (send_length >= 4 && send[0] == 0xFF && send[1] == 0xCA && send[2] == 0x00) {
		n = card_uid(card, uid);
		if (n < 0)
			return SCARD_E_NO_SERVICE;
		if (n == 0)
			return SCARD_W_REMOVED_CARD;
		if (*recv_length < n + 2)
			return SCARD_E_INSUFFICIENT_BUFFER;
		memcpy(recv, uid, n);
		recv[n] = 0x90;
		recv[n + 1] = 0x00;
	} else {
		recv[0] = 0x6A;
		recv[1] = 0x81;
	}
	*recv_length = n + 2;
	return SCARD_S_SUCCESS;
}

int32_t SCardDisconnect(intptr_t card, int32_t disposition)
{
	return SCARD_S_SUCCESS;
}
