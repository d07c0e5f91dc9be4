/* Stand-in for the FenveDex/Genitop controller library GenitopElecDll.DLL, imported by
 * 001_CalvaRia/src/ObviVel/FenveDexGlobalFun.cs (Mono maps it to libGenitopElecDll.so).
 * No hardware: controllers are the IPINDEX entries (`id port ip`) of the working directory;
 * every display call appends one line to GenitopElecDll.log; presses are read from
 * GenitopElecDll.press, one per line, consumed:
 *   `ctrl addr`          confirm ('d'): the quantity last shown (6th comma field) in bytes 7-10,
 *                        the label's P5 flag between 0x1F bytes, then the controller number
 *   `ctrl addr c F`      special event ('c') with flag character F
 *   `ctrl addr t TEXT`   scanner read ('t')
 * Events come only from started controllers; a confirm only from a lit label. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <pthread.h>

#pragma pack(push, 1)
typedef struct { int addr; unsigned char modem_no, display_setting; unsigned char msg[300]; int len; } p3_infor;
typedef struct { int addr; unsigned char modem_no, display_setting, display_setting_Press, flag[4]; unsigned char msg[300]; int len; } p5_infor;
#pragma pack(pop)

typedef struct { int ctrl, addr, lit; char flag[5]; char msg[301]; } label_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static label_t labels[4096];
static int nlabels;
static unsigned char started[256];
static int eventWay;
static unsigned char ret[64];

static void logf_(const char *fmt, ...)
{
    FILE *f = fopen("GenitopElecDll.log", "a");
    if (!f) return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

static label_t *label(int ctrl, int addr, int add)
{
    for (int i = 0; i < nlabels; i++)
        if (labels[i].ctrl == ctrl && labels[i].addr == addr) return &labels[i];
    if (!add || nlabels == 4096) return NULL;
    label_t *l = &labels[nlabels++];
    memset(l, 0, sizeof *l);
    l->ctrl = ctrl; l->addr = addr;
    return l;
}

static void copymsg(char *dst, const unsigned char *src, int len)
{
    if (len < 0) len = 0;
    if (len > 300) len = 300;
    memcpy(dst, src, len);
    dst[len] = 0;
}

int PickupSys_StartUp(void *hWnd, int iCtrl, const char *ip, int port)
{
    int r = -1, id, p;
    char addr[64], line[256];
    FILE *f = fopen("IPINDEX", "r");
    while (f && fgets(line, sizeof line, f))
        if (sscanf(line, "%d %d %63s", &id, &p, addr) == 3 && id == iCtrl && p == port && ip && !strcmp(addr, ip)) r = 0;
    if (f) fclose(f);
    pthread_mutex_lock(&mu);
    if (r == 0 && iCtrl >= 0 && iCtrl < 256) started[iCtrl] = 1;
    logf_("StartUp %d %s %d -> %d", iCtrl, ip ? ip : "", port, r);
    pthread_mutex_unlock(&mu);
    return r;
}

static int on(int iCtrl) { return iCtrl >= 0 && iCtrl < 256 && started[iCtrl]; }

void PickupSys_ShutDown(int iCtrl)
{
    pthread_mutex_lock(&mu);
    if (on(iCtrl)) { started[iCtrl] = 0; logf_("ShutDown %d", iCtrl); }
    pthread_mutex_unlock(&mu);
}

void PickupSysnew_Initializaton(int iCtrl)
{
    pthread_mutex_lock(&mu);
    if (on(iCtrl)) {
        for (int i = 0; i < nlabels; i++) if (labels[i].ctrl == iCtrl) labels[i].lit = 0;
        logf_("Init %d", iCtrl);
    }
    pthread_mutex_unlock(&mu);
}

/* display_setting: 0x08 blinking, 0x10 steady; neither = off */
void PickupSysnew_P3(int iCtrl, p3_infor *p, unsigned char n)
{
    pthread_mutex_lock(&mu);
    for (int i = 0; on(iCtrl) && i < n; i++) {
        label_t *l = label(iCtrl, p[i].addr, 1);
        if (!l) break;
        copymsg(l->msg, p[i].msg, p[i].len);
        l->flag[0] = 0;
        l->lit = (p[i].display_setting & 0x18) != 0;
        logf_("P3 %d %d %s %s", iCtrl, p[i].addr, l->lit ? "on" : "off", l->msg);
    }
    pthread_mutex_unlock(&mu);
}

void PickupSysnew_P5(int iCtrl, p5_infor *p, unsigned char n)
{
    pthread_mutex_lock(&mu);
    for (int i = 0; on(iCtrl) && i < n; i++) {
        label_t *l = label(iCtrl, p[i].addr, 1);
        if (!l) break;
        copymsg(l->msg, p[i].msg, p[i].len);
        memcpy(l->flag, p[i].flag, 4);
        l->flag[4] = 0;
        l->lit = (p[i].display_setting & 0x18) != 0;
        logf_("P5 %d %d %s %s %s", iCtrl, p[i].addr, l->lit ? "on" : "off", l->flag, l->msg);
    }
    pthread_mutex_unlock(&mu);
}

void PickupSysnew_T(int iCtrl, int iAddr, int iLedValue)
{
    pthread_mutex_lock(&mu);
    if (on(iCtrl)) logf_("T %d %d %s %d", iCtrl, iAddr, iLedValue ? "on" : "off", iLedValue);
    pthread_mutex_unlock(&mu);
}

void SetEventWay(int b) { eventWay = b != 0; }
int GetEventWay(void) { return eventWay; }

/* takes the first line of the press file, rewriting the rest */
static int nextpress(char *out, size_t size)
{
    FILE *f = fopen("GenitopElecDll.press", "r");
    if (!f) return 0;
    char rest[8192], line[256];
    size_t used = 0;
    int got = 0;
    rest[0] = 0;
    while (fgets(line, sizeof line, f)) {
        if (!got) {
            if (strspn(line, " \t\r\n") == strlen(line)) continue;
            snprintf(out, size, "%s", line);
            got = 1;
        } else if (used + strlen(line) < sizeof rest) {
            strcpy(rest + used, line);
            used += strlen(line);
        }
    }
    fclose(f);
    if (got) {
        f = fopen("GenitopElecDll.press.tmp", "w");
        if (f) { fputs(rest, f); fclose(f); rename("GenitopElecDll.press.tmp", "GenitopElecDll.press"); }
    }
    return got;
}

void *GetReturnContent(void)
{
    char line[256], kind = 'd', arg[64] = "";
    int ctrl, addr;
    void *r = NULL;
    pthread_mutex_lock(&mu);
    if (!nextpress(line, sizeof line)) goto done;
    line[strcspn(line, "\r\n")] = 0;
    if (sscanf(line, "%d %d %c %40s", &ctrl, &addr, &kind, arg) < 2 || !on(ctrl) || addr < 0 || addr > 9999) goto done;
    memset(ret, 0, sizeof ret);
    ret[0] = kind;
    snprintf((char *)ret + 1, 5, "%04d", addr);
    if (kind == 'c') {
        ret[5] = '0';
        ret[6] = arg[0] ? arg[0] : '0';
        ret[7] = '0' + ctrl % 10;
    } else if (kind == 't' || kind == 'u') {
        size_t n = strlen(arg) > 24 ? 24 : strlen(arg);
        ret[5] = 0x2C;
        memcpy(ret + 6, arg, n);
        ret[6 + n] = 0xFF;
        ret[7 + n] = (unsigned char)ctrl;
    } else {
        label_t *l = label(ctrl, addr, 0);
        if (!l || !l->lit) goto done;
        char *q = l->msg;
        for (int i = 0; i < 5 && q; i++) { q = strchr(q, ','); if (q) q++; }
        char qty[8];
        snprintf(qty, sizeof qty, "%-4d", q ? atoi(q) % 10000 : 0);
        int k = strnlen(l->flag, 4);
        ret[5] = ret[6] = '0';
        memcpy(ret + 7, qty, 4);
        ret[11] = 0x1F;
        memcpy(ret + 12, l->flag, k);
        ret[12 + k] = 0x1F;
        ret[13 + k] = (unsigned char)ctrl;
        l->lit = 0;
    }
    logf_("Event %s", line);
    r = ret;
done:
    pthread_mutex_unlock(&mu);
    return r;
}

/* reached by no caller of CalvaRia: exported as no-ops */
void PickupSysnew_Is(int c, int a) {}
void PickupSysnew_Z1(int c, int a) {}
void PickupSysnew_P4(int c, void *p, unsigned char n) {}
void TestDllStu(void *p, int n) {}
void PickupSysnew_G(int c, int a, const char *v) {}
void PickupSysnew_A1(int c, void *p, unsigned char n) {}
void PickupSysnew_IPSetting(int c, void *p) {}
void PickupSysnew_S(int c, void *p) {}
int GetReturnContentLen(unsigned char *p) { return 0; }
int IoTagConfig(unsigned char c, short t, unsigned char com, unsigned char *r, unsigned char d, unsigned char k, unsigned char s, unsigned char b) { return 0; }
int IoTagTransport(unsigned char c, short t, unsigned char com, unsigned char *d, short n) { return 0; }
int PickupSysnew_DisplayPic(unsigned char c, void *p, unsigned char n) { return 0; }
int PickupSysnew_NumCMD(int c, void *p, unsigned char n) { return 0; }
int PickupSysnew_extSend(int c, void *p, unsigned char n) { return 0; }
void PickupSysnew_Manage(int c) {}
void PickupSysnew_GetVerf(int c, int a, unsigned char l) {}
void PickupSysnew_M2(int c, void *p, unsigned char n) {}
