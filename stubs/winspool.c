/*
 * Stand-in for the Windows print spooler (winspool.drv) and the LX500 label printer behind it.
 *
 * Built on Linux into libwinspool.drv.so beside the test assembly, where Mono finds it for
 * [DllImport("winspool.drv")]. It exports the spooler calls the printer library makes (strings
 * arrive as UTF-16) and a plain simulated LX500 named "LX500":
 *  - the library's commands (ESC '*' code count payload, see LX500Commands.cs) change its state;
 *    a status request is answered with the 176-byte status record (LX610Status layout,
 *    multi-byte values big-endian), read back with ReadPrinter;
 *  - a system page written at SystemPageOffset_LX500's offsets and reported in the record;
 *  - a job queue: jobs holding print data (user jobs, queued RFID writes) wait while the printer
 *    reports an error other than low ink and print as soon as it has none; SetPrinter purge empties it; jobs of
 *    commands only reach the printer at once;
 *  - an RFID module keeping the memory of the tag on the label at the RFID position, answering
 *    READ, WRITE EPCID, READ HEX / WRITE HEX, ATTRIBUTE FIELDSTRENGTH and VERSION;
 *  - other printers the spooler lists, each with its USB serial number.
 * A paper move or maintenance command makes the printer report Busy for one status read.
 * Every printed label uses 2,000,000 cyan, 1,000,000 magenta and 500,000 yellow spits.
 * Tests set the conditions with StubControl(key, value) and read with StubQuery(key, ...).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>
#include <ctype.h>

typedef int32_t BOOL;
#define TRUE 1
#define FALSE 0

/* ---------- status record, the layout of LX610Status (Pack = 1, chars one byte) ---------- */
#pragma pack(push, 1)
typedef struct {
    uint8_t start, numMesgBytes, recordType, recordNum;
    char versionDate[16];
    char checksumFW[4];
    uint8_t pgaVersion;
    char usbSerialNum[4];
    uint8_t modelNumber, oemid, systemMode, cartridgeType, systemStatus;
    uint8_t errorFlag[3];
    uint8_t tofSensorMode, presMode, presentDelay;
    int8_t tofOffset, horzOffset, presentOffset, cutterOffset;
    uint8_t factoryTOFOffset[2], factoryHorzOffset[2], factoryPresentOffset[2], factoryCutterOffset[2];
    uint8_t tofSensorCal, paperOutCal, paperPresentFlag, clampStatus;
    uint8_t cartridgeChanges[2], monoCartridgeChanges[2];
    uint8_t totalPrints[4], yellowSpits[4], magentaSpits[4], cyanMonoSpits[4];
    uint8_t feedSpeed, printSpeed, reverseFeedSpeed, cartridgeStatus;
    uint8_t cartridgeChangePos[2];
    uint8_t logIDCart1, alignNeededCart;
    uint8_t alignCMYKHorz, alignCMYKVert, alignColorNearBidi, alignColorFarBidi, alignBlackBidi, alignSkew;
    uint8_t cartridgeOEMID[2], cartridgeOEMIDAllowed[2];
    uint8_t horizontalScanEnabled;
    uint8_t horizontalScanOffset[2], scannedHorizontalOffset[2];
    uint8_t ambientTemp, headTemp, headTSROffset, headTSRValue, cartridgeCurrent;
    uint8_t tofSensorValue, paperOutValue, aaSensorValue, aaSensorCal;
    uint8_t capTimer[2];
    uint8_t penIdleTime, presentCount, jobStatus, endOfRollCheckLength, cutterMargin, maxTOFSearchDistance;
    uint8_t numLabelsPerWipe, sensorLowTOF, sensorHighTOF, fanOnTime, minLoopCal, midLoopCal, maxLoopCal;
    uint8_t filler[16];
    uint8_t feedTestCycleFlag, feedTestPWMNominal, feedTestSpeedChange;
    uint8_t fillerB[14];
    uint8_t fillerSTMicro[18];
    uint8_t checksum, end;
} Record;
#pragma pack(pop)
_Static_assert(sizeof(Record) == 176, "status record size");

/* ErrorFlags_LX500, MediaStatus, CartridgeStatus bits */
enum { ErrPaperOut = 0x0001, ErrInkLow = 0x0002, ErrCoverIsOpen = 0x0020 };
/* low ink is a warning: the printer goes on printing */
#define STOPPED(p) ((p)->errors & ~ErrInkLow)
enum { PaperIn = 0x01, PaperAtTOF = 0x02, TOFCalibrated = 0x04, LabelAtRFID = 0x08 };
enum { PenInNoPen = 0x01, PenCapped = 0x02, PenInInstallPosition = 0x04, PenDetectedAndGood = 0x08 };
/* CartridgeType numbers */
enum { CartUnknown = 0, CartNone = 1, CartRushmore = 2, CartLotus = 3, CartDXL = 4, CartPigmentDXL = 5, CartJuno = 6 };
/* the library's command codes */
enum {
    CmdHeader = 0x12, CmdStatus = 0x20, CmdFeed = 0x21, CmdAlign = 0x22, CmdClean = 0x23, CmdReject = 0x24,
    CmdOffsetPrint = 0x25, CmdMoveTag = 0x26, CmdMoveToRFID = 0x27, CmdLeftEdgeScan = 0x28, CmdFactory = 0x29,
    CmdUsbSerial = 0x2A, CmdRFIDData = 0x2B, CmdRFIDQueue = 0x2C, CmdRFIDOffset = 0x2D, CmdSystemPage = 0x2E,
    CmdRFIDReply = 0x2F
};

#define MAX_PRINTERS 8
#define MAX_JOBS 64
#define PAGE_SIZE 64
#define BANK_SIZE 32
#define TEXT_SIZE 4096

typedef struct {
    char name[64];
    int serial;
    uint16_t errors;
    uint8_t media;
    int cartridge;
    int coverOpen;
    uint8_t align;
    uint32_t totalPrints, cyan, magenta, yellow;
    uint16_t cartridgeChanges;
    uint8_t tofMode, presentMode;
    uint8_t page[PAGE_SIZE];
    int16_t rfidOffset, rfidDistance;
    uint16_t edgeScan;
    int busyReads;
    char firmware[9];
} Printer;

typedef struct {
    int id;
    char doc[128];
    int labels;
    int rfid;                   /* a queued RFID write */
    uint8_t segment;
    char data[256];
} Job;

typedef struct {
    int printer;
    char doc[128];
    uint8_t *data;
    int length, capacity;
    uint8_t reply[TEXT_SIZE];
    int replyLength;
} Handle;

static Printer printers[MAX_PRINTERS];
static int printerCount;
static Job jobs[MAX_JOBS];
static int jobCount, nextJobId = 1;
static char lastJob[128];

/* the RFID module and the tags in its field */
static int tagsInField;
static uint32_t labelNumber;
static uint8_t banks[4][BANK_SIZE];
static int epcLength;
static int fieldStrength[2];
static char pending[TEXT_SIZE];

/* ---------- helpers ---------- */

static void toAscii(const char16_t *text, char *out, int size)
{
    int i = 0;
    if (text)
        for (; text[i] && i < size - 1; i++)
            out[i] = (char)text[i];
    out[i] = 0;
}

static int u16Length(const char *text) { return (int)(strlen(text) + 1) * 2; }

static char16_t *putString(uint8_t **strings, const char *text)
{
    char16_t *start = (char16_t *)*strings;
    int i = 0;
    for (; text[i]; i++)
        start[i] = (char16_t)(unsigned char)text[i];
    start[i] = 0;
    *strings += (i + 1) * 2;
    return start;
}

static void putBE16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)(v >> 8); p[1] = (uint8_t)v; }
static void putBE32(uint8_t *p, uint32_t v) { p[0] = (uint8_t)(v >> 24); p[1] = (uint8_t)(v >> 16); p[2] = (uint8_t)(v >> 8); p[3] = (uint8_t)v; }

static uint8_t logicalId(int cartridge)
{
    switch (cartridge) {
    case CartNone: return 0;
    case CartRushmore: return 0x5F;
    case CartLotus: return 0x54;
    case CartDXL: return 0x56;
    case CartPigmentDXL: return 0x59;
    case CartJuno: return 0x64;
    default: return 0x01;      /* a cartridge the printer does not know */
    }
}

static void factoryPage(Printer *p)
{
    memset(p->page, 0, PAGE_SIZE);
    putBE16(p->page + 1, 800);      /* TOF distance */
    putBE16(p->page + 5, 4480);     /* present distance */
    putBE16(p->page + 7, 1200);     /* cutter distance */
    putBE16(p->page + 9, 2400);     /* pen change position */
    p->page[20] = 20;               /* pen idle time, half seconds */
    p->page[31] = 5;                /* labels per wipe */
    p->tofMode = 0x01;
    p->presentMode = 0x00;
    p->rfidOffset = 0;
}

static void defaultPrinter(Printer *p, const char *name, int serial)
{
    memset(p, 0, sizeof(*p));
    snprintf(p->name, sizeof(p->name), "%s", name);
    p->serial = serial;
    p->media = PaperIn | PaperAtTOF | TOFCalibrated;
    p->cartridge = CartLotus;
    p->align = 0x80;
    p->rfidDistance = 1600;
    snprintf(p->firmware, sizeof(p->firmware), "1.8.0.3");
    factoryPage(p);
}

/* a new label reaches the RFID position: a fresh tag */
static void newLabel(void)
{
    labelNumber++;
    memset(banks, 0, sizeof(banks));
    uint8_t epc[12] = { 0xE2, 0x80, 0x11, 0x60, 0x20, 0x00, 0x00, 0x00 };
    putBE32(epc + 8, labelNumber);
    memcpy(banks[1], epc, 12);
    epcLength = 12;
    memcpy(banks[2], epc, 4);
    putBE32(banks[2] + 4, labelNumber);
}

static void resetAll(void)
{
    printerCount = 1;
    defaultPrinter(&printers[0], "LX500", 1);
    jobCount = 0;
    lastJob[0] = 0;
    tagsInField = 1;
    labelNumber = 0;
    newLabel();
    fieldStrength[0] = fieldStrength[1] = 29;
    pending[0] = 0;
}

static Printer *mainPrinter(void)
{
    if (printerCount == 0)
        resetAll();
    return &printers[0];
}

static int findPrinter(const char *name)
{
    mainPrinter();
    for (int i = 0; i < printerCount; i++)
        if (strcmp(printers[i].name, name) == 0)
            return i;
    return -1;
}

static int printLabels(Printer *p, int labels)
{
    if (STOPPED(p) || p->cartridge == CartNone || !(p->media & PaperIn))
        return 0;
    p->totalPrints += labels;
    p->cyan += 2000000u * labels;
    p->magenta += 1000000u * labels;
    p->yellow += 500000u * labels;
    p->media = PaperIn | PaperAtTOF | TOFCalibrated;
    if (p == &printers[0])
        newLabel();
    return 1;
}

static int hexToBytes(const char *hex, uint8_t *out, int max)
{
    int n = 0;
    if (*hex == 'H' || *hex == 'h')
        hex++;
    while (isxdigit((unsigned char)hex[0]) && isxdigit((unsigned char)hex[1]) && n < max) {
        unsigned v;
        sscanf(hex, "%2x", &v);
        out[n++] = (uint8_t)v;
        hex += 2;
    }
    return n;
}

static void bytesToHex(const uint8_t *bytes, int n, char *out)
{
    *out++ = 'H';
    for (int i = 0; i < n; i++)
        out += sprintf(out, "%02X", bytes[i]);
    *out = 0;
}

/* queued jobs print, in order, while no error stops the printer */
static void processQueue(void)
{
    Printer *p = mainPrinter();
    while (jobCount > 0 && !STOPPED(p)) {
        Job *job = &jobs[0];
        if (job->rfid) {
            uint8_t data[BANK_SIZE];
            int n = hexToBytes(job->data, data, BANK_SIZE);
            if (job->segment < 4 && tagsInField == 1) {
                memcpy(banks[job->segment], data, n);
                if (job->segment == 1)
                    epcLength = n;
            }
        } else if (!printLabels(p, job->labels)) {
            break;
        }
        memmove(jobs, jobs + 1, sizeof(Job) * --jobCount);
    }
}

static void queueJob(const char *doc, int labels, int rfid, uint8_t segment, const char *data)
{
    if (jobCount == MAX_JOBS)
        return;
    Job *job = &jobs[jobCount++];
    memset(job, 0, sizeof(*job));
    job->id = nextJobId++;
    snprintf(job->doc, sizeof(job->doc), "%s", doc);
    job->labels = labels;
    job->rfid = rfid;
    job->segment = segment;
    snprintf(job->data, sizeof(job->data), "%s", data ? data : "");
    processQueue();
}

/* ---------- the status record ---------- */

static void buildRecord(Printer *p, uint8_t *out)
{
    Record r;
    memset(&r, 0, sizeof(r));
    r.start = 0x02;
    r.numMesgBytes = sizeof(Record) - 4;
    r.recordType = 'S';
    r.recordNum = 'P';
    snprintf(r.versionDate, sizeof(r.versionDate), "%-8s", p->firmware);
    memcpy(r.versionDate + 8, "20240115", 8);
    r.pgaVersion = 0x14;
    char serial[8];
    snprintf(serial, sizeof(serial), "%04d", p->serial % 10000);
    memcpy(r.usbSerialNum, serial, 4);
    r.modelNumber = 0x04;
    r.systemMode = p->page[27] & 0x7F;
    r.cartridgeType = logicalId(p->cartridge);
    r.systemStatus = p->busyReads > 0 ? 'B' : 'I';
    if (p->busyReads > 0)
        p->busyReads--;
    r.errorFlag[0] = (uint8_t)p->errors;
    r.errorFlag[1] = (uint8_t)(p->errors >> 8);
    r.tofSensorMode = p->tofMode;
    r.presMode = p->presentMode;
    r.presentDelay = p->page[19];
    r.tofOffset = (int8_t)p->page[13];
    r.horzOffset = (int8_t)p->page[14];
    r.presentOffset = (int8_t)p->page[15];
    r.cutterOffset = (int8_t)p->page[16];
    memcpy(r.factoryTOFOffset, p->page + 1, 2);
    memcpy(r.factoryHorzOffset, p->page + 3, 2);
    memcpy(r.factoryPresentOffset, p->page + 5, 2);
    memcpy(r.factoryCutterOffset, p->page + 7, 2);
    r.paperPresentFlag = p->media;
    putBE16(r.cartridgeChanges, p->cartridgeChanges);
    putBE32(r.totalPrints, p->totalPrints);
    putBE32(r.yellowSpits, p->yellow);
    putBE32(r.magentaSpits, p->magenta);
    putBE32(r.cyanMonoSpits, p->cyan);
    if (p->coverOpen)
        r.cartridgeStatus = PenInInstallPosition;
    else
        r.cartridgeStatus = p->cartridge == CartNone ? PenInNoPen : (PenDetectedAndGood | PenCapped);
    memcpy(r.cartridgeChangePos, p->page + 9, 2);
    r.logIDCart1 = logicalId(p->cartridge);
    r.alignNeededCart = p->align;
    memcpy(r.cartridgeOEMIDAllowed, p->page + 24, 2);
    r.horizontalScanEnabled = p->edgeScan > 0;
    memcpy(r.horizontalScanOffset, p->page + 11, 2);
    memcpy(r.capTimer, p->page + 17, 2);
    r.penIdleTime = p->page[20];
    r.presentCount = p->page[26];
    r.endOfRollCheckLength = p->page[29];
    r.maxTOFSearchDistance = p->page[30];
    r.numLabelsPerWipe = p->page[31];
    putBE16(r.filler + 0, (uint16_t)p->rfidOffset);
    putBE16(r.filler + 2, (uint16_t)p->rfidDistance);
    putBE16(r.filler + 4, (uint16_t)(p->rfidDistance + p->rfidOffset));
    snprintf((char *)r.fillerSTMicro, sizeof(r.fillerSTMicro), "LX5-%06d", (int)(p - printers) + 100);
    uint8_t *bytes = (uint8_t *)&r;
    uint8_t sum = 0;
    for (int i = 1; i < (int)sizeof(Record) - 2; i++)
        sum += bytes[i];
    r.checksum = sum;
    r.end = 0x03;
    memcpy(out, &r, sizeof(r));
}

/* ---------- the RFID module ---------- */

static void rfidCommand(const char *text)
{
    char cmd[512], lines[1024] = "", echo[512];
    snprintf(cmd, sizeof(cmd), "%s", text);
    int n = (int)strlen(cmd);
    while (n > 0 && isspace((unsigned char)cmd[n - 1]))
        cmd[--n] = 0;
    snprintf(echo, sizeof(echo), "%s", cmd);
    int bank, start, count, a, b;
    char hex[BANK_SIZE * 2 + 2];
    uint8_t data[BANK_SIZE];

    if (strcmp(cmd, "READ") == 0) {
        if (tagsInField >= 1) {
            bytesToHex(banks[1], epcLength, hex);
            strcat(lines, hex);
            strcat(lines, "\r\n");
        }
        if (tagsInField == 2) {
            uint8_t other[12];
            memcpy(other, banks[1], 12);
            putBE32(other + 8, labelNumber + 1);
            bytesToHex(other, 12, hex);
            strcat(lines, hex);
            strcat(lines, "\r\n");
        }
    } else if (strncmp(cmd, "READ HEX(", 9) == 0 && sscanf(cmd, "READ HEX(%d:%d,%d)", &bank, &start, &count) == 3) {
        if (tagsInField != 1 || bank < 0 || bank > 3 || start < 0 || count < 0 || start + count > BANK_SIZE)
            strcat(lines, "ERROR\r\n");
        else {
            bytesToHex(banks[bank] + start, count, hex);
            strcat(lines, hex);
            strcat(lines, "\r\n");
        }
    } else if (strncmp(cmd, "WRITE EPCID=", 12) == 0) {
        const char *value = cmd + 12;
        while (*value == ' ')
            value++;
        n = hexToBytes(value, data, BANK_SIZE);
        if (tagsInField != 1 || n == 0)
            strcat(lines, "ERROR\r\n");
        else {
            memcpy(banks[1], data, n);
            epcLength = n;
            strcat(lines, "WROK\r\n");
        }
    } else if (strncmp(cmd, "WRITE HEX(", 10) == 0 && sscanf(cmd, "WRITE HEX(%d:%d,%d)", &bank, &start, &count) == 3) {
        const char *value = strchr(cmd, '=');
        value = value ? value + 1 : "";
        while (*value == ' ')
            value++;
        n = hexToBytes(value, data, BANK_SIZE);
        if (tagsInField != 1 || bank < 0 || bank > 3 || start < 0 || n < count || start + count > BANK_SIZE)
            strcat(lines, "ERROR\r\n");
        else {
            memcpy(banks[bank] + start, data, count);
            if (bank == 1 && start + count > epcLength)
                epcLength = start + count;
            strcat(lines, "WROK\r\n");
        }
    } else if (strncmp(cmd, "ATTRIBUTE FIELDSTRENGTH", 23) == 0) {
        if (sscanf(cmd + 23, "=%dDB,%dDB", &a, &b) == 2) {
            fieldStrength[0] = a;
            fieldStrength[1] = b;
        }
        snprintf(echo, sizeof(echo), "ATTRIBUTE");
        sprintf(lines, "FIELDSTRENGTH=%dDB,%dDB\r\n", fieldStrength[0], fieldStrength[1]);
    } else if (strcmp(cmd, "VERSION") == 0) {
        strcat(lines, "VERSION=1.8.0.3\r\n");
    } else {
        strcat(lines, "ERROR\r\n");
    }
    int used = (int)strlen(pending);
    snprintf(pending + used, sizeof(pending) - used, "OK>\r\n%s\r\n%s\r\nOK>", echo, lines);
}

/* ---------- the printer's commands ---------- */

static void runCommand(Handle *h, Printer *p, int code, const uint8_t *payload, int n)
{
    int isMain = p == &printers[0];
    char text[260];
    switch (code) {
    case CmdHeader: {
        /* LX500PrintHeader: its 28 message bytes; the last is the checksum of all 32 */
        uint8_t sum = 0x1B + 0x2A + 0x12 + (uint8_t)n;
        for (int i = 0; i < n - 1; i++)
            sum += payload[i];
        if (n != 28 || sum != payload[n - 1])
            break;
        if (payload[1] != 0xFF)
            p->presentMode = payload[1];
        if (payload[3] != 0xFF)
            p->tofMode = payload[3];
        break;
    }
    case CmdStatus:
        if (isMain)
            processQueue();
        buildRecord(p, h->reply);
        h->replyLength = sizeof(Record);
        break;
    case CmdFeed:
        if (p->media & PaperIn) {
            p->media = PaperIn | PaperAtTOF | TOFCalibrated;
            if (isMain)
                newLabel();
            p->busyReads = 1;
        }
        break;
    case CmdMoveToRFID:
        if (p->media & PaperIn) {
            p->media = PaperIn | TOFCalibrated | LabelAtRFID;
            p->busyReads = 1;
        }
        break;
    case CmdMoveTag:
        if (p->media & PaperIn)
            p->busyReads = 1;
        break;
    case CmdAlign:
        if (printLabels(p, 1)) {
            p->align = 0x80;
            p->busyReads = 1;
        }
        break;
    case CmdReject:
    case CmdOffsetPrint:
        if (printLabels(p, 1))
            p->busyReads = 1;
        break;
    case CmdClean:
        if (p->cartridge != CartNone && !p->coverOpen) {
            p->cyan += 100000;
            p->magenta += 100000;
            p->yellow += 100000;
            p->busyReads = 1;
        }
        break;
    case CmdLeftEdgeScan:
        if (n == 2)
            p->edgeScan = (uint16_t)(payload[0] << 8 | payload[1]);
        break;
    case CmdFactory:
        factoryPage(p);
        break;
    case CmdUsbSerial:
        memcpy(text, payload, n < 8 ? n : 8);
        text[n < 8 ? n : 8] = 0;
        p->serial = atoi(text);
        break;
    case CmdRFIDOffset:
        if (n == 2)
            p->rfidOffset = (int16_t)(payload[0] << 8 | payload[1]);
        break;
    case CmdSystemPage:
        if (n >= 2 && payload[0] + n - 1 <= PAGE_SIZE)
            memcpy(p->page + payload[0], payload + 1, n - 1);
        break;
    case CmdRFIDData:
        if (isMain) {
            memcpy(text, payload, n);
            text[n] = 0;
            rfidCommand(text);
        }
        break;
    case CmdRFIDReply:
        h->replyLength = isMain ? (int)strlen(pending) : 0;
        memcpy(h->reply, pending, h->replyLength);
        pending[0] = 0;
        break;
    }
}

/* A job of commands only reaches the printer at once; a job with print data (or a queued RFID
 * write) goes to the queue. */
static void endJob(Handle *h)
{
    if (h->printer >= printerCount)
        return;
    Printer *p = &printers[h->printer];
    if (h->printer == 0)
        snprintf(lastJob, sizeof(lastJob), "%s", h->doc);
    int commands = h->length >= 4 && h->data[0] == 0x1B && h->data[1] == 0x2A && h->data[2] != CmdRFIDQueue;
    if (!commands) {
        if (h->printer != 0)
            return;
        if (h->length >= 5 && h->data[0] == 0x1B && h->data[1] == 0x2A) {
            char data[256];
            int n = h->data[3] - 1;
            memcpy(data, h->data + 5, n);
            data[n] = 0;
            queueJob(h->doc, 0, 1, h->data[4], data);
        } else {
            queueJob(h->doc, 1, 0, 0, NULL);
        }
        return;
    }
    for (int pos = 0; pos + 4 <= h->length && h->data[pos] == 0x1B && h->data[pos + 1] == 0x2A;) {
        int n = h->data[pos + 3];
        if (pos + 4 + n > h->length)
            break;
        runCommand(h, p, h->data[pos + 2], h->data + pos + 4, n);
        pos += 4 + n;
    }
}

/* ---------- winspool.drv ---------- */

BOOL OpenPrinterW(const char16_t *name, void **handle, void *defaults)
{
    char ascii[64];
    toAscii(name, ascii, sizeof(ascii));
    int index = findPrinter(ascii);
    *handle = NULL;
    if (index < 0)
        return FALSE;
    Handle *h = calloc(1, sizeof(Handle));
    h->printer = index;
    *handle = h;
    return TRUE;
}

BOOL ClosePrinter(void *handle)
{
    Handle *h = handle;
    if (!h)
        return FALSE;
    free(h->data);
    free(h);
    return TRUE;
}

typedef struct { const char16_t *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1;

int32_t StartDocPrinterW(void *handle, int32_t level, DOC_INFO_1 *info)
{
    Handle *h = handle;
    if (!h || level != 1 || !info)
        return 0;
    toAscii(info->pDocName, h->doc, sizeof(h->doc));
    h->length = 0;
    return nextJobId++;
}

BOOL StartPagePrinter(void *handle) { return handle != NULL; }
BOOL EndPagePrinter(void *handle) { return handle != NULL; }

BOOL WritePrinter(void *handle, const void *buffer, int32_t count, int32_t *written)
{
    Handle *h = handle;
    *written = 0;
    if (!h || count < 0)
        return FALSE;
    if (h->length + count > h->capacity) {
        h->capacity = (h->length + count) * 2 + 64;
        h->data = realloc(h->data, h->capacity);
    }
    memcpy(h->data + h->length, buffer, count);
    h->length += count;
    *written = count;
    return TRUE;
}

BOOL EndDocPrinter(void *handle)
{
    Handle *h = handle;
    if (!h)
        return FALSE;
    endJob(h);
    h->length = 0;
    return TRUE;
}

BOOL ReadPrinter(void *handle, void *buffer, int32_t count, int32_t *read)
{
    Handle *h = handle;
    *read = 0;
    if (!h)
        return FALSE;
    int n = h->replyLength < count ? h->replyLength : count;
    memcpy(buffer, h->reply, n);
    memmove(h->reply, h->reply + n, h->replyLength - n);
    h->replyLength -= n;
    *read = n;
    return TRUE;
}

typedef struct {
    uint32_t JobId;
    char16_t *pPrinterName, *pMachineName, *pUserName, *pDocument, *pDatatype, *pStatus;
    uint32_t Status, Priority, Position, TotalPages, PagesPrinted;
    uint16_t Submitted[8];
} JOB_INFO_1;

BOOL EnumJobsW(void *handle, uint32_t first, uint32_t count, uint32_t level, uint8_t *buffer, uint32_t size,
               uint32_t *needed, uint32_t *returned)
{
    Handle *h = handle;
    *needed = *returned = 0;
    if (!h || level != 1)
        return FALSE;
    int listed = h->printer == 0 ? jobCount : 0;
    uint32_t total = 0;
    for (int i = 0; i < listed; i++)
        total += sizeof(JOB_INFO_1) + u16Length(jobs[i].doc) + u16Length("LX500") + u16Length("RAW");
    *needed = total;
    if (size < total)
        return FALSE;
    uint8_t *strings = buffer + listed * sizeof(JOB_INFO_1);
    for (int i = 0; i < listed; i++) {
        JOB_INFO_1 *info = (JOB_INFO_1 *)buffer + i;
        memset(info, 0, sizeof(*info));
        info->JobId = jobs[i].id;
        info->pPrinterName = putString(&strings, "LX500");
        info->pDocument = putString(&strings, jobs[i].doc);
        info->pDatatype = putString(&strings, "RAW");
        info->Status = STOPPED(&printers[0]) ? 0x02 : 0;   /* JOB_STATUS_ERROR while held */
        info->Position = i + 1;
        info->TotalPages = jobs[i].labels;
    }
    *returned = listed;
    return TRUE;
}

BOOL SetPrinterW(void *handle, uint32_t level, void *info, uint32_t command)
{
    Handle *h = handle;
    if (!h || command != 3)     /* PRINTER_CONTROL_PURGE */
        return FALSE;
    if (h->printer == 0)
        jobCount = 0;
    return TRUE;
}

typedef struct { char16_t *pPrinterName, *pServerName; uint32_t Attributes; } PRINTER_INFO_4;

BOOL EnumPrintersW(uint32_t flags, const char16_t *name, uint32_t level, uint8_t *buffer, uint32_t size,
                   uint32_t *needed, uint32_t *returned)
{
    *needed = *returned = 0;
    if (level != 4)
        return FALSE;
    mainPrinter();
    uint32_t total = 0;
    for (int i = 0; i < printerCount; i++)
        total += sizeof(PRINTER_INFO_4) + u16Length(printers[i].name);
    *needed = total;
    if (size < total)
        return FALSE;
    uint8_t *strings = buffer + printerCount * sizeof(PRINTER_INFO_4);
    for (int i = 0; i < printerCount; i++) {
        PRINTER_INFO_4 *info = (PRINTER_INFO_4 *)buffer + i;
        info->pPrinterName = putString(&strings, printers[i].name);
        info->pServerName = NULL;
        info->Attributes = 0x40;    /* PRINTER_ATTRIBUTE_LOCAL */
    }
    *returned = printerCount;
    return TRUE;
}

BOOL GetPrinterDriverW(void *handle, const char16_t *environment, uint32_t level, uint8_t *buffer, uint32_t size,
                       uint32_t *needed)
{
    const char *driver = "Torlafen LX500";
    *needed = sizeof(char16_t *) + u16Length(driver);
    if (!handle || level != 1 || size < *needed)
        return FALSE;
    uint8_t *strings = buffer + sizeof(char16_t *);
    *(char16_t **)buffer = putString(&strings, driver);
    return TRUE;
}

/* ---------- the tests' controls ---------- */

int32_t StubControl(const char16_t *key16, const char16_t *value16)
{
    char key[32], value[256];
    toAscii(key16, key, sizeof(key));
    toAscii(value16, value, sizeof(value));
    Printer *p = mainPrinter();
    int number = atoi(value);
    if (strcmp(key, "reset") == 0) {
        resetAll();
    } else if (strcmp(key, "error") == 0) {
        p->errors = (uint16_t)number;
    } else if (strcmp(key, "paper") == 0) {
        p->media = number ? (PaperIn | PaperAtTOF | TOFCalibrated) : 0;
        p->errors = number ? (p->errors & ~ErrPaperOut) : (p->errors | ErrPaperOut);
    } else if (strcmp(key, "cover") == 0) {
        p->coverOpen = number;
        p->errors = number ? (p->errors | ErrCoverIsOpen) : (p->errors & ~ErrCoverIsOpen);
    } else if (strcmp(key, "cartridge") == 0) {
        if (number != p->cartridge && number != CartNone) {
            p->align = 0x00;
            p->cyan = p->magenta = p->yellow = 0;
            p->cartridgeChanges++;
        }
        p->cartridge = number;
    } else if (strcmp(key, "alignment") == 0) {
        p->align = number ? 0x00 : 0x80;
    } else if (strcmp(key, "tags") == 0) {
        tagsInField = number;
    } else if (strcmp(key, "printer") == 0) {
        char *comma = strchr(value, ',');
        if (!comma || printerCount == MAX_PRINTERS)
            return 0;
        *comma = 0;
        defaultPrinter(&printers[printerCount++], value, atoi(comma + 1));
    } else if (strcmp(key, "job") == 0) {
        char *comma = strchr(value, ',');
        if (!comma)
            return 0;
        *comma = 0;
        queueJob(value, atoi(comma + 1), 0, 0, NULL);
    } else if (strcmp(key, "firmware") == 0) {
        snprintf(p->firmware, sizeof(p->firmware), "%s", value);
    } else {
        return 0;
    }
    processQueue();
    return 1;
}

int32_t StubQuery(const char16_t *key16, char16_t *buffer, int32_t length)
{
    char key[32], value[256] = "";
    toAscii(key16, key, sizeof(key));
    Printer *p = mainPrinter();
    if (strcmp(key, "lastjob") == 0)
        snprintf(value, sizeof(value), "%s", lastJob);
    else if (strcmp(key, "firmware") == 0)
        snprintf(value, sizeof(value), "%s", p->firmware);
    else if (strcmp(key, "tag") == 0 && tagsInField > 0)
        bytesToHex(banks[1], epcLength, value);
    const char *text = value[0] == 'H' ? value + 1 : value;
    int i = 0;
    for (; text[i] && i < length - 1; i++)
        buffer[i] = (char16_t)text[i];
    if (length > 0)
        buffer[i] = 0;
    return i;
}
