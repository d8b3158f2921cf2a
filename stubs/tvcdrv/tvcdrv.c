/* Stand-in for the voice card's driver tvcdrv.dll (a device this machine lacks), built as
 * libtvcdrv.so. The card is played from the text file named by TVCDRV_LINES: one line per
 * channel, "state [callerId [dtmf]]" (0 idle, 1 ringing, 2 off-hook, 3 hung up, 4 fault).
 * The file is read again on each state query, so editing it plays a call. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAXCH 64
#define LEN 128

typedef struct {
    int state, rings, recording;
    time_t since, recStart;
    char cid[LEN], clearedCid[LEN], dtmfSeen[LEN], pending[LEN];
} Channel;

static Channel chs[MAXCH];
static int total;
static char lastErr[256];

/* Reads the channel file; returns the number of lines, or -1 when it can't be read. */
static int readLines(void)
{
    const char *path = getenv("TVCDRV_LINES");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[3 * LEN];
    int n = 0;
    if (!f) {
        snprintf(lastErr, sizeof lastErr, "cannot read channel file TVCDRV_LINES=%s", path ? path : "(unset)");
        return -1;
    }
    while (n < MAXCH && fgets(line, sizeof line, f)) {
        Channel *c = &chs[n++];
        int state = 0;
        char cid[LEN] = "", dtmf[LEN] = "";
        size_t seen = strlen(c->dtmfSeen);
        sscanf(line, "%d %127s %127s", &state, cid, dtmf);
        if (state != c->state) {
            c->state = state;
            c->since = time(NULL);
            if (state == 1)
                c->rings++;
        }
        /* a cleared caller ID stays empty until the file shows a new one */
        if (!c->clearedCid[0] || strcmp(cid, c->clearedCid) != 0) {
            strcpy(c->cid, cid);
            c->clearedCid[0] = 0;
        }
        /* keys that the dtmf field gains are pending, once */
        if (strncmp(dtmf, c->dtmfSeen, seen) != 0)
            seen = 0;
        if (strlen(c->pending) + strlen(dtmf + seen) < LEN)
            strcat(c->pending, dtmf + seen);
        strcpy(c->dtmfSeen, dtmf);
    }
    fclose(f);
    return n;
}

static int copyOut(char *buf, const char *s, int want)
{
    int n = (int)strlen(s);
    if (n > want)
        n = want;
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

static int valid(int ch) { return ch >= 0 && ch < total; }

int TvcLoadDrvA(void)
{
    int i;
    memset(chs, 0, sizeof chs);
    for (i = 0; i < MAXCH; i++)
        chs[i].since = time(NULL);
    total = readLines();
    return total < 0 ? 1 : 0;
}
void TvcFreeDrv(void) { total = 0; }
int TvcGetTotalCh(void) { return total; }
int TvcGetLastErrMsg(char *buf, int want) { return copyOut(buf, lastErr, want); }

int TvcGetChState(int ch)
{
    readLines();
    return valid(ch) ? chs[ch].state : 4;
}
int TvcGetChStateKeepTime(int ch) { return valid(ch) ? (int)(time(NULL) - chs[ch].since) : 0; }
int TvcGetRingCount(int ch) { return valid(ch) ? chs[ch].rings : 0; }
int TvcClearRingCount(int ch) { if (valid(ch)) chs[ch].rings = 0; return 0; }

int TvcGetCallerId(int ch, char *buf, int want) { return copyOut(buf, valid(ch) ? chs[ch].cid : "", want); }
int TvcClrCallerIdBuf(int ch)
{
    if (valid(ch)) {
        strcpy(chs[ch].clearedCid, chs[ch].cid);
        chs[ch].cid[0] = 0;
    }
    return 0;
}

int TvcGetDtmfStr(int ch, char *buf, int bClr)
{
    int n;
    if (!valid(ch))
        return 0;
    n = copyOut(buf, chs[ch].pending, LEN);
    if (bClr)
        chs[ch].pending[0] = 0;
    return n;
}
int TvcGetDtmfChar(int ch, char *buf, int bClr)
{
    char *p = valid(ch) ? chs[ch].pending : "";
    if (!*p)
        return 0;
    copyOut(buf, p, 1);
    if (bClr)
        memmove(p, p + 1, strlen(p));
    return 1;
}
int TvcClrRxDtmfBuf(int ch) { if (valid(ch)) chs[ch].pending[0] = 0; return 0; }
int TvcSetRxDtmfDWLDT(int ch, int bDisplay) { fprintf(stderr, "tvcdrv: channel %d DTMF DWLDT %d\n", ch, bDisplay); return 0; }
int TvcSetRxDtmfSensitive(int ch, int wLevel) { fprintf(stderr, "tvcdrv: channel %d DTMF sensitivity %d\n", ch, wLevel); return 0; }

int TvcCheckRecord(int ch) { return valid(ch) ? chs[ch].recording : 0; }
int TvcStartFileRecord(int ch, const char *szMasterFile, const char *szSlaveFile)
{
    /* RIFF/WAVE header of an empty 8 kHz 8-bit mono recording */
    static const unsigned char wav[44] = { 'R','I','F','F',36,0,0,0,'W','A','V','E','f','m','t',' ',
        16,0,0,0,1,0,1,0,0x40,0x1f,0,0,0x40,0x1f,0,0,1,0,8,0,'d','a','t','a',0,0,0,0 };
    FILE *f;
    if (!valid(ch) || !(f = fopen(szMasterFile, "wb")))
        return -1;
    fwrite(wav, 1, sizeof wav, f);
    fclose(f);
    chs[ch].recording = 1;
    chs[ch].recStart = time(NULL);
    fprintf(stderr, "tvcdrv: channel %d recording to %s\n", ch, szMasterFile);
    return 0;
}
int TvcStopRecord(int ch)
{
    if (valid(ch) && chs[ch].recording) {
        chs[ch].recording = 0;
        fprintf(stderr, "tvcdrv: channel %d recording stopped\n", ch);
    }
    return 0;
}
int TvcGetRecordTime(int ch) { return valid(ch) && chs[ch].recording ? (int)(time(NULL) - chs[ch].recStart) : 0; }
int TvcGetRecordBytes(int ch) { return TvcGetRecordTime(ch) * 8000; }

/* entries the service never calls */
int TvcGetCIDMode(int ch) { return 0; }
int TvcGetCallDirection(int ch) { return 0; }
int TvcGetEchoCount(int ch) { return 0; }
int TvcClearEchoCount(int ch) { return 0; }
int TvcSendFlash(int ch) { return 0; }
int TvcGetFlashState(int ch) { return 0; }
int TvcGetFlashTime(int ch) { return 0; }
int TvcDialOut(int ch, const char *tel_bei, const char *tel_zhu, int ucIsWaitDialTone, int uIsPolar) { return 0; }
int TvcStartRing(int ch) { return 0; }
int TvcSetDetectRemotePickup(int ch, int bDetect) { return 0; }
