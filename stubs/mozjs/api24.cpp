/*
 * Stand-in for the SpiderMonkey engine: libmozjs.so exports the 24-era entry points that
 * src/IJSApi.cs names (their Itanium names) and hands the work to libmozjs24bridge.so, which
 * runs it on SpiderMonkey 102. It declares its own opaque 24-era types and includes no
 * SpiderMonkey 102 header: some of these names are also exported by libmozjs-102. The members
 * that the library's classes do not call fail plainly: 0, JS_FALSE or null, and nothing for a
 * void one.
 */
#include "bridge.h"

#include <cstdarg>
#include <cstdio>
#include <vector>

typedef int JSBool;
typedef uint16_t jschar;
typedef long jsid;

struct JSRuntime;
struct JSContext;
struct JSObject;
struct JSString;
struct JSFunction;
struct JSCompartment;
struct JSErrorReport;
struct JSIdArray;
struct JSPrincipals;
struct JSPropertySpec;
struct JSFunctionSpec;
struct JSClass {
  const char *name;
  uint32_t flags;
};

namespace JS {
struct Value {
  uint64_t bits;
};
struct CompartmentOptions;
template <typename T>
struct Handle {
  T *slot;
};
template <typename T>
struct MutableHandle {
  T *slot;
};
}  // namespace JS

enum JSUseHelperThreads { JS_NO_HELPER_THREADS, JS_USE_HELPER_THREADS };
enum JSType { JSTYPE_VOID };

typedef JSBool (*JSNative)(JSContext *, unsigned, JS::Value *);
typedef void (*JSErrorReporter)(JSContext *, const char *, JSErrorReport *);
typedef JSBool (*JSOperationCallback)(JSContext *);
typedef JSBool (*JSContextCallback)(JSContext *, unsigned);
typedef void (*JSIterateCompartmentCallback)(JSRuntime *, void *, JSCompartment *);
typedef JSBool (*JSPropertyOp)(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>,
                               JS::MutableHandle<JS::Value>);
typedef JSBool (*JSStrictPropertyOp)(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>, JSBool,
                                     JS::MutableHandle<JS::Value>);

#define EXPORT __attribute__((visibility("default")))
#define R(p) reinterpret_cast<void *>(p)

/* Runtime */

EXPORT void JS_ShutDown() { sm_ShutDown(); }
EXPORT JSRuntime *JS_NewRuntime(uint32_t maxbytes, JSUseHelperThreads) {
  return static_cast<JSRuntime *>(sm_NewRuntime(maxbytes));
}
EXPORT void JS_DestroyRuntime(JSRuntime *rt) { sm_DestroyRuntime(rt); }
EXPORT void *JS_GetRuntimePrivate(JSRuntime *) { return nullptr; }
EXPORT void JS_SetRuntimePrivate(JSRuntime *, void *) {}
EXPORT JSContext *JS_ContextIterator(JSRuntime *rt, JSContext **iterp) {
  return static_cast<JSContext *>(sm_ContextIterator(rt, reinterpret_cast<void **>(iterp)));
}

/* Context */

EXPORT JSContext *JS_NewContext(JSRuntime *rt, size_t) { return static_cast<JSContext *>(sm_NewContext(rt)); }
EXPORT void JS_DestroyContext(JSContext *cx) { sm_DestroyContext(cx); }
EXPORT void JS_DestroyContextNoGC(JSContext *) {}
EXPORT JSRuntime *JS_GetRuntime(JSContext *cx) { return static_cast<JSRuntime *>(sm_GetRuntime(cx)); }
EXPORT void *JS_GetContextPrivate(JSContext *cx) { return sm_GetContextPrivate(cx); }
EXPORT void JS_SetContextPrivate(JSContext *cx, void *data) { sm_SetContextPrivate(cx, data); }
EXPORT JSOperationCallback JS_SetOperationCallback(JSContext *, JSOperationCallback) { return nullptr; }
EXPORT JSOperationCallback JS_GetOperationCallback(JSContext *) { return nullptr; }
EXPORT void JS_TriggerOperationCallback(JSRuntime *) {}
EXPORT uint32_t JS_SetOptions(JSContext *cx, uint32_t options) { return sm_SetOptions(cx, options); }
EXPORT uint32_t JS_GetOptions(JSContext *cx) { return sm_GetOptions(cx); }
EXPORT JSBool JS_IsRunning(JSContext *cx) { return sm_IsRunning(cx); }
EXPORT void JS_BeginRequest(JSContext *) {}
EXPORT void JS_EndRequest(JSContext *) {}
EXPORT JSContextCallback JS_SetContextCallback(JSRuntime *, JSContextCallback) { return nullptr; }

/* Globals and compartments */

EXPORT JSObject *JS_GetGlobalForScopeChain(JSContext *cx) {
  return static_cast<JSObject *>(sm_GetGlobalForScopeChain(cx));
}
namespace js {
EXPORT JSObject *GetDefaultGlobalForContext(JSContext *) { return nullptr; }
}
EXPORT JSObject *JS_InitClass(JSContext *, JSObject *, JSObject *, JSClass *, JSNative, unsigned,
                              const JSPropertySpec *, const JSFunctionSpec *,
                              const JSPropertySpec *, const JSFunctionSpec *) {
  return nullptr;
}
EXPORT JSBool JS_InitStandardClasses(JSContext *cx, JSObject *obj) { return sm_InitStandardClasses(cx, obj); }
EXPORT JSBool JS_ResolveStandardClass(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>, JSBool *) {
  return 0;
}
EXPORT JSCompartment *JS_EnterCompartment(JSContext *cx, JSObject *target) {
  return static_cast<JSCompartment *>(sm_EnterCompartment(cx, target));
}
EXPORT void JS_LeaveCompartment(JSContext *cx, JSCompartment *oldCompartment) {
  sm_LeaveCompartment(cx, oldCompartment);
}
EXPORT JSObject *JS_NewGlobalObject(JSContext *cx, JSClass *clasp, JSPrincipals *,
                                    const JS::CompartmentOptions &) {
  return static_cast<JSObject *>(sm_NewGlobalObject(cx, clasp ? clasp->name : nullptr));
}
EXPORT JSObject *JS_GetGlobalForObject(JSContext *cx, JSObject *obj) {
  return static_cast<JSObject *>(sm_GetGlobalForObject(cx, obj));
}

/* Evaluation: the 8-bit source is Latin-1, one byte a character. */

EXPORT JSBool JS_EvaluateUCScript(JSContext *cx, JSObject *obj, const jschar *chars, unsigned length,
                                  const char *filename, unsigned lineno, JS::Value *rval) {
  return sm_EvaluateUCScript(cx, obj, chars, length, filename, lineno, &rval->bits);
}
EXPORT JSBool JS_EvaluateScript(JSContext *cx, JSObject *obj, const char *bytes, unsigned length,
                                const char *filename, unsigned lineno, JS::Value *rval) {
  std::vector<jschar> chars(length);
  for (size_t i = 0; i < length; i++) chars[i] = static_cast<unsigned char>(bytes[i]);
  return JS_EvaluateUCScript(cx, obj, chars.data(), length, filename, lineno, rval);
}
EXPORT JSBool JS_EvaluateScriptForPrincipals(JSContext *, JSObject *, JSPrincipals *, const char *,
                                             unsigned, const char *, unsigned, JS::Value *) {
  return 0;
}

/* Errors */

EXPORT void JS_ReportError(JSContext *cx, const char *format, ...) {
  va_list args;
  va_start(args, format);
  va_list again;
  va_copy(again, args);
  std::vector<char> message(vsnprintf(nullptr, 0, format, args) + 1);
  vsnprintf(message.data(), message.size(), format, again);
  va_end(again);
  va_end(args);
  sm_ReportErrorMessage(cx, message.data());
}
EXPORT JSErrorReporter JS_SetErrorReporter(JSContext *cx, JSErrorReporter er) {
  return reinterpret_cast<JSErrorReporter>(sm_SetErrorReporter(cx, reinterpret_cast<sm_reporter>(er)));
}
EXPORT JSBool JS_IsExceptionPending(JSContext *cx) { return sm_IsExceptionPending(cx); }
EXPORT JSBool JS_GetPendingException(JSContext *cx, JS::Value *vp) { return sm_GetPendingException(cx, &vp->bits); }
EXPORT JSBool JS_ReportPendingException(JSContext *cx) { return sm_ReportPendingException(cx); }
EXPORT void JS_ClearPendingException(JSContext *) {}
EXPORT void JS_SetPendingException(JSContext *, JS::Value) {}

/* Values and strings */

EXPORT JSType JS_TypeOfValue(JSContext *cx, JS::Value v) { return static_cast<JSType>(sm_TypeOfValue(cx, v.bits)); }
EXPORT JSFunction *JS_ValueToFunction(JSContext *cx, JS::Value v) {
  return static_cast<JSFunction *>(sm_ValueToFunction(cx, v.bits));
}
EXPORT JSBool JS_ValueToNumber(JSContext *, JS::Value, double *) { return 0; }
EXPORT JSString *JS_ValueToString(JSContext *cx, JS::Value v) {
  return static_cast<JSString *>(sm_ValueToString(cx, v.bits));
}
EXPORT JSBool JS_ConvertValue(JSContext *, JS::Value, JSType, JS::Value *) { return 0; }
EXPORT const char *JS_GetTypeName(JSContext *, JSType) { return nullptr; }
EXPORT void JS_free(JSContext *cx, void *p) { sm_free(cx, p); }
EXPORT JSString *JS_NewStringCopyN(JSContext *, const char *, size_t) { return nullptr; }
EXPORT JSString *JS_NewUCStringCopyZ(JSContext *cx, const jschar *s) {
  return static_cast<JSString *>(sm_NewUCStringCopyZ(cx, s));
}
EXPORT JSString *JS_NewUCStringCopyN(JSContext *, const jschar *, size_t) { return nullptr; }
EXPORT JSString *JS_NewUCString(JSContext *, jschar *, size_t) { return nullptr; }
EXPORT const jschar *JS_GetStringCharsZ(JSContext *cx, JSString *str) { return sm_GetStringCharsZ(cx, str); }
EXPORT size_t JS_GetStringLength(JSString *) { return 0; }
EXPORT char *JS_EncodeString(JSContext *cx, JSString *str) { return sm_EncodeString(cx, str); }
EXPORT const char *JS_GetImplementationVersion() { return sm_GetImplementationVersion(); }

/* GC and roots */

EXPORT void JS_GC(JSRuntime *rt) { sm_GC(rt); }
EXPORT void JS_MaybeGC(JSContext *cx) { sm_MaybeGC(cx); }
EXPORT JSBool JS_AddObjectRoot(JSContext *cx, JSObject **rp) { return sm_AddRoot(cx, rp, 0); }
EXPORT JSBool JS_AddValueRoot(JSContext *cx, JS::Value *vp) { return sm_AddRoot(cx, vp, 1); }
EXPORT JSBool JS_AddStringRoot(JSContext *cx, JSString **rp) { return sm_AddRoot(cx, rp, 2); }
EXPORT void JS_RemoveObjectRoot(JSContext *, JSObject **rp) { sm_RemoveRoot(rp); }
EXPORT void JS_RemoveValueRoot(JSContext *, JS::Value *vp) { sm_RemoveRoot(vp); }
EXPORT void JS_RemoveStringRoot(JSContext *, JSString **rp) { sm_RemoveRoot(rp); }
EXPORT void JS_IterateCompartments(JSRuntime *, void *, JSIterateCompartmentCallback) {}

/* Objects and properties */

EXPORT JSObject *JS_DefineObject(JSContext *, JSObject *, const char *, JSClass *, JSObject *, unsigned) {
  return nullptr;
}
EXPORT JSObject *JS_NewObject(JSContext *, JSClass *, JSObject *, JSObject *) { return nullptr; }
EXPORT JSClass *JS_GetClass(JSObject *) { return nullptr; }
EXPORT JSObject *JS_GetObjectPrototype(JSContext *, JSObject *) { return nullptr; }
EXPORT JSBool JS_GetPrototype(JSContext *, JSObject *, JSObject **) { return 0; }
EXPORT JSObject *JS_New(JSContext *, JSObject *, unsigned, JS::Value *) { return nullptr; }
EXPORT JSBool JS_GetProperty(JSContext *cx, JSObject *obj, const char *name, JS::Value *vp) {
  return sm_GetProperty(cx, obj, name, &vp->bits);
}
EXPORT JSBool JS_SetProperty(JSContext *, JSObject *, const char *, JS::Value *) { return 0; }
EXPORT JSBool JS_DeleteProperty(JSContext *, JSObject *, const char *) { return 0; }
EXPORT JSBool JS_DefineProperty(JSContext *cx, JSObject *obj, const char *name, JS::Value value,
                                JSPropertyOp getter, JSStrictPropertyOp setter, unsigned attrs) {
  return sm_DefineProperty(cx, obj, name, value.bits, reinterpret_cast<sm_getter>(getter),
                           reinterpret_cast<sm_setter>(setter), attrs);
}
EXPORT JSIdArray *JS_Enumerate(JSContext *cx, JSObject *obj) { return static_cast<JSIdArray *>(sm_Enumerate(cx, obj)); }
EXPORT JSBool JS_GetPropertyAttributes(JSContext *, JSObject *, const char *, unsigned *, JSBool *) { return 0; }
EXPORT JSBool JS_SetPropertyAttributes(JSContext *, JSObject *, const char *, unsigned, JSBool *) { return 0; }
EXPORT JSBool JS_GetPropertyAttrsGetterAndSetter(JSContext *, JSObject *, const char *, unsigned *, JSBool *,
                                                 JSPropertyOp *, JSStrictPropertyOp *) {
  return 0;
}
EXPORT JSBool JS_IdToValue(JSContext *cx, jsid id, JS::Value *vp) { return sm_IdToValue(cx, id, &vp->bits); }
EXPORT void JS_DestroyIdArray(JSContext *cx, JSIdArray *ida) { sm_DestroyIdArray(cx, ida); }
EXPORT JSObject *JS_NewArrayObject(JSContext *, int, JS::Value *) { return nullptr; }
EXPORT JSBool JS_IsArrayObject(JSContext *, JSObject *) { return 0; }
EXPORT JSBool JS_GetElement(JSContext *, JSObject *, uint32_t, JS::Value *) { return 0; }
EXPORT JSBool JS_GetElementIfPresent(JSContext *, JSObject *, uint32_t, JSObject *, JS::Value *, JSBool *) {
  return 0;
}
EXPORT JSBool JS_SetElement(JSContext *, JSObject *, uint32_t, JS::Value *) { return 0; }
EXPORT JSBool JS_GetArrayLength(JSContext *, JSObject *, uint32_t *) { return 0; }
EXPORT JSBool JS_SetArrayLength(JSContext *, JSObject *, uint32_t) { return 0; }

/* Functions */

EXPORT JSBool JS_CallFunction(JSContext *cx, JSObject *obj, JSFunction *fun, unsigned argc,
                              JS::Value *argv, JS::Value *rval) {
  return sm_CallFunction(cx, obj, fun, argc, &argv->bits, &rval->bits);
}
EXPORT JSBool JS_CallFunctionName(JSContext *cx, JSObject *obj, const char *name, unsigned argc,
                                  JS::Value *argv, JS::Value *rval) {
  return sm_CallFunctionName(cx, obj, name, argc, &argv->bits, &rval->bits);
}
EXPORT JSBool JS_ObjectIsFunction(JSContext *, JSObject *obj) { return sm_ObjectIsFunction(obj); }
EXPORT uint16_t JS_GetFunctionArity(JSFunction *fun) { return sm_GetFunctionArity(fun); }
EXPORT JSString *JS_GetFunctionId(JSFunction *fun) { return static_cast<JSString *>(sm_GetFunctionId(fun)); }
EXPORT JSFunction *JS_DefineFunction(JSContext *cx, JSObject *obj, const char *name, JSNative call,
                                     unsigned nargs, unsigned flags) {
  return static_cast<JSFunction *>(
      sm_DefineFunction(cx, obj, name, reinterpret_cast<sm_native>(call), nargs, flags));
}
EXPORT JSFunction *JS_NewFunction(JSContext *cx, JSNative call, unsigned nargs, unsigned flags,
                                  JSObject *parent, const char *name) {
  return static_cast<JSFunction *>(
      sm_NewFunction(cx, reinterpret_cast<sm_native>(call), nargs, flags, parent, name));
}
EXPORT JS::Value JS_ComputeThis(JSContext *cx, JS::Value *vp) { return JS::Value{sm_ComputeThis(cx, &vp->bits)}; }

/* The engine's stubs for class hooks: each does nothing and succeeds. */

EXPORT JSBool JS_PropertyStub(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>, JS::MutableHandle<JS::Value>) {
  return 1;
}
EXPORT JSBool JS_StrictPropertyStub(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>, JSBool,
                                    JS::MutableHandle<JS::Value>) {
  return 1;
}
EXPORT JSBool JS_DeletePropertyStub(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>, JSBool *succeeded) {
  *succeeded = 1;
  return 1;
}
EXPORT JSBool JS_EnumerateStub(JSContext *, JS::Handle<JSObject *>) { return 1; }
EXPORT JSBool JS_ResolveStub(JSContext *, JS::Handle<JSObject *>, JS::Handle<jsid>) { return 1; }
EXPORT JSBool JS_ConvertStub(JSContext *, JS::Handle<JSObject *>, JSType, JS::MutableHandle<JS::Value>) {
  return 1;
}
