using System;
using System.Linq;
using System.Runtime.InteropServices;
using SpiderMonkey.CustomMarshalers;
using SpiderMonkey.Interop;

namespace SpiderMonkey
{
    /// <summary>
    /// Managed declaration of the engine's C API. Each JSApiMethod attribute names the native
    /// library, then the plain export name, then the mangled C++ export names: 32-bit MSVC (PA
    /// pointers), 64-bit MSVC (PEA pointers), and Itanium. Where the Itanium name appears twice,
    /// the two differ only in the width of a size or id parameter ('j'/'m' or 'i'/'l'), so both
    /// 32-bit and 64-bit builds are listed. Keep the managed signature in step with every listed
    /// name when editing.
    /// </summary>
    public interface IJSApi
    {
        //
        // Runtime management functions.
        //
        /// <summary>
        /// Shut down use of an instance of the JavaScript engine.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ShutDown", "?JS_ShutDown@@YAXXZ", "_Z11JS_ShutDownv")]
        void JS_ShutDown();

        /// <summary>
        /// Create a new runtime. Always call JS_DestroyRuntime to clean up after
        /// JS_NewRuntime.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewRuntime", "?JS_NewRuntime@@YAPAUJSRuntime@@IW4JSUseHelperThreads@@@Z", "?JS_NewRuntime@@YAPEAUJSRuntime@@IW4JSUseHelperThreads@@@Z", "_Z13JS_NewRuntimej18JSUseHelperThreads")]
        IntPtr JS_NewRuntime(uint maxbytes, JSUseHelperThreads useHelperThreads);

        /// <summary>
        /// Destroy a runtime allocated using JS_NewRuntime.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DestroyRuntime", "?JS_DestroyRuntime@@YAXPAUJSRuntime@@@Z", "?JS_DestroyRuntime@@YAXPEAUJSRuntime@@@Z", "_Z17JS_DestroyRuntimeP9JSRuntime")]
        void JS_DestroyRuntime(HandleRef rt);

        /// <summary>
        /// Get private user data previously set by JS_SetRuntimePrivate.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetRuntimePrivate", "?JS_GetRuntimePrivate@@YAPAXPAUJSRuntime@@@Z", "?JS_GetRuntimePrivate@@YAPEAXPEAUJSRuntime@@@Z", "_Z20JS_GetRuntimePrivateP9JSRuntime")]
        IntPtr JS_GetRuntimePrivate(HandleRef rt);

        /// <summary>
        /// Set private user data in runtime. It is the embedding's responsibility
        /// to manage the memory pointed to by data; the JS engine will not free it.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetRuntimePrivate", "?JS_SetRuntimePrivate@@YAXPAUJSRuntime@@PAX@Z", "?JS_SetRuntimePrivate@@YAXPEAUJSRuntime@@PEAX@Z", "_Z20JS_SetRuntimePrivateP9JSRuntimePv")]
        void JS_SetRuntimePrivate(HandleRef rt, IntPtr data);
        //
        // Context-related functions.
        //
        /// <summary>
        /// Iterate over the contexts of a runtime, using iterp as the cursor.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ContextIterator", "?JS_ContextIterator@@YAPAUJSContext@@PAUJSRuntime@@PAPAU1@@Z", "?JS_ContextIterator@@YAPEAUJSContext@@PEAUJSRuntime@@PEAPEAU1@@Z", "_Z18JS_ContextIteratorP9JSRuntimePP9JSContext")]
        IntPtr JS_ContextIterator(IntPtr rt, ref IntPtr iterp);

        /// <summary>
        /// Create a new JSContext given a runtime. The caller is responsible for
        /// making the resulting context current on whatever thread it will be used on.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewContext", "?JS_NewContext@@YAPAUJSContext@@PAUJSRuntime@@I@Z", "?JS_NewContext@@YAPEAUJSContext@@PEAUJSRuntime@@_K@Z", "_Z13JS_NewContextP9JSRuntimej", "_Z13JS_NewContextP9JSRuntimem")]
        IntPtr JS_NewContext(HandleRef rt, IntPtr stackChunkSize);

        /// <summary>
        /// Destroy a context allocated using JS_NewContext.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DestroyContext", "?JS_DestroyContext@@YAXPAUJSContext@@@Z", "?JS_DestroyContext@@YAXPEAUJSContext@@@Z", "_Z17JS_DestroyContextP9JSContext")]
        void JS_DestroyContext(HandleRef cx);

        /// <summary>
        /// This function is equivalent to JS_EndRequest followed by JS_DestroyContext
        /// with the following two additional features:
        /// 
        /// 1. No last chance GC is triggered, so finalizers in objects and scripts are
        ///    not called and any object or script not protected by a GC root or a lock
        ///    can be finalized later in JS_DestroyRuntime.
        /// 2. The function skips the cleanup code that checks the JSContext for
        ///    lingering object references and removes them from GC edge tables.
        /// 
        /// One of these functions should be used if either no GC should be performed on
        /// the specified JSContext prior to the call to JS_DestroyContext or if the
        /// caller cannot guaranteed that there would be no object references in
        /// JS-visible containers like from JS arrays to objects. Otherwise JS would see
        /// stale references to freed objects.
        /// 
        /// These functions are unsafe if an exception is pending.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DestroyContextNoGC", "?JS_DestroyContextNoGC@@YAXPAUJSContext@@@Z", "?JS_DestroyContextNoGC@@YAXPEAUJSContext@@@Z", "_Z21JS_DestroyContextNoGCP9JSContext")]
        void JS_DestroyContextNoGC(HandleRef cx);

        /// <summary>
        /// Return the runtime that a context is associated with.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetRuntime", "?JS_GetRuntime@@YAPAUJSRuntime@@PAUJSContext@@@Z", "?JS_GetRuntime@@YAPEAUJSRuntime@@PEAUJSContext@@@Z", "_Z13JS_GetRuntimeP9JSContext")]
        IntPtr JS_GetRuntime(HandleRef cx);

        /// <summary>
        /// Get private user data in context, previously set by
        /// JS_SetContextPrivate.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetContextPrivate", "?JS_GetContextPrivate@@YAPAXPAUJSContext@@@Z", "?JS_GetContextPrivate@@YAPEAXPEAUJSContext@@@Z", "_Z20JS_GetContextPrivateP9JSContext")]
        IntPtr JS_GetContextPrivate(HandleRef cx);

        /// <summary>
        /// Set private user data in context. It is the embedding's responsibility
        /// to manage the memory pointed to by data; the JS engine will not free it.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetContextPrivate", "?JS_SetContextPrivate@@YAXPAUJSContext@@PAX@Z", "?JS_SetContextPrivate@@YAXPEAUJSContext@@PEAX@Z", "_Z20JS_SetContextPrivateP9JSContextPv")]
        void JS_SetContextPrivate(HandleRef cx, IntPtr data);

        /// <summary>
        /// Set this context's operation callback.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetOperationCallback", "?JS_SetOperationCallback@@YAP6AHPAUJSContext@@@Z0P6AH0@Z@Z", "?JS_SetOperationCallback@@YAP6AHPEAUJSContext@@@Z0P6AH0@Z@Z", "_Z23JS_SetOperationCallbackP9JSContextPFiS0_E")]
        void JS_SetOperationCallback(HandleRef cx, JSOperationCallback callback);

        /// <summary>
        /// Return the operation callback for this context.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetOperationCallback", "?JS_GetOperationCallback@@YAP6AHPAUJSContext@@@Z0@Z", "?JS_GetOperationCallback@@YAP6AHPEAUJSContext@@@Z0@Z", "_Z23JS_GetOperationCallbackP9JSContext")]
        JSOperationCallback JS_GetOperationCallback(HandleRef cx);

        /// <summary>
        /// Trigger a call to the runtime's operation callback callback as soon as
        /// possible.
        /// </summary>
        [JSApiMethod("mozjs", "JS_TriggerOperationCallback", "?JS_TriggerOperationCallback@@YAXPAUJSRuntime@@@Z", "?JS_TriggerOperationCallback@@YAXPEAUJSRuntime@@@Z", "_Z27JS_TriggerOperationCallbackP9JSRuntime")]
        void JS_TriggerOperationCallback(HandleRef rt);

        /// <summary>
        /// Set the JSContext-specific flags as described by the JSOPTION_XXX defines.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetOptions", "?JS_SetOptions@@YAIPAUJSContext@@I@Z", "?JS_SetOptions@@YAIPEAUJSContext@@I@Z", "_Z13JS_SetOptionsP9JSContextj")]
        JSOptions JS_SetOptions(HandleRef context, JSOptions options);

        /// <summary>
        /// Return the options field from the context.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetOptions", "?JS_GetOptions@@YAIPAUJSContext@@@Z", "?JS_GetOptions@@YAIPEAUJSContext@@@Z", "_Z13JS_GetOptionsP9JSContext")]
        JSOptions JS_GetOptions(HandleRef cx);

        //
        // Initialization and standard classes.
        //
        /// <summary>
        /// Return the global object for aJSContext's scope chain, or NULL if it doesn't
        /// have one.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetGlobalForScopeChain", "?JS_GetGlobalForScopeChain@@YAPAVJSObject@@PAUJSContext@@@Z", "?JS_GetGlobalForScopeChain@@YAPEAVJSObject@@PEAUJSContext@@@Z", "_Z25JS_GetGlobalForScopeChainP9JSContext")]
        IntPtr JS_GetGlobalForScopeChain(IntPtr aJSContext);

        /// <summary>
        /// Return the default global for the compartment of cx. It could be null!
        /// </summary>
        [JSApiMethod("mozjs", "GetDefaultGlobalForContext", "?GetDefaultGlobalForContext@js@@YAPAVJSObject@@PAUJSContext@@@Z", "?GetDefaultGlobalForContext@js@@YAPEAVJSObject@@PEAUJSContext@@@Z", "_ZN2js26GetDefaultGlobalForContextEP9JSContext")]
        IntPtr GetDefaultGlobalForContext(IntPtr aJSContext);

        /// <summary>
        /// Create a new class and object of that class in the given global object.
        /// </summary>
        [JSApiMethod("mozjs", "JS_InitClass", "?JS_InitClass@@YAPAVJSObject@@PAUJSContext@@PAV1@1PAUJSClass@@P6AH0IPAVValue@JS@@@ZIPBUJSPropertySpec@@PBUJSFunctionSpec@@56@Z", "?JS_InitClass@@YAPEAVJSObject@@PEAUJSContext@@PEAV1@1PEAUJSClass@@P6AH0IPEAVValue@JS@@@ZIPEBUJSPropertySpec@@PEBUJSFunctionSpec@@56@Z", "_Z12JS_InitClassP9JSContextP8JSObjectS2_P7JSClassPFiS0_jPN2JS5ValueEEjPK14JSPropertySpecPK14JSFunctionSpecSC_SF_")]
        IntPtr JS_InitClass(HandleRef cx, HandleRef global, IntPtr parent_proto, HandleRef @class, JSNative constructor, uint nArgsm, IntPtr ps, IntPtr fs, IntPtr static_ps, IntPtr static_fs);

        /// <summary>
        /// Add standard class constructors and prototypes to an object, typically a
        /// global object. For each standard class exposed as a property of the global
        /// object, the property name is the same as the class name, which appears in
        /// ES1 and was standardized by ECMA-262.
        /// </summary>
        [JSApiMethod("mozjs", "JS_InitStandardClasses", "?JS_InitStandardClasses@@YAHPAUJSContext@@PAVJSObject@@@Z", "?JS_InitStandardClasses@@YAHPEAUJSContext@@PEAVJSObject@@@Z", "_Z22JS_InitStandardClassesP9JSContextP8JSObject")]
        JSBool JS_InitStandardClasses(HandleRef cx, HandleRef obj);

        /// <summary>
        /// Resolve a lazy global property, typically by defining it.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ResolveStandardClass", "?JS_ResolveStandardClass@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@3@PAH@Z", "?JS_ResolveStandardClass@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@3@PEAH@Z", "_Z23JS_ResolveStandardClassP9JSContextN2JS6HandleIP8JSObjectEENS2_IiEEPi", "_Z23JS_ResolveStandardClassP9JSContextN2JS6HandleIP8JSObjectEENS2_IlEEPi")]
        JSBool JS_ResolveStandardClass(HandleRef cx, JSHandleObject obj, JSHandleId id, out JSBool resolved);

        /// <summary>
        /// Report whether or not a JS frame is executing in cx.
        /// </summary>
        [JSApiMethod("mozjs", "JS_IsRunning", "?JS_IsRunning@@YAHPAUJSContext@@@Z", "?JS_IsRunning@@YAHPEAUJSContext@@@Z", "_Z12JS_IsRunningP9JSContext")]
        JSBool JS_IsRunning(HandleRef cx);

        /// <summary>
        /// Enter target's compartment and return the previously entered compartment
        /// (which may be null).
        /// </summary>
        [JSApiMethod("mozjs", "JS_EnterCompartment", "?JS_EnterCompartment@@YAPAUJSCompartment@@PAUJSContext@@PAVJSObject@@@Z", "?JS_EnterCompartment@@YAPEAUJSCompartment@@PEAUJSContext@@PEAVJSObject@@@Z", "_Z19JS_EnterCompartmentP9JSContextP8JSObject")]
        IntPtr JS_EnterCompartment(HandleRef cx, HandleRef target);

        /// <summary>
        /// Exit the current compartment and re-enter the compartment (which may be null)
        /// from before the last JS_EnterCompartment.
        /// </summary>
        [JSApiMethod("mozjs", "JS_LeaveCompartment", "?JS_LeaveCompartment@@YAXPAUJSContext@@PAUJSCompartment@@@Z", "?JS_LeaveCompartment@@YAXPEAUJSContext@@PEAUJSCompartment@@@Z", "_Z19JS_LeaveCompartmentP9JSContextP13JSCompartment")]
        void JS_LeaveCompartment(HandleRef cx, IntPtr compartment);

        /// <summary>
        /// Evaluate a string of JavaScript.
        /// </summary>
        [JSApiMethod("mozjs", "JS_EvaluateScript", "?JS_EvaluateScript@@YAHPAUJSContext@@PAVJSObject@@PBDI2IPAVValue@JS@@@Z", "?JS_EvaluateScript@@YAHPEAUJSContext@@PEAVJSObject@@PEBDI2IPEAVValue@JS@@@Z", "_Z17JS_EvaluateScriptP9JSContextP8JSObjectPKcjS4_jPN2JS5ValueE")]
        JSBool JS_EvaluateScript(HandleRef cx, HandleRef obj, [MarshalAs(UnmanagedType.LPStr)] string src
            , uint length, [MarshalAs(UnmanagedType.LPStr)] string filename, int lineno, out JSVal rval);

        /// <summary>
        /// The Unicode counterpart
        /// </summary>
        [JSApiMethod("mozjs", "JS_EvaluateUCScript", "?JS_EvaluateUCScript@@YAHPAUJSContext@@PAVJSObject@@PB_WIPBDIPAVValue@JS@@@Z", "?JS_EvaluateUCScript@@YAHPEAUJSContext@@PEAVJSObject@@PEB_WIPEBDIPEAVValue@JS@@@Z", "_Z19JS_EvaluateUCScriptP9JSContextP8JSObjectPKtjPKcjPN2JS5ValueE")]
        JSBool JS_EvaluateUCScript(HandleRef cx, HandleRef obj, IntPtr src, uint length
            , [MarshalAs(UnmanagedType.LPStr)] string filename, int lineno, out JSVal rval);

        /// <summary>
        /// Evaluates src under the given principals. nbytes is the length of src as the native side
        /// counts it. src and filename are marshalled as ANSI strings, so characters outside the
        /// ANSI code page do not round-trip; use JS_EvaluateUCScript for UTF-16 source.
        /// </summary>
        [JSApiMethod("mozjs", "JS_EvaluateScriptForPrincipals", "?JS_EvaluateScriptForPrincipals@@YAHPAUJSContext@@PAVJSObject@@PAUJSPrincipals@@PBDI3IPAVValue@JS@@@Z", "?JS_EvaluateScriptForPrincipals@@YAHPEAUJSContext@@PEAVJSObject@@PEAUJSPrincipals@@PEBDI3IPEAVValue@JS@@@Z", "_Z30JS_EvaluateScriptForPrincipalsP9JSContextP8JSObjectP12JSPrincipalsPKcjS6_jPN2JS5ValueE")]
        JSBool JS_EvaluateScriptForPrincipals(HandleRef cx, HandleRef objArg, IntPtr principals
            , [MarshalAs(UnmanagedType.LPStr)] string src, int nbytes, [MarshalAs(UnmanagedType.LPStr)] string filename
            , int lineno, out JSVal rval);

        //
        // Error reporting.
        //
        /// <summary>
        /// Tell JS engine to report a warning or error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ReportError", "?JS_ReportError@@YAXPAUJSContext@@PBDZZ", "?JS_ReportError@@YAXPEAUJSContext@@PEBDZZ", "_Z14JS_ReportErrorP9JSContextPKcz")]
        void JS_ReportError(HandleRef cx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "SpiderMonkey.CustomMarshalers.UTF8StringMarshaler")] string format);

        /// <summary>
        /// Replace the installed JSErrorReporter with er (NULL to remove one).
        /// Return the previously installed error reporter, if any. 
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetErrorReporter", "?JS_SetErrorReporter@@YAP6AXPAUJSContext@@PBDPAUJSErrorReport@@@Z0P6AX012@Z@Z", "?JS_SetErrorReporter@@YAP6AXPEAUJSContext@@PEBDPEAUJSErrorReport@@@Z0P6AX012@Z@Z", "_Z19JS_SetErrorReporterP9JSContextPFvS0_PKcP13JSErrorReportE")]
        IntPtr JS_SetErrorReporter(HandleRef cx, JSErrorReporter er);

        //
        // Exception handling.
        //
        /// <summary>
        /// Test if the given JS context has a pending exception.
        /// </summary>
        [JSApiMethod("mozjs", "JS_IsExceptionPending", "?JS_IsExceptionPending@@YAHPAUJSContext@@@Z", "?JS_IsExceptionPending@@YAHPEAUJSContext@@@Z", "_Z21JS_IsExceptionPendingP9JSContext")]
        JSBool JS_IsExceptionPending(HandleRef cx);

        /// <summary>
        /// This function will place the currently pending exception into the provided
        /// vp parameter and clear the pending exception. 
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetPendingException", "?JS_GetPendingException@@YAHPAUJSContext@@PAVValue@JS@@@Z", "?JS_GetPendingException@@YAHPEAUJSContext@@PEAVValue@JS@@@Z", "_Z22JS_GetPendingExceptionP9JSContextPN2JS5ValueE")]
        JSBool JS_GetPendingException(HandleRef cx, out JSVal v);

        /// <summary>
        /// Hands the currently pending exception to the installed error reporter. A JSBool false
        /// result means nothing was reported.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ReportPendingException", "?JS_ReportPendingException@@YAHPAUJSContext@@@Z", "?JS_ReportPendingException@@YAHPEAUJSContext@@@Z", "_Z25JS_ReportPendingExceptionP9JSContext")]
        JSBool JS_ReportPendingException(HandleRef cx);

        /// <summary>
        /// Drops the pending exception without reporting it. Call this after handling an exception
        /// read through JS_GetPendingException if it should not propagate further.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ClearPendingException", "?JS_ClearPendingException@@YAXPAUJSContext@@@Z", "?JS_ClearPendingException@@YAXPEAUJSContext@@@Z", "_Z24JS_ClearPendingExceptionP9JSContext")]
        void JS_ClearPendingException(HandleRef cx);

        /// <summary>
        /// This function sets the currently pending exception to v. Note that this
        /// function does not report the exception; it merely makes it pending.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetPendingException", "?JS_SetPendingException@@YAXPAUJSContext@@VValue@JS@@@Z", "?JS_SetPendingException@@YAXPEAUJSContext@@VValue@JS@@@Z", "_Z22JS_SetPendingExceptionP9JSContextN2JS5ValueE")]
        void JS_SetPendingException(HandleRef cx, JSVal v);
        //
        // Value conversion, getters, setters.
        //
        /// <summary>
        /// Determine the type tag of a JSVal. 
        /// </summary>
        [JSApiMethod("mozjs", "JS_TypeOfValue", "?JS_TypeOfValue@@YA?AW4JSType@@PAUJSContext@@VValue@JS@@@Z", "?JS_TypeOfValue@@YA?AW4JSType@@PEAUJSContext@@VValue@JS@@@Z", "_Z14JS_TypeOfValueP9JSContextN2JS5ValueE")]
        JSType JS_TypeOfValue(HandleRef cx, JSVal value);

        /// <summary>
        /// Convert a value to a JSFunction*.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ValueToFunction", "?JS_ValueToFunction@@YAPAVJSFunction@@PAUJSContext@@VValue@JS@@@Z", "?JS_ValueToFunction@@YAPEAVJSFunction@@PEAUJSContext@@VValue@JS@@@Z", "_Z18JS_ValueToFunctionP9JSContextN2JS5ValueE")]
        IntPtr JS_ValueToFunction(HandleRef cx, JSVal v);

        /// <summary>
        /// Convert a value to a number, returning false after reporting any error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ValueToNumber", "?JS_ValueToNumber@@YAHPAUJSContext@@VValue@JS@@PAN@Z", "?JS_ValueToNumber@@YAHPEAUJSContext@@VValue@JS@@PEAN@Z", "_Z16JS_ValueToNumberP9JSContextN2JS5ValueEPd")]
        JSBool JS_ValueToNumber(HandleRef cx, JSVal v, out double dp);

        /// <summary>
        /// Convert a value to a string, returning null after reporting any error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ValueToString", "?JS_ValueToString@@YAPAVJSString@@PAUJSContext@@VValue@JS@@@Z", "?JS_ValueToString@@YAPEAVJSString@@PEAUJSContext@@VValue@JS@@@Z", "_Z16JS_ValueToStringP9JSContextN2JS5ValueE")]
        IntPtr JS_ValueToString(HandleRef cx, JSVal v);

        /// <summary>
        /// Convert a value to a primitive, writing the result thru *vp.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ConvertValue", "?JS_ConvertValue@@YAHPAUJSContext@@VValue@JS@@W4JSType@@PAV23@@Z", "?JS_ConvertValue@@YAHPEAUJSContext@@VValue@JS@@W4JSType@@PEAV23@@Z", "_Z15JS_ConvertValueP9JSContextN2JS5ValueE6JSTypePS2_")]
        JSBool JS_ConvertValue(HandleRef cx, JSVal v, JSType type, out JSVal rv);

        /// <summary>
        /// Returns the description of the provided type.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetTypeName", "?JS_GetTypeName@@YAPBDPAUJSContext@@W4JSType@@@Z", "?JS_GetTypeName@@YAPEBDPEAUJSContext@@W4JSType@@@Z", "_Z14JS_GetTypeNameP9JSContext6JSType")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "SpiderMonkey.CustomMarshalers.AnsiStringMarshaler", MarshalCookie = "const")]
        string JS_GetTypeName(HandleRef cx, JSType type);

        //
        // Garbage collector API.
        //
        /// <summary>
        /// Run the garbage collector.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GC", "?JS_GC@@YAXPAUJSRuntime@@@Z", "?JS_GC@@YAXPEAUJSRuntime@@@Z", "_Z5JS_GCP9JSRuntime")]
        void JS_GC(HandleRef rt);

        /// <summary>
        /// Unlike JS_GC, which takes a runtime and always collects, this takes a context and lets
        /// the engine decide whether a collection is worthwhile right now.
        /// </summary>
        [JSApiMethod("mozjs", "JS_MaybeGC", "?JS_MaybeGC@@YAXPAUJSContext@@@Z", "?JS_MaybeGC@@YAXPEAUJSContext@@@Z", "_Z10JS_MaybeGCP9JSContext")]
        void JS_MaybeGC(HandleRef cx);

        /// <summary>
        /// Add a root given the address of a GC thing pointer. Return false on error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_AddObjectRoot", "?JS_AddObjectRoot@@YAHPAUJSContext@@PAPAVJSObject@@@Z", "?JS_AddObjectRoot@@YAHPEAUJSContext@@PEAPEAVJSObject@@@Z", "_Z16JS_AddObjectRootP9JSContextPP8JSObject")]
        JSBool JS_AddObjectRoot(HandleRef cx, IntPtr oop);

        /// <summary>
        /// Add a root given the address of a string pointer. Return false on error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_AddStringRoot", "?JS_AddStringRoot@@YAHPAUJSContext@@PAPAVJSString@@@Z", "?JS_AddStringRoot@@YAHPEAUJSContext@@PEAPEAVJSString@@@Z", "_Z16JS_AddStringRootP9JSContextPP8JSString")]
        JSBool JS_AddStringRoot(HandleRef cx, IntPtr p);

        /// <summary>
        /// Add a root given the address of a Value
        /// Return false on error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_AddValueRoot", "?JS_AddValueRoot@@YAHPAUJSContext@@PAVValue@JS@@@Z", "?JS_AddValueRoot@@YAHPEAUJSContext@@PEAVValue@JS@@@Z", "_Z15JS_AddValueRootP9JSContextPN2JS5ValueE")]
        JSBool JS_AddValueRoot(HandleRef cx, IntPtr p);

        /// <summary>
        /// Remove a previously added root. The caller is responsible to track the same
        /// address as a root is identified by its the address of the cell which
        /// stores the GC thing.
        /// </summary>
        [JSApiMethod("mozjs", "JS_RemoveObjectRoot", "?JS_RemoveObjectRoot@@YAXPAUJSContext@@PAPAVJSObject@@@Z", "?JS_RemoveObjectRoot@@YAXPEAUJSContext@@PEAPEAVJSObject@@@Z", "_Z19JS_RemoveObjectRootP9JSContextPP8JSObject")]
        void JS_RemoveObjectRoot(HandleRef cx, IntPtr p);

        /// <summary>
        /// Pairs with JS_AddStringRoot. Pass exactly the address that was rooted, since a root is
        /// identified by the address of the cell holding the pointer. That memory must stay fixed
        /// and alive until this call.
        /// </summary>
        [JSApiMethod("mozjs", "JS_RemoveStringRoot", "?JS_RemoveStringRoot@@YAXPAUJSContext@@PAPAVJSString@@@Z", "?JS_RemoveStringRoot@@YAXPEAUJSContext@@PEAPEAVJSString@@@Z", "_Z19JS_RemoveStringRootP9JSContextPP8JSString")]
        void JS_RemoveStringRoot(HandleRef cx, IntPtr p);

        /// <summary>
        /// Pairs with JS_AddValueRoot, with the same rule: the address passed here must be the one
        /// that was added, and it must stay pinned until removal.
        /// </summary>
        [JSApiMethod("mozjs", "JS_RemoveValueRoot", "?JS_RemoveValueRoot@@YAXPAUJSContext@@PAVValue@JS@@@Z", "?JS_RemoveValueRoot@@YAXPEAUJSContext@@PEAVValue@JS@@@Z", "_Z18JS_RemoveValueRootP9JSContextPN2JS5ValueE")]
        void JS_RemoveValueRoot(HandleRef cx, IntPtr p);

        /// <summary>
        /// Infallible API to visit compartments, used by memory reporters.
        /// </summary>
        [JSApiMethod("mozjs", "JS_IterateCompartments", "?JS_IterateCompartments@@YAXPAUJSRuntime@@PAXP6AX01PAUJSCompartment@@@Z@Z", "?JS_IterateCompartments@@YAXPEAUJSRuntime@@PEAXP6AX01PEAUJSCompartment@@@Z@Z", "_Z22JS_IterateCompartmentsP9JSRuntimePvPFvS0_S1_P13JSCompartmentE")]
        void JS_IterateCompartments(HandleRef rt, IntPtr data, JSIterateCompartmentCallback compartmentCallback);

        /// <summary>
        /// Releases memory the engine allocated on behalf of cx. Examples are a JS_NewUCString
        /// buffer whose ownership was not taken, as described above, and buffers returned by
        /// JS_EncodeString.
        /// </summary>
        [JSApiMethod("mozjs", "JS_free", "?JS_free@@YAXPAUJSContext@@PAX@Z", "?JS_free@@YAXPEAUJSContext@@PEAX@Z", "_Z7JS_freeP9JSContextPv")]
        void JS_Free(HandleRef cx, IntPtr p);
        //
        // Strings.
        //
        /// <summary>
        /// Create a new string by copying the C string pointed to by bytes into a new
        /// string, and return a pointer to that string.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewStringCopyN", "?JS_NewStringCopyN@@YAPAVJSString@@PAUJSContext@@PBDI@Z", "?JS_NewStringCopyN@@YAPEAVJSString@@PEAUJSContext@@PEBD_K@Z", "_Z17JS_NewStringCopyNP9JSContextPKcj", "_Z17JS_NewStringCopyNP9JSContextPKcm")]
        IntPtr JS_NewStringCopyN(HandleRef cx, string s, IntPtr n);

        /// <summary>
        /// Create a new string by copying the UTF-16 encoded string pointed to by bytes
        /// into a new string, and return a pointer to that string.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewUCStringCopyZ", "?JS_NewUCStringCopyZ@@YAPAVJSString@@PAUJSContext@@PB_W@Z", "?JS_NewUCStringCopyZ@@YAPEAVJSString@@PEAUJSContext@@PEB_W@Z", "_Z19JS_NewUCStringCopyZP9JSContextPKt")]
        IntPtr JS_NewUCStringCopyZ(HandleRef cx, IntPtr pStr);

        /// <summary>
        /// Create a new string by copying the UTF-16 encoded string pointed to by bytes
        /// into a new string, and return a pointer to that string.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewUCStringCopyN", "?JS_NewUCStringCopyN@@YAPAVJSString@@PAUJSContext@@PB_WI@Z", "?JS_NewUCStringCopyN@@YAPEAVJSString@@PEAUJSContext@@PEB_W_K@Z", "_Z19JS_NewUCStringCopyNP9JSContextPKtj", "_Z19JS_NewUCStringCopyNP9JSContextPKtm")]
        IntPtr JS_NewUCStringCopyN(HandleRef cx, IntPtr sPtr, IntPtr len);

        /// <summary>
        /// This method takes UTF-16 encoded ownership of chars, and returns a string
        /// that owns those chars.
        /// The chars array must have been allocated on the heap by malloc; on success,
        /// JS_NewUCString takes ownership of the allocated memory. Otherwise NULL is
        /// returned, and the caller must release the memory via JS_free.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewUCString", "?JS_NewUCString@@YAPAVJSString@@PAUJSContext@@PA_WI@Z", "?JS_NewUCString@@YAPEAVJSString@@PEAUJSContext@@PEA_W_K@Z", "_Z14JS_NewUCStringP9JSContextPtj", "_Z14JS_NewUCStringP9JSContextPtm")]
        IntPtr JS_NewUCString(HandleRef cx, IntPtr sPtr, IntPtr len);

        /// <summary>
        /// Returns a pointer to the string's null-terminated UTF-16 characters. The buffer belongs
        /// to the JSString and must not be freed; it is valid only while that string is alive.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetStringCharsZ", "?JS_GetStringCharsZ@@YAPB_WPAUJSContext@@PAVJSString@@@Z", "?JS_GetStringCharsZ@@YAPEB_WPEAUJSContext@@PEAVJSString@@@Z", "_Z18JS_GetStringCharsZP9JSContextP8JSString")]
        IntPtr JS_GetStringCharsZ(HandleRef cx, HandleRef s);

        /// <summary>
        /// The native length is a size_t (unsigned int on 32-bit MSVC, unsigned __int64 on 64-bit),
        /// so it is declared as IntPtr to match pointer width. Convert it with ToInt64 or ToInt32.
        /// The count is in UTF-16 units.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetStringLength", "?JS_GetStringLength@@YAIPAVJSString@@@Z", "?JS_GetStringLength@@YA_KPEAVJSString@@@Z", "_Z18JS_GetStringLengthP8JSString")]
        IntPtr JS_GetStringLength(IntPtr str);

        /// <summary>
        /// Returns a newly allocated native char buffer holding the encoded string. The caller owns
        /// it and releases it with JS_Free on the same context.
        /// </summary>
        [JSApiMethod("mozjs", "JS_EncodeString", "?JS_EncodeString@@YAPADPAUJSContext@@PAVJSString@@@Z", "?JS_EncodeString@@YAPEADPEAUJSContext@@PEAVJSString@@@Z", "_Z15JS_EncodeStringP9JSContextP8JSString")]
        IntPtr JS_EncodeString(HandleRef cx, IntPtr str);

        /// <summary>
        /// Create a new object in a specific compartment based on parent's compartment.
        /// The newly created object is stored on the internal gc heap and is
        /// "bound" to a specific compartment.
        /// 
        /// Any object may be root using JS_AddRoot.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DefineObject", "?JS_DefineObject@@YAPAVJSObject@@PAUJSContext@@PAV1@PBDPAUJSClass@@1I@Z", "?JS_DefineObject@@YAPEAVJSObject@@PEAUJSContext@@PEAV1@PEBDPEAUJSClass@@1I@Z", "_Z15JS_DefineObjectP9JSContextP8JSObjectPKcP7JSClassS2_j")]
        IntPtr JS_DefineObject(HandleRef cx, HandleRef parent, string name, IntPtr @class, IntPtr proto, JSPropertyAttributes flags);

        /// <summary>
        /// Create a new object in a specific compartment based on parent's compartment.
        /// The newly created object is stored on the internal gc heap and is
        /// "bound" to a specific compartment.
        /// 
        /// Any object may be root using JS_AddRoot.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewObject", "?JS_NewObject@@YAPAVJSObject@@PAUJSContext@@PAUJSClass@@PAV1@2@Z", "?JS_NewObject@@YAPEAVJSObject@@PEAUJSContext@@PEAUJSClass@@PEAV1@2@Z", "_Z12JS_NewObjectP9JSContextP7JSClassP8JSObjectS4_")]
        IntPtr JS_NewObject(HandleRef cx, IntPtr classp, IntPtr proto, IntPtr parent);

        /// <summary>
        /// Create a new global object in a fresh compartment, using the given
        /// compartment options.
        /// 
        /// Note that this creates an object in a fresh compartment, but does *not*
        /// initialize the compartment. If you want initialization, which we think you
        /// want, call JS_InitStandardClasses on the global object.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewGlobalObject", "?JS_NewGlobalObject@@YAPAVJSObject@@PAUJSContext@@PAUJSClass@@PAUJSPrincipals@@ABUCompartmentOptions@JS@@@Z", "?JS_NewGlobalObject@@YAPEAVJSObject@@PEAUJSContext@@PEAUJSClass@@PEAUJSPrincipals@@AEBUCompartmentOptions@JS@@@Z", "_Z18JS_NewGlobalObjectP9JSContextP7JSClassP12JSPrincipalsRKN2JS18CompartmentOptionsE")]
        IntPtr JS_NewGlobalObject(HandleRef cx, IntPtr classp, IntPtr principals
            , HandleRef compartmentOptions);

        /// <summary>
        /// Takes a raw object pointer and no context, as the native signature does. The returned
        /// JSClass pointer belongs to the engine.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetClass", "?JS_GetClass@@YAPAUJSClass@@PAVJSObject@@@Z", "?JS_GetClass@@YAPEAUJSClass@@PEAVJSObject@@@Z", "_Z11JS_GetClassP8JSObject")]
        IntPtr JS_GetClass(IntPtr obj);

        /// <summary>
        /// Returns the standard Object.prototype for the global of forObj. This is not the
        /// prototype of forObj itself; use JS_GetPrototype for that.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetObjectPrototype", "?JS_GetObjectPrototype@@YAPAVJSObject@@PAUJSContext@@PAV1@@Z", "?JS_GetObjectPrototype@@YAPEAVJSObject@@PEAUJSContext@@PEAV1@@Z", "_Z21JS_GetObjectPrototypeP9JSContextP8JSObject")]
        IntPtr JS_GetObjectPrototype(HandleRef cx, HandleRef forObj);

        /// <summary>
        /// Returns the global object that obj belongs to.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetGlobalForObject", "?JS_GetGlobalForObject@@YAPAVJSObject@@PAUJSContext@@PAV1@@Z", "?JS_GetGlobalForObject@@YAPEAVJSObject@@PEAUJSContext@@PEAV1@@Z", "_Z21JS_GetGlobalForObjectP9JSContextP8JSObject")]
        IntPtr JS_GetGlobalForObject(HandleRef cx, HandleRef obj);

        /// <summary>
        /// Writes obj's prototype to protop, which may be zero when there is none. JSBool false
        /// signals an error, not a missing prototype.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetPrototype", "?JS_GetPrototype@@YAHPAUJSContext@@PAVJSObject@@PAPAV2@@Z", "?JS_GetPrototype@@YAHPEAUJSContext@@PEAVJSObject@@PEAPEAV2@@Z", "_Z15JS_GetPrototypeP9JSContextP8JSObjectPS2_")]
        JSBool JS_GetPrototype(HandleRef cx, HandleRef obj, out IntPtr protop);

        /// <summary>
        /// Constructs an object as if by "new ctor(...)". argv must point to argc contiguous native
        /// values that stay valid for the duration of the call.
        /// </summary>
        [JSApiMethod("mozjs", "JS_New", "?JS_New@@YAPAVJSObject@@PAUJSContext@@PAV1@IPAVValue@JS@@@Z", "?JS_New@@YAPEAVJSObject@@PEAUJSContext@@PEAV1@IPEAVValue@JS@@@Z", "_Z6JS_NewP9JSContextP8JSObjectjPN2JS5ValueE")]
        IntPtr JS_New(HandleRef cx, HandleRef ctor, uint argc, IntPtr argv);

        //
        // Properties.
        //
        [JSApiMethod("mozjs", "JS_GetProperty", "?JS_GetProperty@@YAHPAUJSContext@@PAVJSObject@@PBDPAVValue@JS@@@Z", "?JS_GetProperty@@YAHPEAUJSContext@@PEAVJSObject@@PEBDPEAVValue@JS@@@Z", "_Z14JS_GetPropertyP9JSContextP8JSObjectPKcPN2JS5ValueE")]
        JSBool JS_GetProperty(HandleRef cx, HandleRef obj, string name, out JSVal value);

        /// <summary>
        /// value is passed by ref because the native side takes a pointer to the value and may
        /// update it during the assignment.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetProperty", "?JS_SetProperty@@YAHPAUJSContext@@PAVJSObject@@PBDPAVValue@JS@@@Z", "?JS_SetProperty@@YAHPEAUJSContext@@PEAVJSObject@@PEBDPEAVValue@JS@@@Z", "_Z14JS_SetPropertyP9JSContextP8JSObjectPKcPN2JS5ValueE")]
        JSBool JS_SetProperty(HandleRef cx, HandleRef obj, string name, ref JSVal value);

        /// <summary>
        /// Removes the named property from obj. JSBool false signals an error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DeleteProperty", "?JS_DeleteProperty@@YAHPAUJSContext@@PAVJSObject@@PBD@Z", "?JS_DeleteProperty@@YAHPEAUJSContext@@PEAVJSObject@@PEBD@Z", "_Z17JS_DeletePropertyP9JSContextP8JSObjectPKc")]
        JSBool JS_DeleteProperty(HandleRef cx, HandleRef obj, string name);

        /// <summary>
        /// getter and setter are marshalled as native function pointers. The native side keeps them
        /// after this call returns, so the caller must keep the delegates reachable for as long as
        /// the property can be accessed, or the engine will call into collected code.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DefineProperty", "?JS_DefineProperty@@YAHPAUJSContext@@PAVJSObject@@PBDVValue@JS@@P6AH0V?$Handle@PAVJSObject@@@4@V?$Handle@H@4@V?$MutableHandle@VValue@JS@@@4@@ZP6AH045H6@ZI@Z", "?JS_DefineProperty@@YAHPEAUJSContext@@PEAVJSObject@@PEBDVValue@JS@@P6AH0V?$Handle@PEAVJSObject@@@4@V?$Handle@_J@4@V?$MutableHandle@VValue@JS@@@4@@ZP6AH045H6@ZI@Z", "_Z17JS_DefinePropertyP9JSContextP8JSObjectPKcN2JS5ValueEPFiS0_NS5_6HandleIS2_EENS7_IiEENS5_13MutableHandleIS6_EEEPFiS0_S8_S9_iSB_Ej", "_Z17JS_DefinePropertyP9JSContextP8JSObjectPKcN2JS5ValueEPFiS0_NS5_6HandleIS2_EENS7_IlEENS5_13MutableHandleIS6_EEEPFiS0_S8_S9_iSB_Ej")]
        JSBool JS_DefineProperty(HandleRef cx, HandleRef parent, string name, JSVal value, JSPropertyOp getter, JSStrictPropertyOp setter, JSPropertyAttributes attrs);

        /// <summary>
        /// Returns a native JSIdArray of obj's enumerable property ids. The caller owns it and must
        /// release it with JS_DestroyIdArray.
        /// </summary>
        [JSApiMethod("mozjs", "JS_Enumerate", "?JS_Enumerate@@YAPAUJSIdArray@@PAUJSContext@@PAVJSObject@@@Z", "?JS_Enumerate@@YAPEAUJSIdArray@@PEAUJSContext@@PEAVJSObject@@@Z", "_Z12JS_EnumerateP9JSContextP8JSObject")]
        IntPtr JS_Enumerate(HandleRef cx, HandleRef obj);

        /// <summary>
        /// found reports whether the property exists, and attrs is meaningful only when found is
        /// true. The return value only separates success from error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetPropertyAttributes", "?JS_GetPropertyAttributes@@YAHPAUJSContext@@PAVJSObject@@PBDPAIPAH@Z", "?JS_GetPropertyAttributes@@YAHPEAUJSContext@@PEAVJSObject@@PEBDPEAIPEAH@Z", "_Z24JS_GetPropertyAttributesP9JSContextP8JSObjectPKcPjPi")]
        JSBool JS_GetPropertyAttributes(HandleRef cx, HandleRef obj, [MarshalAs(UnmanagedType.LPStr)] string name, out JSPropertyAttributes attrs, out JSBool found);

        /// <summary>
        /// found is false when no such property exists; in that case nothing is changed and the
        /// call can still succeed.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetPropertyAttributes", "?JS_SetPropertyAttributes@@YAHPAUJSContext@@PAVJSObject@@PBDIPAH@Z", "?JS_SetPropertyAttributes@@YAHPEAUJSContext@@PEAVJSObject@@PEBDIPEAH@Z", "_Z24JS_SetPropertyAttributesP9JSContextP8JSObjectPKcjPi")]
        JSBool JS_SetPropertyAttributes(HandleRef cx, HandleRef obj, string name, JSPropertyAttributes attrs, out JSBool found);

        /// <summary>
        /// Gets the attributes, getter and setter of the property named by name
        /// </summary>
        /// <param name="cx">Current Execution Context</param>
        /// <param name="obj">Object to test</param>
        /// <param name="name">Name of property to test for</param>
        [JSApiMethod("mozjs", "JS_GetPropertyAttrsGetterAndSetter", "?JS_GetPropertyAttrsGetterAndSetter@@YAHPAUJSContext@@PAVJSObject@@PBDPAIPAHPAP6AH0V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@4@V?$MutableHandle@VValue@JS@@@4@@ZPAP6AH056H7@Z@Z", "?JS_GetPropertyAttrsGetterAndSetter@@YAHPEAUJSContext@@PEAVJSObject@@PEBDPEAIPEAHPEAP6AH0V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@4@V?$MutableHandle@VValue@JS@@@4@@ZPEAP6AH056H7@Z@Z", "_Z34JS_GetPropertyAttrsGetterAndSetterP9JSContextP8JSObjectPKcPjPiPPFiS0_N2JS6HandleIS2_EENS8_IiEENS7_13MutableHandleINS7_5ValueEEEEPPFiS0_S9_SA_iSD_E", "_Z34JS_GetPropertyAttrsGetterAndSetterP9JSContextP8JSObjectPKcPjPiPPFiS0_N2JS6HandleIS2_EENS8_IlEENS7_13MutableHandleINS7_5ValueEEEEPPFiS0_S9_SA_iSD_E")]
        JSBool JS_GetPropertyAttrsGetterAndSetter(HandleRef cx, HandleRef obj, [MarshalAs(UnmanagedType.LPStr)] string name, out JSPropertyAttributes attrs, out JSBool found, out JSPropertyOp getter, out JSStrictPropertyOp setter);


        //
        // Enumeration.
        //
        [JSApiMethod("mozjs", "JS_IdToValue", "?JS_IdToValue@@YAHPAUJSContext@@HPAVValue@JS@@@Z", "?JS_IdToValue@@YAHPEAUJSContext@@_JPEAVValue@JS@@@Z", "_Z12JS_IdToValueP9JSContextiPN2JS5ValueE", "_Z12JS_IdToValueP9JSContextlPN2JS5ValueE")]
        JSBool JS_IdToValue(HandleRef cx, JSId id, out JSVal rval);

        /// <summary>
        /// Frees an array returned by JS_Enumerate. Use each id, for example through JS_IdToValue,
        /// before this call.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DestroyIdArray", "?JS_DestroyIdArray@@YAXPAUJSContext@@PAUJSIdArray@@@Z", "?JS_DestroyIdArray@@YAXPEAUJSContext@@PEAUJSIdArray@@@Z", "_Z17JS_DestroyIdArrayP9JSContextP9JSIdArray")]
        void JS_DestroyIdArray(HandleRef cx, HandleRef ida);

        //
        // Arrays.
        //
        /// <summary>
        /// Create an array whose elements are jsvals. Return zero on error.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewArrayObject", "?JS_NewArrayObject@@YAPAVJSObject@@PAUJSContext@@HPAVValue@JS@@@Z", "?JS_NewArrayObject@@YAPEAVJSObject@@PEAUJSContext@@HPEAVValue@JS@@@Z", "_Z17JS_NewArrayObjectP9JSContextiPN2JS5ValueE")]
        IntPtr JS_NewArrayObject(HandleRef cx, int length, IntPtr jsvalVector);

        /// <summary>
        /// Test whether the object is an array object. Like JSVAL_IS_OBJECT, this
        /// cannot fail, so it is simplest for callers to use JSVAL_IS_OBJECT and ignore
        /// failures, or call JS_GetClass and test the returned class pointer for
        /// (clasp == &js_ArrayClass). But applications that add other array classes
        /// should prefer this function, which ensures prototype/constructor chain
        /// integrity.
        /// </summary>
        [JSApiMethod("mozjs", "JS_IsArrayObject", "?JS_IsArrayObject@@YAHPAUJSContext@@PAVJSObject@@@Z", "?JS_IsArrayObject@@YAHPEAUJSContext@@PEAVJSObject@@@Z", "_Z16JS_IsArrayObjectP9JSContextP8JSObject")]
        JSBool JS_IsArrayObject(HandleRef cx, HandleRef obj);

        /// <summary>
        /// Reads obj[index] into value. A missing element yields undefined rather than failure; use
        /// the JS_GetElementIfPresent overload to tell the two apart.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetElement", "?JS_GetElement@@YAHPAUJSContext@@PAVJSObject@@IPAVValue@JS@@@Z", "?JS_GetElement@@YAHPEAUJSContext@@PEAVJSObject@@IPEAVValue@JS@@@Z", "_Z13JS_GetElementP9JSContextP8JSObjectjPN2JS5ValueE")]
        JSBool JS_GetElement(HandleRef cx, HandleRef obj, int index, out JSVal value);

        /// <summary>
        /// Get an element and report whether it is present.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetElementIfPresent", "?JS_GetElementIfPresent@@YAHPAUJSContext@@PAVJSObject@@I1PAVValue@JS@@PAH@Z", "?JS_GetElementIfPresent@@YAHPEAUJSContext@@PEAVJSObject@@I1PEAVValue@JS@@PEAH@Z", "_Z22JS_GetElementIfPresentP9JSContextP8JSObjectjS2_PN2JS5ValueEPi")]
        JSBool JS_GetElement(HandleRef cx, HandleRef obj, int index, HandleRef onBehalfOf, out JSVal value, out JSBool present);

        /// <summary>
        /// value is passed by ref because the native side takes a pointer to it.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetElement", "?JS_SetElement@@YAHPAUJSContext@@PAVJSObject@@IPAVValue@JS@@@Z", "?JS_SetElement@@YAHPEAUJSContext@@PEAVJSObject@@IPEAVValue@JS@@@Z", "_Z13JS_SetElementP9JSContextP8JSObjectjPN2JS5ValueE")]
        JSBool JS_SetElement(HandleRef cx, HandleRef obj, int index, ref JSVal value);

        /// <summary>
        /// length receives the array's length property as an unsigned 32-bit value.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetArrayLength", "?JS_GetArrayLength@@YAHPAUJSContext@@PAVJSObject@@PAI@Z", "?JS_GetArrayLength@@YAHPEAUJSContext@@PEAVJSObject@@PEAI@Z", "_Z17JS_GetArrayLengthP9JSContextP8JSObjectPj")]
        JSBool JS_GetArrayLength(HandleRef cx, HandleRef obj, out uint length);

        /// <summary>
        /// Setting a length shorter than the current one removes the elements at and above the new
        /// length.
        /// </summary>
        [JSApiMethod("mozjs", "JS_SetArrayLength", "?JS_SetArrayLength@@YAHPAUJSContext@@PAVJSObject@@I@Z", "?JS_SetArrayLength@@YAHPEAUJSContext@@PEAVJSObject@@I@Z", "_Z17JS_SetArrayLengthP9JSContextP8JSObjectj")]
        JSBool JS_SetArrayLength(HandleRef cx, HandleRef obj, uint length);

        //
        // Functions and scripts.
        //
        /// <summary>
        /// Call a function with the given this object and arguments.
        /// </summary>
        [JSApiMethod("mozjs", "JS_CallFunction", "?JS_CallFunction@@YAHPAUJSContext@@PAVJSObject@@PAVJSFunction@@IPAVValue@JS@@3@Z", "?JS_CallFunction@@YAHPEAUJSContext@@PEAVJSObject@@PEAVJSFunction@@IPEAVValue@JS@@3@Z", "_Z15JS_CallFunctionP9JSContextP8JSObjectP10JSFunctionjPN2JS5ValueES7_")]
        JSBool JS_CallFunction(HandleRef cx, HandleRef thisObj, HandleRef fun, int argc, JSVal[] argv, out JSVal rval);

        /// <summary>
        /// Same semantics as JS_CallFunction, when you have a name instead of a
        /// function pointer.
        /// </summary>
        [JSApiMethod("mozjs", "JS_CallFunctionName", "?JS_CallFunctionName@@YAHPAUJSContext@@PAVJSObject@@PBDIPAVValue@JS@@3@Z", "?JS_CallFunctionName@@YAHPEAUJSContext@@PEAVJSObject@@PEBDIPEAVValue@JS@@3@Z", "_Z19JS_CallFunctionNameP9JSContextP8JSObjectPKcjPN2JS5ValueES7_")]
        JSBool JS_CallFunctionName(HandleRef context, HandleRef obj, [MarshalAs(UnmanagedType.LPStr)] string name, int argCount, JSVal[] argv, out JSVal rval);

        /// <summary>
        /// Returns true only when obj is a function object. Use this before JS_ValueToFunction or
        /// JS_CallFunction on values from script.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ObjectIsFunction", "?JS_ObjectIsFunction@@YAHPAUJSContext@@PAVJSObject@@@Z", "?JS_ObjectIsFunction@@YAHPEAUJSContext@@PEAVJSObject@@@Z", "_Z19JS_ObjectIsFunctionP9JSContextP8JSObject")]
        JSBool JS_ObjectIsFunction(HandleRef cx, HandleRef obj);

        /// <summary>
        /// The native return type is unsigned short, hence UInt16. The value is the declared
        /// parameter count, not the number of arguments passed at a call.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetFunctionArity", "?JS_GetFunctionArity@@YAGPAVJSFunction@@@Z", "?JS_GetFunctionArity@@YAGPEAVJSFunction@@@Z", "_Z19JS_GetFunctionArityP10JSFunction")]
        UInt16 JS_GetFunctionArity(HandleRef fun);

        /// <summary>
        /// Get the function name. Note that the return value is NULL for unnamed functions.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetFunctionId", "?JS_GetFunctionId@@YAPAVJSString@@PAVJSFunction@@@Z", "?JS_GetFunctionId@@YAPEAVJSString@@PEAVJSFunction@@@Z", "_Z16JS_GetFunctionIdP10JSFunction")]
        IntPtr JS_GetFunctionId(HandleRef fun);

        /// <summary>
        /// Find or create a property named by name in obj, and define a native function
        /// as its value.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DefineFunction", "?JS_DefineFunction@@YAPAVJSFunction@@PAUJSContext@@PAVJSObject@@PBDP6AH0IPAVValue@JS@@@ZII@Z", "?JS_DefineFunction@@YAPEAVJSFunction@@PEAUJSContext@@PEAVJSObject@@PEBDP6AH0IPEAVValue@JS@@@ZII@Z", "_Z17JS_DefineFunctionP9JSContextP8JSObjectPKcPFiS0_jPN2JS5ValueEEjj")]
        IntPtr JS_DefineFunction(HandleRef cx, HandleRef obj, string name
            , [MarshalAs(UnmanagedType.FunctionPtr)] JSNative call, int nargs, uint flags);

        /// <summary>
        /// call is marshalled as a native function pointer that the returned function keeps. The
        /// delegate must stay reachable for the function's lifetime, or script will call into a
        /// collected delegate.
        /// </summary>
        [JSApiMethod("mozjs", "JS_NewFunction", "?JS_NewFunction@@YAPAVJSFunction@@PAUJSContext@@P6AH0IPAVValue@JS@@@ZIIPAVJSObject@@PBD@Z", "?JS_NewFunction@@YAPEAVJSFunction@@PEAUJSContext@@P6AH0IPEAVValue@JS@@@ZIIPEAVJSObject@@PEBD@Z", "_Z14JS_NewFunctionP9JSContextPFiS0_jPN2JS5ValueEEjjP8JSObjectPKc")]
        IntPtr JS_NewFunction(HandleRef cx, [MarshalAs(UnmanagedType.FunctionPtr)] JSNative call, int nargs
            , uint flags, HandleRef parent, [MarshalAs(UnmanagedType.LPStr)] string name);
        //
        // Version accessors.
        //
        /// <summary>
        /// Get the JS version as a string literal.
        /// </summary>
        [JSApiMethod("mozjs", "JS_GetImplementationVersion", "?JS_GetImplementationVersion@@YAPBDXZ", "?JS_GetImplementationVersion@@YAPEBDXZ", "_Z27JS_GetImplementationVersionv")]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "SpiderMonkey.CustomMarshalers.AnsiStringMarshaler", MarshalCookie = "const")]
        string JS_GetImplementationVersion();

        /// <summary>
        /// Computes |this| for the |vp[1]| function activation.
        /// This is used by the interpreter to implement the JSOP_THIS bytecode.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ComputeThis", "?JS_ComputeThis@@YA?AVValue@JS@@PAUJSContext@@PAV12@@Z", "?JS_ComputeThis@@YA?AVValue@JS@@PEAUJSContext@@PEAV12@@Z", "_Z14JS_ComputeThisP9JSContextPN2JS5ValueE")]
        JSVal JS_ComputeThis(HandleRef cx, IntPtr vp);
        //
        // Locking, deprecated.
        //
        [JSApiMethod("mozjs", "JS_BeginRequest", "?JS_BeginRequest@@YAXPAUJSContext@@@Z", "?JS_BeginRequest@@YAXPEAUJSContext@@@Z", "_Z15JS_BeginRequestP9JSContext")]
        void JS_BeginRequest(HandleRef cx);

        /// <summary>
        /// Must be paired with a preceding JS_BeginRequest on the same context.
        /// JS_DestroyContextNoGC performs this step itself as part of destruction.
        /// </summary>
        [JSApiMethod("mozjs", "JS_EndRequest", "?JS_EndRequest@@YAXPAUJSContext@@@Z", "?JS_EndRequest@@YAXPEAUJSContext@@@Z", "_Z13JS_EndRequestP9JSContext")]
        void JS_EndRequest(HandleRef cx);

        /// <summary>
        /// Register native callbacks that will helps JSAPI code to interact with
        /// the embedding. Currently the callback can be used to observe contexts
        /// creation and destruction.
        /// </summary>
        /// <param name="cb">Set this to null to turn off the callbacks.</param>
        /// <returns>The old value.</returns>
        [JSApiMethod("mozjs", "JS_SetContextCallback", "?JS_SetContextCallback@@YAP6AHPAUJSContext@@I@ZPAUJSRuntime@@P6AH0I@Z@Z", "?JS_SetContextCallback@@YAP6AHPEAUJSContext@@I@ZPEAUJSRuntime@@P6AH0I@Z@Z", "_Z21JS_SetContextCallbackP9JSRuntimePFiP9JSContextjE")]
        JSContextCallback JS_SetContextCallback(HandleRef rt, JSContextCallback cb);
        //
        // Convenience stubs.
        //

        /// <summary>
        /// Convenience stubs.
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_PropertyStub", "?JS_PropertyStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@3@V?$MutableHandle@VValue@JS@@@3@@Z", "?JS_PropertyStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@3@V?$MutableHandle@VValue@JS@@@3@@Z", "_Z15JS_PropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IiEENS1_13MutableHandleINS1_5ValueEEE", "_Z15JS_PropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IlEENS1_13MutableHandleINS1_5ValueEEE")]
        JSBool JS_PropertyStub(IntPtr cx, JSHandleObject obj, JSHandleId id, JSMutableHandleValue vp);

        /// <summary>
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_StrictPropertyStub", "?JS_StrictPropertyStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@3@HV?$MutableHandle@VValue@JS@@@3@@Z", "?JS_StrictPropertyStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@3@HV?$MutableHandle@VValue@JS@@@3@@Z", "_Z21JS_StrictPropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IiEEiNS1_13MutableHandleINS1_5ValueEEE", "_Z21JS_StrictPropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IlEEiNS1_13MutableHandleINS1_5ValueEEE")]
        JSBool JS_StrictPropertyStub(IntPtr cx, JSHandleObject obj, JSHandleId id, JSBool strict, JSMutableHandleValue vp);

        /// <summary>
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_DeletePropertyStub", "?JS_DeletePropertyStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@3@PAH@Z", "?JS_DeletePropertyStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@3@PEAH@Z", "_Z21JS_DeletePropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IiEEPi", "_Z21JS_DeletePropertyStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IlEEPi")]
        JSBool JS_DeletePropertyStub(IntPtr cx, JSHandleObject obj, JSHandleId id, out JSBool succeeded);

        /// <summary>
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_EnumerateStub", "?JS_EnumerateStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@@Z", "?JS_EnumerateStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@@Z", "_Z16JS_EnumerateStubP9JSContextN2JS6HandleIP8JSObjectEE")]
        JSBool JS_EnumerateStub(IntPtr cx, JSHandleObject obj);

        /// <summary>
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ResolveStub", "?JS_ResolveStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@V?$Handle@H@3@@Z", "?JS_ResolveStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@V?$Handle@_J@3@@Z", "_Z14JS_ResolveStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IiEE", "_Z14JS_ResolveStubP9JSContextN2JS6HandleIP8JSObjectEENS2_IlEE")]
        JSBool JS_ResolveStub(IntPtr cx, JSHandleObject obj, JSHandleId id);

        /// <summary>
        /// Stubs you can use when implementing a new class.
        /// </summary>
        [JSApiMethod("mozjs", "JS_ConvertStub", "?JS_ConvertStub@@YAHPAUJSContext@@V?$Handle@PAVJSObject@@@JS@@W4JSType@@V?$MutableHandle@VValue@JS@@@3@@Z", "?JS_ConvertStub@@YAHPEAUJSContext@@V?$Handle@PEAVJSObject@@@JS@@W4JSType@@V?$MutableHandle@VValue@JS@@@3@@Z", "_Z14JS_ConvertStubP9JSContextN2JS6HandleIP8JSObjectEE6JSTypeNS1_13MutableHandleINS1_5ValueEEE")]
        JSBool JS_ConvertStub(IntPtr cx, JSHandleObject obj, JSType type, JSMutableHandleValue vp);
    }
}
