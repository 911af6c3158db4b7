/* STAND-IN for the Windows DLLs ole32.dll (CoCreateInstance), olepro32.dll (OleCreatePropertyFrame)
 * and user32.dll's MessageBeep, which Mono on Linux does not have. Built as libole32.dll.so.
 * CoCreateInstance asks the factory that the DShow stand-in registered for the object and hands it
 * out behind a small IUnknown proxy, so that Mono keeps it as a COM object (an RCW). The proxy's count is
 * atomic: Mono's finalizer thread releases RCWs while the UI thread uses them. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned int d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;
typedef struct IUnknown IUnknown;
typedef struct {
  int (*QueryInterface)(IUnknown *self, const GUID *iid, void **out);
  unsigned int (*AddRef)(IUnknown *self);
  unsigned int (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown { const IUnknownVtbl *vtbl; };

typedef struct { IUnknown base; int refs; IUnknown *inner; } Proxy;

static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};

static int proxy_qi(IUnknown *self, const GUID *iid, void **out) {
  Proxy *p = (Proxy *)self;
  if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) == 0) {
    __atomic_add_fetch(&p->refs, 1, __ATOMIC_SEQ_CST);
    *out = self;
    return 0;
  }
  return p->inner->vtbl->QueryInterface(p->inner, iid, out);
}
static unsigned int proxy_addref(IUnknown *self) { return __atomic_add_fetch(&((Proxy *)self)->refs, 1, __ATOMIC_SEQ_CST); }
static unsigned int proxy_release(IUnknown *self) {
  Proxy *p = (Proxy *)self;
  int left = __atomic_sub_fetch(&p->refs, 1, __ATOMIC_SEQ_CST);
  if (left == 0) {
    p->inner->vtbl->Release(p->inner);
    free(p);
  }
  return left;
}
static const IUnknownVtbl proxy_vtbl = {proxy_qi, proxy_addref, proxy_release};

typedef int (*factory_fn)(const GUID *clsid, IUnknown **unk);
typedef int (*frame_fn)(void *owner, int x, int y, const unsigned short *caption, int objects,
                        void **units, int pages, const GUID *pageids);
static factory_fn factory;
static frame_fn frame;

void StubRegister(factory_fn f, frame_fn pf) { factory = f; frame = pf; }

int CoCreateInstance(const GUID *clsid, void *outer, unsigned int ctx, const GUID *iid, void **out) {
  IUnknown *unk = NULL;
  int hr;
  *out = NULL;
  if (factory == NULL) return (int)0x80040154; /* REGDB_E_CLASSNOTREG */
  hr = factory(clsid, &unk);
  if (hr < 0 || unk == NULL) return hr < 0 ? hr : (int)0x80004002;
  Proxy *p = malloc(sizeof(Proxy));
  p->base.vtbl = &proxy_vtbl;
  p->refs = 1;
  p->inner = unk;
  hr = proxy_qi(&p->base, iid, out);
  proxy_release(&p->base);
  return hr;
}

int OleCreatePropertyFrame(void *owner, unsigned int x, unsigned int y, const unsigned short *caption,
                           unsigned int objects, void **units, unsigned int pages, const GUID *pageids,
                           unsigned int lcid, unsigned int reserved, void *pv) {
  if (frame == NULL) return (int)0x80004005; /* E_FAIL */
  return frame(owner, (int)x, (int)y, caption, (int)objects, units, (int)pages, pageids);
}

int MessageBeep(unsigned int type) {
  fputc('\a', stderr);
  return 1;
}
