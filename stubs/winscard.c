/* Stand-in for the PC/SC library (libwinscard.so) that PcscSocketBusiness calls, with the Windows
   types (LONG int, DWORD unsigned int): one reader, and a card while CARD_FILE holds its UID in hex. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define CARD_FILE "/tmp/pcsc-card"

static const char reader[] = "Stand-in Reader 0";

int SCardEstablishContext(unsigned int scope, void *reserved1, void *reserved2, intptr_t *context)
{
    *context = 1;
    return 0;
}

int SCardListReaders(intptr_t context, const char *groups, char *readers, unsigned int *length)
{
    if (*length < sizeof reader + 1)
        return 0x80100008; /* SCARD_E_INSUFFICIENT_BUFFER */
    memcpy(readers, reader, sizeof reader);
    readers[sizeof reader] = 0;
    *length = sizeof reader + 1;
    return 0;
}

int SCardConnect(intptr_t context, const char *name, unsigned int share, unsigned int protocols, intptr_t *card, unsigned int *active)
{
    FILE *f = fopen(CARD_FILE, "r");
    if (!f)
        return 0x8010000C; /* SCARD_E_NO_SMARTCARD */
    fclose(f);
    *card = 1;
    *active = 2; /* T=1 */
    return 0;
}

/* GET DATA for the UID (FF CA 00 00 00) answers the UID and 90 00; any other command 6D 00. */
int SCardTransmit(intptr_t card, const void *sendPci, const unsigned char *send, unsigned int sendLength,
                  void *recvPci, unsigned char *recv, unsigned int *recvLength)
{
    static const unsigned char getUid[] = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
    int uid = sendLength == sizeof getUid && memcmp(send, getUid, sizeof getUid) == 0;
    unsigned int n = 0, byte;
    FILE *f = fopen(CARD_FILE, "r");
    if (!f)
        return 0x80100069; /* SCARD_W_REMOVED_CARD */
    while (uid && n + 2 < *recvLength && fscanf(f, "%2x", &byte) == 1)
        recv[n++] = byte;
    fclose(f);
    recv[n++] = uid ? 0x90 : 0x6D;
    recv[n++] = 0x00;
    *recvLength = n;
    return 0;
}

int SCardDisconnect(intptr_t card, unsigned int disposition)
{
    return 0;
}

int SCardReleaseContext(intptr_t context)
{
    return 0;
}
