/*
 * Stand-in for the SpiderMonkey engine: libmozjs24bridge.so does the work of the 24-era API with
 * SpiderMonkey 102 (Debian's libmozjs-102). One 102 context serves all the runtimes of a thread;
 * each 24-era runtime and context is a record of its own here. Every object and string handed
 * to .NET is held, unmoved, until the thread's last runtime is destroyed.
 */
#include "bridge.h"

#include <jsapi.h>
#include <jsfriendapi.h>
#include <js/CallAndConstruct.h>
#include <js/CharacterEncoding.h>
#include <js/CompilationAndEvaluation.h>
#include <js/Conversions.h>
#include <js/ErrorReport.h>
#include <js/Exception.h>
#include <js/GlobalObject.h>
#include <js/Initialization.h>
#include <js/PropertyAndElement.h>
#include <js/Realm.h>
#include <js/SourceText.h>
#include <js/String.h>

#include <algorithm>
#include <cmath>
#include <cstdlib>
#include <cstring>
#include <map>
#include <mutex>
#include <string>
#include <unordered_map>
#include <unordered_set>
#include <vector>

namespace {

const uint32_t JSOPTION_DONT_REPORT_UNCAUGHT = 0x100;
const uint32_t JSREPORT_EXCEPTION = 0x2;
const unsigned JSMSG_USER_DEFINED_ERROR = 206;
const unsigned PROPERTY_ATTRS = JSPROP_ENUMERATE | JSPROP_READONLY | JSPROP_PERMANENT;

const int TAG_SHIFT = 47;
const uint64_t PAYLOAD_MASK = 0x00007FFFFFFFFFFFULL;
enum : uint64_t {
  TAG_MAX_DOUBLE = 0x1FFF0, TAG_INT32, TAG_UNDEFINED, TAG_BOOLEAN, TAG_MAGIC, TAG_STRING, TAG_NULL,
  TAG_OBJECT
};

/* The 24-era JSErrorReport, 88 bytes. */
struct Report24 {
  const char *filename;
  void *originPrincipals;
  uint32_t lineno;
  const char *linebuf;
  const char *tokenptr;
  const char16_t *uclinebuf;
  const char16_t *uctokenptr;
  uint32_t flags;
  uint32_t errorNumber;
  const char16_t *ucmessage;
  const char16_t **messageArgs;
  int16_t exnType;
  uint32_t column;
};
static_assert(sizeof(Report24) == 88, "JSErrorReport layout");

struct Context;

struct Engine {
  JSContext *cx;
  int runtimes;
  JS::AutoDisableGenerationalGC *tenuredOnly;
  std::unordered_set<JSObject *> objects;
  std::unordered_set<JSString *> strings;
  std::unordered_map<JSString *, std::u16string> chars;
  std::vector<Context *> running;  // contexts whose script runs, innermost last
};

struct Runtime {
  Engine *engine;
  std::vector<Context *> contexts;
};

struct Context {
  Runtime *rt;
  sm_reporter reporter;
  uint32_t options;
  void *priv;
  JSObject *global;
  int running;
};

struct Root {
  int kind;
  JSContext *owner;
};

thread_local Engine *tEngine = nullptr;
bool gInitialized = false, gShutDown = false;
std::mutex gLock;  // guards gRoots, which the engines of every thread share, gClasses and JS_Init
std::unordered_map<void *, Root> gRoots;
std::map<std::string, JSClass *> gClasses;

Context *ctx(void *cx) { return static_cast<Context *>(cx); }
JSContext *jscx(void *cx) { return ctx(cx)->rt->engine->cx; }

JSObject *hold(Engine *e, JSObject *obj) {
  if (obj) e->objects.insert(obj);
  return obj;
}

JSString *hold(Engine *e, JSString *str) {
  if (str) e->strings.insert(str);
  return str;
}

uint64_t tagged(uint64_t tag, uint64_t payload) { return (tag << TAG_SHIFT) | (payload & PAYLOAD_MASK); }

uint64_t to24(Engine *e, const JS::Value &v) {
  if (v.isInt32()) return tagged(TAG_INT32, uint32_t(v.toInt32()));
  if (v.isDouble()) {
    double d = v.toDouble();
    if (std::isnan(d)) return 0x7FF8000000000000ULL;
    uint64_t bits;
    memcpy(&bits, &d, sizeof bits);
    return bits;
  }
  if (v.isBoolean()) return tagged(TAG_BOOLEAN, v.toBoolean());
  if (v.isNull()) return tagged(TAG_NULL, 0);
  if (v.isString()) return tagged(TAG_STRING, uintptr_t(hold(e, v.toString())));
  if (v.isObject()) return tagged(TAG_OBJECT, uintptr_t(hold(e, &v.toObject())));
  if (v.isMagic()) return tagged(TAG_MAGIC, 0);
  return tagged(TAG_UNDEFINED, 0);  // undefined, and the kinds the 24-era engine lacks
}

/* A string or object is wrapped for the current realm's compartment. */
bool from24(JSContext *cx, uint64_t bits, JS::MutableHandleValue v) {
  uint64_t tag = bits >> TAG_SHIFT;
  void *ptr = reinterpret_cast<void *>(bits & PAYLOAD_MASK);
  if (tag <= TAG_MAX_DOUBLE) {
    double d;
    memcpy(&d, &bits, sizeof d);
    v.setDouble(JS::CanonicalizeNaN(d));
    return true;
  }
  switch (tag) {
    case TAG_INT32: v.setInt32(int32_t(uint32_t(bits))); return true;
    case TAG_BOOLEAN: v.setBoolean(bits & 1); return true;
    case TAG_NULL: v.setNull(); return true;
    case TAG_STRING: v.setString(static_cast<JSString *>(ptr)); break;
    case TAG_OBJECT: v.setObject(*static_cast<JSObject *>(ptr)); break;
    default: v.setUndefined(); return true;
  }
  return !JS::GetCurrentRealmOrNull(cx) || JS_WrapValue(cx, v);
}

/* Enters the context's global realm when no realm is entered. */
struct AnyRealm {
  JSContext *cx;
  bool entered = false;
  JS::Realm *old = nullptr;
  explicit AnyRealm(Context *c) : cx(c->rt->engine->cx) {
    if (!JS::GetCurrentRealmOrNull(cx) && c->global) {
      old = JS::EnterRealm(cx, c->global);
      entered = true;
    }
  }
  ~AnyRealm() {
    if (entered) JS::LeaveRealm(cx, old);
  }
};

void traceHeld(JSTracer *trc, void *data) {
  Engine *e = static_cast<Engine *>(data);
  for (JSObject *obj : e->objects) JS::TraceRoot(trc, &obj, "held object");
  for (JSString *str : e->strings) JS::TraceRoot(trc, &str, "held string");
  std::lock_guard<std::mutex> lock(gLock);
  for (auto &root : gRoots) {
    if (root.second.owner != e->cx) continue;
    if (root.second.kind == 0) {
      JSObject *obj = *static_cast<JSObject **>(root.first);
      if (obj) JS::TraceRoot(trc, &obj, "object root");
    } else if (root.second.kind == 2) {
      JSString *str = *static_cast<JSString **>(root.first);
      if (str) JS::TraceRoot(trc, &str, "string root");
    } else {
      uint64_t bits = *static_cast<uint64_t *>(root.first);
      void *ptr = reinterpret_cast<void *>(bits & PAYLOAD_MASK);
      if ((bits >> TAG_SHIFT) == TAG_OBJECT) {
        JSObject *obj = static_cast<JSObject *>(ptr);
        JS::TraceRoot(trc, &obj, "value root");
      } else if ((bits >> TAG_SHIFT) == TAG_STRING) {
        JSString *str = static_cast<JSString *>(ptr);
        JS::TraceRoot(trc, &str, "value root");
      }
    }
  }
}

void destroyEngine(Engine *e) {
  {
    std::lock_guard<std::mutex> lock(gLock);
    for (auto it = gRoots.begin(); it != gRoots.end();)
      it = it->second.owner == e->cx ? gRoots.erase(it) : std::next(it);
  }
  JS_RemoveExtraGCRootsTracer(e->cx, traceHeld, e);
  e->objects.clear();
  e->strings.clear();
  e->chars.clear();
  delete e->tenuredOnly;
  JS_DestroyContext(e->cx);
  delete e;
  tEngine = nullptr;
}

void shutDownAtExit() {
  if (gShutDown) return;
  if (tEngine) destroyEngine(tEngine);
  gShutDown = true;
  JS_ShutDown();
}

std::u16string utf16(const char *utf8) {
  std::u16string out;
  for (const unsigned char *p = reinterpret_cast<const unsigned char *>(utf8); p && *p;) {
    uint32_t c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more) c &= 0x3F >> more;
    for (; more && (*p & 0xC0) == 0x80; more--) c = (c << 6) | (*p++ & 0x3F);
    if (c >= 0x10000) {
      out += char16_t(0xD800 + ((c - 0x10000) >> 10));
      c = 0xDC00 + (c & 0x3FF);
    }
    out += char16_t(c);
  }
  return out;
}

std::string utf8(const char16_t *s, size_t n) {
  std::string out;
  for (size_t i = 0; i < n; i++) {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80) {
      out += char(c);
    } else if (c < 0x800) {
      out += char(0xC0 | (c >> 6));
      out += char(0x80 | (c & 0x3F));
    } else if (c < 0x10000) {
      out += char(0xE0 | (c >> 12));
      out += char(0x80 | ((c >> 6) & 0x3F));
      out += char(0x80 | (c & 0x3F));
    } else {
      out += char(0xF0 | (c >> 18));
      out += char(0x80 | ((c >> 12) & 0x3F));
      out += char(0x80 | ((c >> 6) & 0x3F));
      out += char(0x80 | (c & 0x3F));
    }
  }
  return out;
}

int16_t exnType24(int16_t exnType) {
  static const int16_t map[] = {0, 1, 0, 2, 3, 4, 5, 6, 7};  // AggregateError counts as Error
  if (exnType >= 0 && exnType < int16_t(sizeof map / sizeof map[0])) return map[exnType];
  return exnType >= JSEXN_WARN ? -1 : 0;
}

/* Hands a 102 report (or, without one, a plain message) to the context's reporter. */
void report(Context *c, const char *message, const JSErrorReport *r, uint32_t flags) {
  if (!c->reporter) return;
  Report24 rep = {};
  std::u16string ucmessage = utf16(r && r->message() ? r->message().c_str() : message), ucline;
  std::string line;
  rep.flags = flags;
  rep.errorNumber = JSMSG_USER_DEFINED_ERROR;
  rep.ucmessage = ucmessage.c_str();
  if (r) {
    rep.filename = r->filename;
    rep.lineno = r->lineno;
    rep.column = r->column;
    rep.errorNumber = r->errorNumber;
    rep.exnType = exnType24(r->exnType);
    if (r->isWarning()) rep.flags |= 0x1;
    if (r->linebuf()) {
      ucline.assign(r->linebuf(), r->linebufLength());
      line = utf8(ucline.c_str(), ucline.size());
      rep.uclinebuf = ucline.c_str();
      rep.linebuf = line.c_str();
      rep.uctokenptr = rep.uclinebuf + r->tokenOffset();
      rep.tokenptr = rep.linebuf + utf8(rep.uclinebuf, r->tokenOffset()).size();
    }
  }
  c->reporter(c, message, &rep);
}

/* Reports the pending exception to the context's reporter and clears it. */
bool reportPending(Context *c) {
  JSContext *cx = c->rt->engine->cx;
  if (!JS_IsExceptionPending(cx)) return false;
  AnyRealm realm(c);
  JS::ExceptionStack exn(cx);
  if (!JS::StealPendingExceptionStack(cx, &exn)) return false;
  JS::ErrorReportBuilder builder(cx);
  if (!builder.init(cx, exn, JS::ErrorReportBuilder::WithSideEffects)) {
    JS_ClearPendingException(cx);
    return false;
  }
  report(c, builder.toStringResult().c_str(), builder.report(), JSREPORT_EXCEPTION);
  return true;
}

/* Runs script for a context; the outermost call reports what is left uncaught. */
template <class F>
bool runScript(Context *c, F run) {
  Engine *e = c->rt->engine;
  c->running++;
  e->running.push_back(c);
  bool ok = run();
  e->running.pop_back();
  c->running--;
  if (!ok && !c->running && !(c->options & JSOPTION_DONT_REPORT_UNCAUGHT)) reportPending(c);
  return ok;
}

Context *runningContext(JSContext *cx) {
  Engine *e = tEngine;
  if (e && !e->running.empty()) return e->running.back();
  JS_ReportErrorASCII(cx, "no context runs script on this thread");
  return nullptr;
}

/* Calls the 24-era JSNative kept in the callee's reserved slot 0. */
bool nativeTrampoline(JSContext *cx, unsigned argc, JS::Value *vp) {
  JS::CallArgs args = JS::CallArgsFromVp(argc, vp);
  Context *c = runningContext(cx);
  if (!c) return false;
  Engine *e = c->rt->engine;
  sm_native call = reinterpret_cast<sm_native>(
      js::GetFunctionNativeReserved(&args.callee(), 0).toPrivate());
  std::vector<uint64_t> v24(argc + 2);
  v24[0] = to24(e, args.calleev());
  v24[1] = to24(e, args.thisv());
  for (unsigned i = 0; i < argc; i++) v24[2 + i] = to24(e, args[i]);
  bool ok = call(c, argc, v24.data()) != 0;
  JS::RootedValue rval(cx);
  if (!from24(cx, v24[0], &rval)) return false;
  args.rval().set(rval);
  return ok;
}

/* Calls a 24-era getter (slot 0) for the property named by the atom in slot 1. */
bool accessorTrampoline(JSContext *cx, unsigned argc, JS::Value *vp, bool setter) {
  JS::CallArgs args = JS::CallArgsFromVp(argc, vp);
  Context *c = runningContext(cx);
  if (!c) return false;
  Engine *e = c->rt->engine;
  JSObject *callee = &args.callee();
  void *op = js::GetFunctionNativeReserved(callee, 0).toPrivate();
  JS::RootedObject self(cx, JS::ToObject(cx, args.thisv()));
  if (!self) return false;
  void *objSlot = hold(e, self.get());
  intptr_t idSlot = intptr_t(hold(e, js::GetFunctionNativeReserved(callee, 1).toString()));
  uint64_t value = setter ? to24(e, args.get(0)) : tagged(TAG_UNDEFINED, 0);
  bool ok = setter ? reinterpret_cast<sm_setter>(op)(c, &objSlot, &idSlot, 0, &value)
                   : reinterpret_cast<sm_getter>(op)(c, &objSlot, &idSlot, &value);
  if (setter) {
    args.rval().setUndefined();
    return ok;
  }
  JS::RootedValue rval(cx);
  if (!from24(cx, value, &rval)) return false;
  args.rval().set(rval);
  return ok;
}

bool getterTrampoline(JSContext *cx, unsigned argc, JS::Value *vp) {
  return accessorTrampoline(cx, argc, vp, false);
}

bool setterTrampoline(JSContext *cx, unsigned argc, JS::Value *vp) {
  return accessorTrampoline(cx, argc, vp, true);
}

JSObject *newFunction(JSContext *cx, JSNative trampoline, void *op, unsigned nargs,
                      unsigned flags, const char *name) {
  JSFunction *fun = js::NewFunctionWithReserved(cx, trampoline, nargs, flags, name);
  if (!fun) return nullptr;
  JSObject *obj = JS_GetFunctionObject(fun);
  js::SetFunctionNativeReserved(obj, 0, JS::PrivateValue(op));
  return obj;
}

bool toArgs(JSContext *cx, unsigned argc, const uint64_t *argv, JS::RootedValueVector &args) {
  JS::RootedValue v(cx);
  for (unsigned i = 0; i < argc; i++)
    if (!from24(cx, argv[i], &v) || !args.append(v)) return false;
  return true;
}

}  // namespace

extern "C" {

void *sm_NewRuntime(uint32_t maxbytes) {
  {
    std::lock_guard<std::mutex> lock(gLock);  // threads may make their first runtimes at once
    if (gShutDown) return nullptr;
    if (!gInitialized) {
      if (!JS_Init()) return nullptr;
      gInitialized = true;
      atexit(shutDownAtExit);
    }
  }
  Engine *e = tEngine;
  if (!e) {
    JSContext *cx = JS_NewContext(std::max<uint32_t>(maxbytes, JS::DefaultHeapMaxBytes));
    if (!cx) return nullptr;
    JS_SetNativeStackQuota(cx, 512 * 1024);
    if (!JS::InitSelfHostedCode(cx)) {
      JS_DestroyContext(cx);
      return nullptr;
    }
    e = new Engine{cx, 0, new JS::AutoDisableGenerationalGC(cx)};
    JS_SetGCParameter(cx, JSGC_COMPACTING_ENABLED, 0);
    JS::DisableIncrementalGC(cx);
    JS_AddExtraGCRootsTracer(cx, traceHeld, e);
    tEngine = e;
  }
  e->runtimes++;
  return new Runtime{e, {}};
}

void sm_DestroyRuntime(void *rt) {
  Runtime *r = static_cast<Runtime *>(rt);
  Engine *e = r->engine;
  for (Context *c : r->contexts) delete c;
  delete r;
  if (--e->runtimes == 0) destroyEngine(e);
}

void sm_ShutDown(void) {
  if (gShutDown) return;
  gShutDown = true;
  JS_ShutDown();
}

void *sm_ContextIterator(void *rt, void **iterp) {
  std::vector<Context *> &list = static_cast<Runtime *>(rt)->contexts;
  size_t next = 0;
  if (*iterp) {
    auto it = std::find(list.begin(), list.end(), *iterp);
    next = it == list.end() ? list.size() : size_t(it - list.begin()) + 1;
  }
  *iterp = next < list.size() ? list[next] : nullptr;
  return *iterp;
}

void *sm_NewContext(void *rt) {
  Runtime *r = static_cast<Runtime *>(rt);
  Context *c = new Context{r, nullptr, 0, nullptr, nullptr, 0};
  r->contexts.push_back(c);
  return c;
}

void sm_DestroyContext(void *cx) {
  std::vector<Context *> &list = ctx(cx)->rt->contexts;
  list.erase(std::remove(list.begin(), list.end(), ctx(cx)), list.end());
  delete ctx(cx);
}

void *sm_GetRuntime(void *cx) { return ctx(cx)->rt; }
void *sm_GetContextPrivate(void *cx) { return ctx(cx)->priv; }
void sm_SetContextPrivate(void *cx, void *data) { ctx(cx)->priv = data; }
uint32_t sm_GetOptions(void *cx) { return ctx(cx)->options; }
int sm_IsRunning(void *cx) { return ctx(cx)->running > 0; }

uint32_t sm_SetOptions(void *cx, uint32_t options) {
  uint32_t old = ctx(cx)->options;
  ctx(cx)->options = options;
  return old;
}

sm_reporter sm_SetErrorReporter(void *cx, sm_reporter reporter) {
  sm_reporter old = ctx(cx)->reporter;
  ctx(cx)->reporter = reporter;
  return old;
}

void *sm_NewGlobalObject(void *cx, const char *className) {
  JSClass *clasp;
  {
    std::lock_guard<std::mutex> lock(gLock);
    JSClass *&known = gClasses[className ? className : ""];
    if (!known)
      known = new JSClass{strdup(className ? className : ""), JSCLASS_GLOBAL_FLAGS,
                          &JS::DefaultGlobalClassOps};
    clasp = known;
  }
  JS::RealmOptions options;
  JSObject *global = JS_NewGlobalObject(jscx(cx), clasp, nullptr, JS::FireOnNewGlobalHook, options);
  if (global) ctx(cx)->global = global;
  return hold(ctx(cx)->rt->engine, global);
}

int sm_InitStandardClasses(void *cx, void *obj) {
  JSAutoRealm realm(jscx(cx), static_cast<JSObject *>(obj));
  return JS::InitRealmStandardClasses(jscx(cx));
}

void *sm_GetGlobalForScopeChain(void *cx) {
  JSObject *global = JS::CurrentGlobalOrNull(jscx(cx));
  return hold(ctx(cx)->rt->engine, global ? global : ctx(cx)->global);
}

void *sm_GetGlobalForObject(void *cx, void *obj) {
  return hold(ctx(cx)->rt->engine, JS::GetNonCCWObjectGlobal(static_cast<JSObject *>(obj)));
}

void *sm_EnterCompartment(void *cx, void *obj) {
  return JS::EnterRealm(jscx(cx), static_cast<JSObject *>(obj));
}

void sm_LeaveCompartment(void *cx, void *oldCompartment) {
  JS::LeaveRealm(jscx(cx), static_cast<JS::Realm *>(oldCompartment));
}

int sm_EvaluateUCScript(void *cx, void *obj, const uint16_t *chars, uint32_t length,
                        const char *filename, unsigned lineno, uint64_t *rval) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject target(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, target);
  JS::RootedValue result(jcx);
  bool ok = runScript(ctx(cx), [&] {
    JS::CompileOptions options(jcx);
    options.setFileAndLine(filename ? filename : "", lineno);
    JS::SourceText<char16_t> source;
    if (!source.init(jcx, reinterpret_cast<const char16_t *>(chars), length,
                     JS::SourceOwnership::Borrowed))
      return false;
    if (JS_IsGlobalObject(target)) return JS::Evaluate(jcx, options, source, &result);
    JS::RootedObjectVector scope(jcx);
    return scope.append(target) && JS::Evaluate(jcx, scope, options, source, &result);
  });
  *rval = ok ? to24(ctx(cx)->rt->engine, result) : tagged(TAG_UNDEFINED, 0);
  return ok;
}

void sm_ReportErrorMessage(void *cx, const char *message) {
  if (ctx(cx)->running) {
    AnyRealm realm(ctx(cx));
    JS_ReportErrorUTF8(jscx(cx), "%s", message);
  } else {
    report(ctx(cx), message, nullptr, 0);
  }
}

int sm_IsExceptionPending(void *cx) { return JS_IsExceptionPending(jscx(cx)); }

int sm_GetPendingException(void *cx, uint64_t *vp) {
  JS::RootedValue v(jscx(cx));
  if (!JS_GetPendingException(jscx(cx), &v)) return 0;
  *vp = to24(ctx(cx)->rt->engine, v);
  return 1;
}

int sm_ReportPendingException(void *cx) { return reportPending(ctx(cx)); }

int sm_GetProperty(void *cx, void *obj, const char *name, uint64_t *vp) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject target(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, target);
  JS::RootedValue v(jcx);
  if (!JS_GetProperty(jcx, target, name, &v)) return 0;
  *vp = to24(ctx(cx)->rt->engine, v);
  return 1;
}

int sm_ObjectIsFunction(void *obj) { return JS_ObjectIsFunction(static_cast<JSObject *>(obj)); }

int sm_TypeOfValue(void *cx, uint64_t v) {
  AnyRealm realm(ctx(cx));
  JS::RootedValue value(jscx(cx));
  if (!from24(jscx(cx), v, &value)) return JSTYPE_UNDEFINED;
  JSType type = JS_TypeOfValue(jscx(cx), value);
  return type > JSTYPE_BOOLEAN ? JSTYPE_OBJECT : type;  // symbol and bigint are 24-era unknowns
}

void *sm_ValueToString(void *cx, uint64_t v) {
  AnyRealm realm(ctx(cx));
  JS::RootedValue value(jscx(cx));
  if (!from24(jscx(cx), v, &value)) return nullptr;
  return hold(ctx(cx)->rt->engine, JS::ToString(jscx(cx), value));
}

void *sm_NewUCStringCopyZ(void *cx, const uint16_t *chars) {
  AnyRealm realm(ctx(cx));
  return hold(ctx(cx)->rt->engine,
              JS_NewUCStringCopyZ(jscx(cx), reinterpret_cast<const char16_t *>(chars)));
}

const uint16_t *sm_GetStringCharsZ(void *cx, void *str) {
  Engine *e = ctx(cx)->rt->engine;
  JSString *s = hold(e, static_cast<JSString *>(str));
  auto known = e->chars.find(s);
  if (known == e->chars.end()) {
    std::u16string buffer(JS_GetStringLength(s), u'\0');
    AnyRealm realm(ctx(cx));
    if (!JS_CopyStringChars(jscx(cx), mozilla::Range<char16_t>(&buffer[0], buffer.size()), s))
      return nullptr;
    known = e->chars.emplace(s, std::move(buffer)).first;
  }
  return reinterpret_cast<const uint16_t *>(known->second.c_str());
}

char *sm_EncodeString(void *cx, void *str) {
  AnyRealm realm(ctx(cx));
  JS::RootedString s(jscx(cx), static_cast<JSString *>(str));
  return JS_EncodeStringToUTF8(jscx(cx), s).release();
}

void sm_free(void *cx, void *p) { JS_free(jscx(cx), p); }

const char *sm_GetImplementationVersion(void) { return JS_GetImplementationVersion(); }

void sm_GC(void *rt) { JS_GC(static_cast<Runtime *>(rt)->engine->cx); }

void sm_MaybeGC(void *cx) { JS_MaybeGC(jscx(cx)); }

int sm_AddRoot(void *cx, void *slot, int kind) {
  std::lock_guard<std::mutex> lock(gLock);
  gRoots[slot] = Root{kind, jscx(cx)};
  return 1;
}

int sm_RemoveRoot(void *slot) {
  std::lock_guard<std::mutex> lock(gLock);
  gRoots.erase(slot);
  return 1;
}

void *sm_DefineFunction(void *cx, void *obj, const char *name, sm_native call, unsigned nargs,
                        unsigned flags) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject target(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, target);
  JS::RootedObject fun(jcx, newFunction(jcx, nativeTrampoline, reinterpret_cast<void *>(call),
                                        nargs, flags & JSFUN_CONSTRUCTOR, name));
  if (!fun || !JS_DefineProperty(jcx, target, name, fun, flags & PROPERTY_ATTRS)) return nullptr;
  return hold(ctx(cx)->rt->engine, fun.get());
}

void *sm_NewFunction(void *cx, sm_native call, unsigned nargs, unsigned flags, void *parent,
                     const char *name) {
  JSContext *jcx = jscx(cx);
  JSAutoRealm realm(jcx, static_cast<JSObject *>(parent));
  return hold(ctx(cx)->rt->engine, newFunction(jcx, nativeTrampoline, reinterpret_cast<void *>(call),
                                               nargs, flags & JSFUN_CONSTRUCTOR, name));
}

int sm_CallFunction(void *cx, void *thisObj, void *fun, unsigned argc, const uint64_t *argv,
                    uint64_t *rval) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject self(jcx, static_cast<JSObject *>(thisObj));
  JSAutoRealm realm(jcx, self);
  JS::RootedValueVector args(jcx);
  JS::RootedValue callee(jcx, JS::ObjectValue(*static_cast<JSObject *>(fun)));
  JS::RootedValue result(jcx);
  if (!toArgs(jcx, argc, argv, args) || !JS_WrapValue(jcx, &callee)) return 0;
  bool ok = runScript(ctx(cx), [&] { return JS::Call(jcx, self, callee, args, &result); });
  *rval = ok ? to24(ctx(cx)->rt->engine, result) : tagged(TAG_UNDEFINED, 0);
  return ok;
}

int sm_CallFunctionName(void *cx, void *obj, const char *name, unsigned argc,
                        const uint64_t *argv, uint64_t *rval) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject self(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, self);
  JS::RootedValueVector args(jcx);
  JS::RootedValue result(jcx);
  if (!toArgs(jcx, argc, argv, args)) return 0;
  bool ok = runScript(ctx(cx), [&] { return JS::Call(jcx, self, name, args, &result); });
  *rval = ok ? to24(ctx(cx)->rt->engine, result) : tagged(TAG_UNDEFINED, 0);
  return ok;
}

void *sm_ValueToFunction(void *cx, uint64_t v) {
  AnyRealm realm(ctx(cx));
  JS::RootedValue value(jscx(cx));
  if (!from24(jscx(cx), v, &value)) return nullptr;
  JSFunction *fun = JS_ValueToFunction(jscx(cx), value);
  return fun ? hold(ctx(cx)->rt->engine, JS_GetFunctionObject(fun)) : nullptr;
}

void *sm_GetFunctionId(void *fun) {
  JSString *id = JS_GetFunctionId(static_cast<JSFunction *>(fun));
  return tEngine ? hold(tEngine, id) : id;
}

uint16_t sm_GetFunctionArity(void *fun) { return JS_GetFunctionArity(static_cast<JSFunction *>(fun)); }

/* Boxes vp[1] as a non-strict function sees it: null and undefined give the callee's global. */
uint64_t sm_ComputeThis(void *cx, uint64_t *vp) {
  JSContext *jcx = jscx(cx);
  AnyRealm realm(ctx(cx));
  JS::RootedValue thisv(jcx);
  if (!from24(jcx, vp[1], &thisv)) return tagged(TAG_NULL, 0);
  if (thisv.isNullOrUndefined()) {
    thisv.setObject(*JS::GetNonCCWObjectGlobal(reinterpret_cast<JSObject *>(vp[0] & PAYLOAD_MASK)));
  } else if (!thisv.isObject()) {
    JSObject *boxed = JS::ToObject(jcx, thisv);
    if (!boxed) return tagged(TAG_NULL, 0);
    thisv.setObject(*boxed);
  }
  return vp[1] = to24(ctx(cx)->rt->engine, thisv);
}

/* The 24-era JSIdArray: int32 length, then the ids from offset 8. */
void *sm_Enumerate(void *cx, void *obj) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject target(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, target);
  JS::Rooted<JS::IdVector> ids(jcx, JS::IdVector(jcx));
  if (!JS_Enumerate(jcx, target, &ids)) return nullptr;
  intptr_t *array = static_cast<intptr_t *>(calloc(ids.length() + 1, sizeof(intptr_t)));
  int32_t count = 0;
  for (size_t i = 0; i < ids.length(); i++) {
    if (ids[i].isString())
      array[1 + count++] = intptr_t(hold(ctx(cx)->rt->engine, ids[i].toString()));
    else if (ids[i].isInt())
      array[1 + count++] = (intptr_t(ids[i].toInt()) << 1) | 1;
  }
  *reinterpret_cast<int32_t *>(array) = count;
  return array;
}

void sm_DestroyIdArray(void *, void *ida) { free(ida); }

int sm_IdToValue(void *, intptr_t id, uint64_t *vp) {
  if ((id & 7) == 0 && id)
    *vp = tagged(TAG_STRING, uint64_t(id));
  else if (id & 1)
    *vp = tagged(TAG_INT32, uint32_t(int32_t(id >> 1)));
  else
    *vp = tagged(TAG_UNDEFINED, 0);
  return 1;
}

int sm_DefineProperty(void *cx, void *obj, const char *name, uint64_t value, sm_getter getter,
                      sm_setter setter, unsigned attrs) {
  JSContext *jcx = jscx(cx);
  JS::RootedObject target(jcx, static_cast<JSObject *>(obj));
  JSAutoRealm realm(jcx, target);
  if (!getter && !setter) {
    JS::RootedValue v(jcx);
    return from24(jcx, value, &v) && JS_DefineProperty(jcx, target, name, v, attrs & PROPERTY_ATTRS);
  }
  JS::RootedString atom(jcx, JS_AtomizeAndPinString(jcx, name));
  if (!atom) return 0;
  JS::RootedObject get(jcx), set(jcx);
  if (getter) get = newFunction(jcx, getterTrampoline, reinterpret_cast<void *>(getter), 0, 0, name);
  if (setter) set = newFunction(jcx, setterTrampoline, reinterpret_cast<void *>(setter), 1, 0, name);
  if ((getter && !get) || (setter && !set)) return 0;
  if (get) js::SetFunctionNativeReserved(get, 1, JS::StringValue(atom));
  if (set) js::SetFunctionNativeReserved(set, 1, JS::StringValue(atom));
  return JS_DefineProperty(jcx, target, name, get, set, attrs & (JSPROP_ENUMERATE | JSPROP_PERMANENT));
}

}  // extern "C"
