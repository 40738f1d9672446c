/* Stand-in for the native wagon-number recognition engine, which cannot be had here; not the engine.
   Built as libole32.so, it answers CoCreateInstance for RailwayDispExClass with a plain engine whose
   vtables follow src/RailwayDispLibraryCOM.cs (design: ../shared/standin.md). Video is binary PPM. */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#define E_FAIL ((int)0x80004005)
#define DIGITS "0123456789"
#define ENGINE Engine *e = o->e
#define NEED if (!e->nf) return fail(e, "no video is open")
#pragma pack(4)
typedef struct { unsigned d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;
typedef struct { char *num; float acc; short type; int beg, end; short cnt; unsigned char *img; unsigned size, len; int best, cam; } Cam;
typedef struct { short wid; char *num; short type; float acc; float *digs; void *list; int dir; Cam *best; } Union;
typedef struct { char num[9]; unsigned short diff, lev; unsigned type; } ListNumber;
typedef struct { Cam *cams; unsigned ncams; Union u; unsigned mode; } RecUniq;
#pragma pack()
typedef struct { char num[9]; float acc; int beg, end, cnt; unsigned char *img; unsigned len; } Wagon;
typedef struct Ev { struct Ev *next; unsigned type; void *data; char txt[9]; } Ev;
typedef struct Engine Engine;
typedef struct { void **vt; Engine *e; } Obj;
struct Engine {
  char set[356], ini[512], err[512], win[16][64], num[9], prev[9], *list;
  Obj ex, old, **slaves;
  int ref, nslaves, errmode, w, h, nf, cur, sig, nosig, analysed, zx, zy, zw, zh, running;
  volatile int stop;
  short type, wid;
  float fps, speed, acc, digs[8];
  unsigned char *fr;
  Wagon wag;
  Cam *cams;
  ListNumber ln;
  Ev *events, *taken;
  pthread_t thread;
  pthread_mutex_t lock;
};
/* The _Settings fields in order, each led by its type: s short, f float, c char[256]. */
static const char *FIELDS = "sFrameWidth sFrameHeight sBlockWidthSize fBlockAR sMinDigitWidth sMaxDigitWidth "
  "sMinDigitHeight sMaxDigitHeight sCropLeftX sCropTopY sCropWidth sCropHeight sResizeWidth sResizeHeight "
  "sNetTemplateSize fAccur_Thresh fRotateAngle ffx ffy fcx fcy sc_width sc_height fk1 fk2 fp1 fp2 sMLeftX "
  "sMTopY sMWidth sMHeight sBLeftX sBTopY sBWidth sBHeight sBColWidth sBMatchThreshold cBoardImageFileName";
#define ACCUR_THRESH 36 /* offset of Accur_Thresh in _Settings */
static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}},
  CLSID_RailwayDispExClass = {0xBC72B1BF, 0x53A5, 0x4AE9, {0xAA, 0xFC, 0xD3, 0x1E, 0x78, 0xB6, 0x19, 0xEF}},
  IID_IRailwayDispEx = {0x1FDB7A3E, 0x0289, 0x4A1A, {0x9A, 0x2C, 0x6D, 0x51, 0x35, 0xE0, 0xA8, 0x7F}},
  IID_RailwayDispInterfaceCOM = {0x9B76DDB2, 0x68C0, 0x44A5, {0xA1, 0xDC, 0xC1, 0xDD, 0xDD, 0x30, 0x82, 0xD6}};
static unsigned Release(Obj *o);

static int fail(Engine *e, const char *fmt, ...) {
  va_list a;
  va_start(a, fmt);
  vsnprintf(e->err, sizeof e->err, fmt, a);
  va_end(a);
  return e->errmode ? 0 : E_FAIL;
}
static long frameSize(Engine *e) { return (long)e->w * e->h * 3; }
static unsigned char *frame(Engine *e) { return e->fr + e->cur * frameSize(e); }
static int go(Engine *e, long to) {
  if (to < 0 || to >= e->nf) return fail(e, "frame %ld is outside the video of %d frames", to, e->nf);
  e->cur = to;
  return 0;
}
/* The current frame as PPM into out (when not NULL); returns its size. */
static unsigned ppm(Engine *e, unsigned char *out) {
  char head[40];
  unsigned n = sprintf(head, "P6\n%d %d\n255\n", e->w, e->h);
  if (out) memcpy(out, head, n), memcpy(out + n, frame(e), frameSize(e));
  return n + frameSize(e);
}
static void save(Engine *e, FILE *f) {
  unsigned char *b = malloc(ppm(e, NULL));
  fwrite(b, 1, ppm(e, b), f);
  free(b);
}
static void push(Engine *e, unsigned type, void *data, const char *txt) {
  Ev *v = calloc(1, sizeof *v), **p;
  v->type = type;
  v->data = txt ? strcpy(v->txt, txt) : data;
  pthread_mutex_lock(&e->lock);
  for (p = &e->events; *p; p = &(*p)->next);
  *p = v;
  pthread_mutex_unlock(&e->lock);
}
static int analyse(Engine *e) {
  NEED;
  unsigned char *f = frame(e);
  int x0 = e->w, y0 = e->h, x1 = 0, y1 = 0, same = 1;
  for (long i = 0; i < frameSize(e); i++) {
    same &= f[i] == f[0];
    if (!f[i]) continue;
    int x = i / 3 % e->w, y = i / 3 / e->w;
    if (x < x0) x0 = x;
    if (y < y0) y0 = y;
    if (x >= x1) x1 = x + 1;
    if (y >= y1) y1 = y + 1;
  }
  if (x0 > x1) x0 = y0 = x1 = y1 = 0;
  e->sig = !same;
  e->nosig = same ? e->nosig + 1 : 0;
  e->speed = e->analysed ? (x0 - e->zx) * e->fps : 0;
  e->analysed = 1;
  e->zx = x0, e->zy = y0, e->zw = x1 - x0, e->zh = y1 - y0;
  return 0;
}
/* The first run of 8 digit bytes, its check digit, the event of a new number and the wagon's record. */
static void recognize(Engine *e) {
  unsigned char *f = frame(e);
  long i, run = 0;
  int sum = 0, k, p;
  for (i = 0; e->nf && i < frameSize(e) && run < 8; i++) run = f[i] >= '0' && f[i] <= '9' ? run + 1 : 0;
  e->num[0] = 0, e->acc = 0, e->type = 0;
  if (run < 8) return;
  for (f += i - 8, k = 0; k < 7; k++) p = (f[k] - '0') * (k % 2 ? 1 : 2), sum += p / 10 + p % 10;
  float acc = f[7] - '0' == (10 - sum % 10) % 10 ? 1 : 0.5f;
  if (acc < *(float *)(e->set + ACCUR_THRESH)) return;
  memcpy(e->num, f, 8);
  e->acc = acc, e->type = 1;
  if (strcmp(e->num, e->prev)) strcpy(e->prev, e->num), push(e, 1, NULL, e->num);
  if (strcmp(e->num, e->wag.num)) {
    strcpy(e->wag.num, e->num);
    e->wag.acc = acc, e->wag.beg = e->cur, e->wag.cnt = 0;
    e->wag.img = realloc(e->wag.img, ppm(e, NULL));
    e->wag.len = ppm(e, e->wag.img);
  }
  e->wag.end = e->cur, e->wag.cnt++;
}
static int lev(const char *a, const char *b, int lb) {
  int d[9], la = strlen(a), i, j, diag, up;
  for (j = 0; j <= lb; j++) d[j] = j;
  for (i = 1; i <= la; i++)
    for (diag = d[0]++, j = 1; j <= lb; j++) {
      up = d[j];
      d[j] = diag + (a[i - 1] != b[j - 1]);
      if (up + 1 < d[j]) d[j] = up + 1;
      if (d[j - 1] + 1 < d[j]) d[j] = d[j - 1] + 1;
      diag = up;
    }
  return d[lb];
}
static int ini(Engine *e, const char *name) {
  FILE *f = fopen(name, "r");
  char line[512], *v;
  if (!f) return fail(e, "cannot open settings file %s", name);
  if (name != e->ini) snprintf(e->ini, sizeof e->ini, "%s", name);
  while (fgets(line, sizeof line, f)) {
    if (!(v = strchr(line, '='))) continue;
    *v++ = 0;
    v[strcspn(v, "\r\n")] = 0;
    const char *p = FIELDS;
    for (int off = 0, len; *p; p += len + (p[len] == ' ')) {
      len = strcspn(p, " ");
      if (*p == 'f') off = (off + 3) & ~3;
      if (len - 1 == (int)strlen(line) && !strncmp(p + 1, line, len - 1)) {
        char *at = e->set + off;
        if (*p == 's') *(short *)at = atoi(v);
        else if (*p == 'f') *(float *)at = atof(v);
        else snprintf(at, 256, "%s", v);
      }
      off += *p == 's' ? 2 : 4;
    }
  }
  fclose(f);
  return 0;
}

static int AddSlave(Obj *o, Obj *slave) {
  ENGINE;
  e->slaves = realloc(e->slaves, (e->nslaves + 1) * sizeof *e->slaves);
  e->slaves[e->nslaves++] = slave;
  slave->e->ref++;
  return 0;
}
static int DeleteSlave(Obj *o, Obj *slave) {
  ENGINE;
  for (int i = 0; i < e->nslaves; i++)
    if (e->slaves[i]->e == slave->e) {
      Release(e->slaves[i]);
      memmove(e->slaves + i, e->slaves + i + 1, (--e->nslaves - i) * sizeof *e->slaves);
      return 0;
    }
  return fail(e, "the slave is not in the list");
}
static int ClearSlaveList(Obj *o) { ENGINE; while (e->nslaves) Release(e->slaves[--e->nslaves]); return 0; }
static int AnalyseFrame(Obj *o, unsigned mode) { return analyse(o->e); }
static int RecognizeFrame(Obj *o) {
  ENGINE;
  NEED;
  recognize(e);
  for (int i = 0; i < e->nslaves; i++) recognize(e->slaves[i]->e);
  return 0;
}
static int CloseStream(Obj *o) {
  ENGINE;
  free(e->fr);
  e->fr = NULL, e->nf = e->cur = e->w = e->h = 0;
  return 0;
}
static int OpenStream(Obj *o, const char *name, unsigned mode, void *boardInputsCfg) {
  ENGINE;
  FILE *f = fopen(name, "rb");
  int w, h, max;
  if (!f) return fail(e, "cannot open video %s", name);
  CloseStream(o);
  while (fscanf(f, " P6%d%d%d%*c", &w, &h, &max) == 3 && (!e->nf || (w == e->w && h == e->h))) {
    e->w = w, e->h = h;
    e->fr = realloc(e->fr, (e->nf + 1) * frameSize(e));
    if (fread(e->fr + e->nf * frameSize(e), 3, w * h, f) < (size_t)(w * h)) break;
    e->nf++;
  }
  fclose(f);
  return e->nf ? 0 : fail(e, "no PPM frames in %s", name);
}
static int OpenMemoryStream(Obj *o, unsigned char *buffer, short height, short width, unsigned maxLength, unsigned mode, void *boardInputsCfg) {
  ENGINE;
  CloseStream(o);
  e->h = height, e->w = width, e->nf = maxLength;
  e->fr = malloc(e->nf * frameSize(e));
  memcpy(e->fr, buffer, e->nf * frameSize(e));
  return 0;
}
static int GetSourceFrameInfo(Obj *o, short *height, short *width, short *channels) {
  *height = o->e->h, *width = o->e->w, *channels = 3;
  return 0;
}
static int GetCurrentFrame(Obj *o, unsigned *currFrame) { *currFrame = o->e->cur; return 0; }
/* QueryFrame, IncCurrFrame and PushFrameMem */
static int StepOn(Obj *o) { return go(o->e, o->e->cur + 1L); }
static int DecCurrFrame(Obj *o) { return go(o->e, o->e->cur - 1L); }
static int RewindF(Obj *o) { return go(o->e, 0); }
static int SetCurrentFrame(Obj *o, unsigned *value) { return go(o->e, *value); }
static int Next(Obj *o) { int r = StepOn(o); if (!r) r = analyse(o->e); return r ? r : RecognizeFrame(o); }
static int GetFindedBoardZone(Obj *o, short *x, short *y, short *width, short *height, float *ratio) {
  ENGINE;
  *x = e->zx, *y = e->zy, *width = e->zw, *height = e->zh;
  *ratio = e->zh ? (float)e->zw / e->zh : 0;
  return 0;
}
static int IsSignalDetected(Obj *o, int *checkResult, int *noSignalFrames) {
  *checkResult = o->e->sig, *noSignalFrames = o->e->nosig;
  return 0;
}
static int GetTrainSpeed(Obj *o, float *speedV) { *speedV = o->e->speed; return 0; }
static int SetProcessMode(Obj *o, float fps, unsigned mode, void *scanParams) { o->e->fps = fps; return 0; }
static int GetFrameImage(Obj *o, unsigned char *buffer, unsigned bufferSize, short quality, unsigned *compSize, unsigned mode) {
  ENGINE;
  NEED;
  *compSize = ppm(e, NULL);
  if (bufferSize < *compSize) return fail(e, "the image needs %u bytes, the buffer has %u", *compSize, bufferSize);
  ppm(e, buffer);
  return 0;
}
static int SaveFrame(Obj *o, const char *fileName, short mode) {
  ENGINE;
  NEED;
  FILE *f = fopen(fileName, "wb");
  if (!f) return fail(e, "cannot write %s", fileName);
  save(e, f);
  fclose(f);
  return 0;
}
static int CreateVideoWriter(Obj *o, const char *fileName, const char *fourcc, double fps, short height, short width, int quality, short mode, FILE **writerID) {
  *writerID = fopen(fileName, "wb");
  return *writerID ? 0 : fail(o->e, "cannot write %s", fileName);
}
static int WriteFrame(Obj *o, FILE *writerID) { ENGINE; NEED; save(e, writerID); return 0; }
static int ReleaseVideoWriter(Obj *o, FILE *writerID) { fclose(writerID); return 0; }
static int LoadSettings(Obj *o, void *set) { memcpy(o->e->set, set, sizeof o->e->set); return 0; }
static int GetCurrentSettings(Obj *o, void *set) { memcpy(set, o->e->set, sizeof o->e->set); return 0; }
static int LoadSettingsFromFile(Obj *o, const char *iniFileName) { return ini(o->e, iniFileName); }
static int LoadCurrentSettings(Obj *o) {
  ENGINE;
  return *e->ini ? ini(e, e->ini) : fail(e, "no settings file has been loaded");
}
static int GetLastError(Obj *o, char *errMsg) { strcpy(errMsg, o->e->err); return 0; }
static int SetErrorMode(Obj *o, unsigned errMode) { o->e->errmode = errMode; return 0; }
static int GetRecNumberStr(Obj *o, char *sNumber, short *type) {
  strcpy(sNumber, o->e->num);
  *type = o->e->type;
  return 0;
}
static int GetRecNumber(Obj *o, unsigned *recNumber) { *recNumber = strtoul(o->e->num, NULL, 10); return 0; }
static int GetRecAccuracy(Obj *o, float *accuracy) { *accuracy = o->e->acc; return 0; }
static int NewWagonHandler(Obj *o) {
  ENGINE;
  e->wid++;
  free(e->wag.img);
  memset(&e->wag, 0, sizeof e->wag);
  return 0;
}
static int SetWagonID(Obj *o, short *val) { o->e->wid = *val; return 0; }
static int GetWagonID(Obj *o, short *wagonID) { *wagonID = o->e->wid; return 0; }
static int ClearWagonNumberList(Obj *o) { free(o->e->list); o->e->list = NULL; return 0; }
static int SetWagonNumberList(Obj *o, const char *numberList) {
  ClearWagonNumberList(o);
  o->e->list = strdup(numberList);
  return 0;
}
static int GetRecUniq(Obj *o, RecUniq *gru) {
  ENGINE;
  int n = e->nslaves + 1, i, best = 0, dist = 99;
  e->cams = realloc(e->cams, n * sizeof *e->cams);
  for (i = 0; i < n; i++) {
    Wagon *w = i ? &e->slaves[i - 1]->e->wag : &e->wag;
    Cam *c = e->cams + i;
    *c = (Cam){w->num, w->acc, *w->num != 0, w->beg, w->end, w->cnt, w->img, w->len, w->len, w->beg, i};
    if (c->acc > e->cams[best].acc || (c->acc == e->cams[best].acc && c->cnt > e->cams[best].cnt)) best = i;
  }
  Cam *b = e->cams + best;
  size_t len, m, la = strlen(b->num), k;
  for (i = 0; i < 8; i++) e->digs[i] = b->acc;
  gru->cams = e->cams, gru->ncams = n;
  gru->u = (Union){e->wid, b->num, b->type, b->acc, e->digs, NULL, (e->speed > 0) - (e->speed < 0), b};
  for (char *p = e->list; p && *(p += strcspn(p, DIGITS)); p += len) {
    len = strspn(p, DIGITS), m = len < 8 ? len : 8;
    int d = lev(b->num, p, m);
    if (d >= dist) continue;
    memset(&e->ln, 0, sizeof e->ln);
    memcpy(e->ln.num, p, m);
    e->ln.lev = dist = d;
    for (k = 0; k < (la > m ? la : m); k++) e->ln.diff += k >= la || k >= m || b->num[k] != p[k];
    gru->u.list = &e->ln;
  }
  return 0;
}
static int PushEvent(Obj *o, unsigned eventType, void *eventValue) {
  push(o->e, eventType, eventValue, NULL);
  return 0;
}
static int QueryEvent(Obj *o, unsigned *eventType, void **eventData) {
  ENGINE;
  pthread_mutex_lock(&e->lock);
  free(e->taken);
  Ev *v = e->taken = e->events;
  if (v) e->events = v->next;
  pthread_mutex_unlock(&e->lock);
  *eventType = v ? v->type : 0;
  *eventData = v ? v->data : NULL;
  return 0;
}
static void *run(void *engine) {
  Engine *e = engine;
  while (!e->stop && e->cur < e->nf) {
    analyse(e);
    RecognizeFrame(&e->ex);
    if (e->cur + 1 >= e->nf) break;
    e->cur++;
  }
  push(e, 2, NULL, NULL);
  return NULL;
}
static int Start(Obj *o) {
  ENGINE;
  if (e->running) return fail(e, "already started");
  e->stop = 0;
  e->running = !pthread_create(&e->thread, NULL, run, e);
  return 0;
}
static int WaitForCompletion(Obj *o) {
  if (o->e->running) pthread_join(o->e->thread, NULL);
  o->e->running = 0;
  return 0;
}
static int Stop(Obj *o) { o->e->stop = 1; return WaitForCompletion(o); }
static int window(Engine *e, const char *name) {
  for (int i = 0; i < 16; i++)
    if (!strcmp(e->win[i], name)) return i;
  return -1;
}
static int ShowWindowOwn(Obj *o, void *hWnd, const char *name, unsigned mode) {
  ENGINE;
  int i = window(e, "");
  if (i < 0) return fail(e, "too many windows");
  snprintf(e->win[i], sizeof e->win[i], "%s", name);
  return 0;
}
static int ShowWindow(Obj *o, const char *name, short x, short y) { return ShowWindowOwn(o, NULL, name, 0); }
static int CloseWindow(Obj *o, const char *name) {
  ENGINE;
  int i = *name ? window(e, name) : -1;
  if (i < 0) return fail(e, "no window %s is shown", name);
  e->win[i][0] = 0;
  return 0;
}

static int QueryInterface(Obj *o, const GUID *iid, void **out) {
  ENGINE;
  *out = !memcmp(iid, &IID_IUnknown, 16) || !memcmp(iid, &IID_IRailwayDispEx, 16) ? &e->ex
    : !memcmp(iid, &IID_RailwayDispInterfaceCOM, 16) ? &e->old : NULL;
  if (!*out) return 0x80004002; /* E_NOINTERFACE */
  e->ref++;
  return 0;
}
static unsigned AddRef(Obj *o) { return ++o->e->ref; }
static unsigned Release(Obj *o) {
  ENGINE;
  if (--e->ref) return e->ref;
  Stop(o), ClearSlaveList(o), ClearWagonNumberList(o), CloseStream(o), NewWagonHandler(o);
  for (Ev *v = e->events, *next; v; v = next) next = v->next, free(v);
  free(e->taken), free(e->cams), free(e->slaves), free(e);
  return 0;
}
static void *VT_EX[] = {QueryInterface, AddRef, Release, AddSlave, AnalyseFrame, CloseStream, CloseWindow,
  CreateVideoWriter, DeleteSlave, GetCurrentFrame, GetCurrentSettings, GetFindedBoardZone, GetFrameImage,
  GetLastError, GetRecAccuracy, GetRecNumberStr, GetRecUniq, GetSourceFrameInfo, GetTrainSpeed, GetWagonID,
  IsSignalDetected, LoadCurrentSettings, LoadSettings, LoadSettingsFromFile, OpenMemoryStream, OpenStream,
  PushEvent, StepOn, QueryEvent, RecognizeFrame, ReleaseVideoWriter, SaveFrame, SetErrorMode, SetProcessMode,
  ShowWindow, ShowWindowOwn, Start, Stop, WaitForCompletion, WriteFrame};
static void *VT_OLD[] = {QueryInterface, AddRef, Release, AddSlave, AnalyseFrame, ClearSlaveList,
  ClearWagonNumberList, CloseStream, CloseWindow, CreateVideoWriter, DecCurrFrame, DeleteSlave, GetCurrentFrame,
  GetCurrentSettings, GetFindedBoardZone, GetFrameImage, GetLastError, GetRecAccuracy, GetRecNumber,
  GetRecNumberStr, GetRecUniq, GetSourceFrameInfo, GetTrainSpeed, GetWagonID, StepOn, IsSignalDetected,
  LoadCurrentSettings, LoadSettings, LoadSettingsFromFile, NewWagonHandler, Next, OpenMemoryStream, OpenStream,
  StepOn, RecognizeFrame, ReleaseVideoWriter, RewindF, SaveFrame, SetCurrentFrame, SetErrorMode, SetProcessMode,
  SetWagonID, SetWagonNumberList, ShowWindow, ShowWindowOwn, WriteFrame};

int CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **out) {
  *out = NULL;
  if (memcmp(clsid, &CLSID_RailwayDispExClass, 16)) return 0x80040154; /* REGDB_E_CLASSNOTREG */
  Engine *e = calloc(1, sizeof *e);
  e->ex = (Obj){VT_EX, e}, e->old = (Obj){VT_OLD, e}, e->fps = 25;
  pthread_mutex_init(&e->lock, NULL);
  return QueryInterface(&e->ex, iid, out);
}
