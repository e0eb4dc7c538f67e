/*
 * Stand-in for the SpiderMonkey engine: the plain C interface between libmozjs.so, which exports
 * the 24-era entry points that src/IJSApi.cs names, and libmozjs24bridge.so, which does the work
 * with SpiderMonkey 102. Values cross it in the 24-era 64-bit layout (see ../shared/ENGINE.md);
 * runtimes, contexts, objects and strings cross it as opaque pointers.
 */
#ifndef MOZJS24_BRIDGE_H
#define MOZJS24_BRIDGE_H

#include <stddef.h>
#include <stdint.h>

extern "C" {

typedef int (*sm_native)(void *cx, unsigned argc, uint64_t *vp);
typedef void (*sm_reporter)(void *cx, const char *message, void *report);
/* JSPropertyOp and JSStrictPropertyOp: each handle is a pointer to its slot. */
typedef int (*sm_getter)(void *cx, void **obj, intptr_t *id, uint64_t *vp);
typedef int (*sm_setter)(void *cx, void **obj, intptr_t *id, int strict, uint64_t *vp);

void *sm_NewRuntime(uint32_t maxbytes);
void sm_DestroyRuntime(void *rt);
void sm_ShutDown(void);
void *sm_ContextIterator(void *rt, void **iterp);

void *sm_NewContext(void *rt);
void sm_DestroyContext(void *cx);
void *sm_GetRuntime(void *cx);
void *sm_GetContextPrivate(void *cx);
void sm_SetContextPrivate(void *cx, void *data);
uint32_t sm_SetOptions(void *cx, uint32_t options);
uint32_t sm_GetOptions(void *cx);
int sm_IsRunning(void *cx);
sm_reporter sm_SetErrorReporter(void *cx, sm_reporter reporter);

void *sm_NewGlobalObject(void *cx, const char *className);
int sm_InitStandardClasses(void *cx, void *obj);
void *sm_GetGlobalForScopeChain(void *cx);
void *sm_GetGlobalForObject(void *cx, void *obj);
void *sm_EnterCompartment(void *cx, void *obj);
void sm_LeaveCompartment(void *cx, void *oldCompartment);

int sm_EvaluateUCScript(void *cx, void *obj, const uint16_t *chars, uint32_t length,
                        const char *filename, unsigned lineno, uint64_t *rval);

void sm_ReportErrorMessage(void *cx, const char *message);
int sm_IsExceptionPending(void *cx);
int sm_GetPendingException(void *cx, uint64_t *vp);
int sm_ReportPendingException(void *cx);

int sm_GetProperty(void *cx, void *obj, const char *name, uint64_t *vp);
int sm_ObjectIsFunction(void *obj);
int sm_TypeOfValue(void *cx, uint64_t v);
void *sm_ValueToString(void *cx, uint64_t v);
void *sm_NewUCStringCopyZ(void *cx, const uint16_t *chars);
const uint16_t *sm_GetStringCharsZ(void *cx, void *str);
char *sm_EncodeString(void *cx, void *str);
void sm_free(void *cx, void *p);
const char *sm_GetImplementationVersion(void);

void sm_GC(void *rt);
void sm_MaybeGC(void *cx);
/* kind: 0 object slot, 1 value slot, 2 string slot. */
int sm_AddRoot(void *cx, void *slot, int kind);
int sm_RemoveRoot(void *slot);

void *sm_DefineFunction(void *cx, void *obj, const char *name, sm_native call, unsigned nargs,
                        unsigned flags);
void *sm_NewFunction(void *cx, sm_native call, unsigned nargs, unsigned flags, void *parent,
                     const char *name);
int sm_CallFunction(void *cx, void *thisObj, void *fun, unsigned argc, const uint64_t *argv,
                    uint64_t *rval);
int sm_CallFunctionName(void *cx, void *obj, const char *name, unsigned argc,
                        const uint64_t *argv, uint64_t *rval);
void *sm_ValueToFunction(void *cx, uint64_t v);
void *sm_GetFunctionId(void *fun);
uint16_t sm_GetFunctionArity(void *fun);
uint64_t sm_ComputeThis(void *cx, uint64_t *vp);

void *sm_Enumerate(void *cx, void *obj);
void sm_DestroyIdArray(void *cx, void *ida);
int sm_IdToValue(void *cx, intptr_t id, uint64_t *vp);
int sm_DefineProperty(void *cx, void *obj, const char *name, uint64_t value, sm_getter getter,
                      sm_setter setter, unsigned attrs);
}

#endif
