/*
 * Emits IL that converts values between managed and native form, writing into whatever ILGenerator
 * it is given. LoadArg pushes one argument and replaces it with its native form.
 * MarshalNativeToManaged turns a native value already on the evaluation stack into a managed one.
 * Parameters with a custom marshaler go to the private custom-marshaler methods in both
 * directions. Native memory and marshaler data created by LoadArg are recorded in two lists of
 * locals, and FreeMemory later emits the code that releases them and empties the lists; MapType
 * gives the native-side type for a managed parameter type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;

namespace SpiderMonkey.Interop
{
    /// <summary>
    /// The recorded locals are declared on mtGen, so an instance is tied to the one IL body that
    /// generator builds.
    /// </summary>
    class MarshalingHelper
    {
        /// <summary>
        /// Generator that receives every instruction, label and local this helper creates.
        /// </summary>
        private ILGenerator mtGen;
        /// <summary>
        /// Locals holding HGlobal pointers (ANSI strings, array blocks) that FreeMemory releases; a
        /// zero pointer is skipped there.
        /// </summary>
        private List<LocalBuilder> ptrsFreeData;
        /// <summary>
        /// Pairs of a custom marshaler local (key) and the native pointer local it produced
        /// (value), for the CleanUpNativeData calls in FreeMemory.
        /// </summary>
        private List<KeyValuePair<LocalBuilder, LocalBuilder>> marshalersFreeData;

        public MarshalingHelper(ILGenerator mtGen)
        {
            this.mtGen = mtGen;
            this.ptrsFreeData = new List<LocalBuilder>();
            this.marshalersFreeData = new List<KeyValuePair<LocalBuilder, LocalBuilder>>();
        }

        /// <summary>
        /// String, HandleRef, arrays and delegates map to IntPtr because LoadArg hands them over as
        /// pointers; any other type, such as int, comes back unchanged.
        /// </summary>
        public static Type MapType(Type t)
        {
            // if it is a reference type or a delegate or an array, marshal it as an IntPtr
            if (t == typeof(string) || t == typeof(HandleRef) || t.IsArray || typeof(Delegate).IsAssignableFrom(t))
                return typeof(IntPtr);
            else
                return t;
        }

        /// <summary>
        /// Returns the first element, or null for an empty array; the class constraint makes
        /// default(T) null.
        /// </summary>
        private static T GetFirstOrDefault<T>(T[] arg) where T : class
        {
            if (arg.Length > 0) return arg[0];
            return default(T);
        }



        // Transform from native to managed. Stack before call: <native value> - Stack after return: <managed value>
        public void MarshalNativeToManaged(ParameterInfo param)
        {
            // Only a MarshalAs declared directly on this parameter is read; without one, strings
            // are handled as LPStr below.
            MarshalAsAttribute marshaller = GetFirstOrDefault((MarshalAsAttribute[])param.GetCustomAttributes(typeof(MarshalAsAttribute), false));
            if (marshaller != null && marshaller.Value == UnmanagedType.CustomMarshaler)
            {
                MarshalToManagedWithCustomMarshaler(marshaller, param);
            }
            else
            {
                // Types matching no branch below, such as int or IntPtr, emit nothing, so the
                // native value on the stack is used as the managed value.
                if (param.ParameterType == typeof(string)) // if it's a string
                {
                    if (marshaller == null || marshaller.Value == UnmanagedType.LPStr)
                    {
                        // Keeps a copy of the native pointer so it can be freed after
                        // PtrToStringAnsi has copied the characters into a managed string.
                        mtGen.Emit(OpCodes.Dup);
                        mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("PtrToStringAnsi", new Type[] { typeof(IntPtr) }));
                        LocalBuilder tempLocal = mtGen.DeclareLocal(typeof(string));

                        // Parking the string in a local brings the pointer copy back to the top
                        // for FreeHGlobal; reloading it leaves only the managed string.
                        mtGen.Emit(OpCodes.Stloc, tempLocal);
                        mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("FreeHGlobal"));
                        mtGen.Emit(OpCodes.Ldloc, tempLocal);

                    }
                    else
                        throw new MarshalDirectiveException(string.Format("Marshalling types to {0} is not supported!", marshaller.Value.ToString()));
                }
                else if (param.ParameterType.IsArray)
                {
                    // Arrays coming back from native code raise NotSupportedException while the IL
                    // is being generated.
                    throw new NotSupportedException();
                }
                else if (typeof(Delegate).IsAssignableFrom(param.ParameterType)) // if it's a delegate
                {
                    // GetDelegateForFunctionPointer needs a Type object, obtained from the
                    // parameter type's token at run time.
                    mtGen.Emit(OpCodes.Ldtoken, param.ParameterType);
                    mtGen.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
                    mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("GetDelegateForFunctionPointer", new Type[] { typeof(IntPtr), typeof(Type) }));
                }
            }
        }

        // Transforms the value from managed to native. Stack before call: <managed value> - Stack after return: <native value>
        public void LoadArg(ParameterInfo param, int parameterIndex)
        {
            MarshalAsAttribute marshaller = GetFirstOrDefault((MarshalAsAttribute[])param.GetCustomAttributes(typeof(MarshalAsAttribute), false));
            if (marshaller != null && marshaller.Value == UnmanagedType.CustomMarshaler)
            {
                MarshalToNativeWithCustomMarshaler(marshaller, param, parameterIndex);
            }
            else
            {
                // Pass the handle held by the HandleRef argument
                if (param.ParameterType == typeof(HandleRef))
                {
                    // Handle is an instance getter on a struct, so the argument's address is
                    // loaded instead of its value; Ldarga_S takes a one-byte index and is used for
                    // small indexes.
                    if (parameterIndex < 255)
                        mtGen.Emit(OpCodes.Ldarga_S, (byte)parameterIndex);
                    else
                        mtGen.Emit(OpCodes.Ldarga, (short)parameterIndex);

                    mtGen.Emit(OpCodes.Call, typeof(HandleRef).GetProperty("Handle").GetGetMethod());

                }
                else
                {
                    // The string, delegate and array branches below consume this value and push a
                    // native replacement; other types pass through unchanged.
                    InteropBuilder.LoadArg(mtGen, parameterIndex);

                    if (param.ParameterType == typeof(string)) // if it's a string
                    {
                        if (marshaller == null || marshaller.Value == UnmanagedType.LPStr)
                        {
                            // Receives the native pointer so FreeMemory can release it; a null
                            // string stores IntPtr.Zero, which FreeMemory's zero test skips.
                            LocalBuilder tempLocal = mtGen.DeclareLocal(typeof(IntPtr), true);
                            Label endIfLabel = mtGen.DefineLabel();
                            Label elseLabel = mtGen.DefineLabel();


                            // Consumes the argument loaded above; a non-null string reloads it in
                            // the else part.
                            mtGen.Emit(OpCodes.Brtrue_S, elseLabel);

                            // then
                            mtGen.Emit(OpCodes.Ldsfld, typeof(IntPtr).GetField("Zero"));
                            // In both arms the pointer is duplicated: one copy is stored, the
                            // other stays on the stack as the native argument.
                            mtGen.Emit(OpCodes.Dup);
                            mtGen.Emit(OpCodes.Stloc, tempLocal);
                            mtGen.Emit(OpCodes.Br_S, endIfLabel);

                            // else
                            mtGen.MarkLabel(elseLabel);
                            InteropBuilder.LoadArg(mtGen, parameterIndex);
                            // StringToHGlobalAnsi allocates an ANSI copy on the HGlobal heap,
                            // released only when FreeMemory's code runs.
                            mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("StringToHGlobalAnsi"));
                            mtGen.Emit(OpCodes.Dup);
                            mtGen.Emit(OpCodes.Stloc, tempLocal);

                            mtGen.MarkLabel(endIfLabel);
                            // Registered at generation time, so this local is covered by the next
                            // FreeMemory call.
                            ptrsFreeData.Add(tempLocal);
                        }
                        else
                            throw new MarshalDirectiveException(string.Format("{0} marshaling not supported!", marshaller.Value.ToString()));
                    }

                    if (typeof(Delegate).IsAssignableFrom(param.ParameterType)) // if it's a delegate
                    {
                        Label endIfLabel = mtGen.DefineLabel();
                        Label elseLabel = mtGen.DefineLabel();

                        // A null delegate becomes IntPtr.Zero, otherwise its function pointer is
                        // passed; no local is recorded, so nothing is freed for delegates.
                        mtGen.Emit(OpCodes.Brtrue_S, elseLabel);

                        // then
                        mtGen.Emit(OpCodes.Ldsfld, typeof(IntPtr).GetField("Zero"));
                        mtGen.Emit(OpCodes.Br_S, endIfLabel);

                        // else
                        mtGen.MarkLabel(elseLabel);
                        InteropBuilder.LoadArg(mtGen, parameterIndex);
                        mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("GetFunctionPointerForDelegate", new Type[] { typeof(Delegate) }));

                        mtGen.MarkLabel(endIfLabel);
                    }

                    if (param.ParameterType.IsArray)
                    {
                        // The array pushed above is consumed there and replaced by a pointer to a
                        // native copy.
                        MarshalArrayToNative(parameterIndex);
                    }
                }
            }
        }


        /// <summary>
        /// Emits cleanup for every temporary registered since the previous call: custom marshaler
        /// data first, then HGlobal blocks. Both lists are cleared afterwards, so each temporary
        /// gets cleanup code once, and a call with nothing registered emits nothing.
        /// </summary>
        public void FreeMemory()
        {
            foreach (var pair in this.marshalersFreeData)
            {
                mtGen.Emit(OpCodes.Ldloc, pair.Key);
                mtGen.Emit(OpCodes.Ldloc, pair.Value);
                // CleanUpNativeData is looked up on the marshaler local's declared type, the
                // MarshalTypeRef from the attribute.
                mtGen.Emit(OpCodes.Callvirt, pair.Key.LocalType.GetMethod("CleanUpNativeData"));
            }
            marshalersFreeData.Clear();


            foreach (var ptrData in ptrsFreeData)
            {
                Label label = mtGen.DefineLabel();

                // test if pointer value is != null
                mtGen.Emit(OpCodes.Ldloc, ptrData);
                // Zero pointers, such as those stored for null strings, jump past the free.
                mtGen.Emit(OpCodes.Brfalse_S, label);

                // call Marshal.FreeHGlobal
                mtGen.Emit(OpCodes.Ldloc, ptrData);
                mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("FreeHGlobal"));

                mtGen.MarkLabel(label);
            }
            ptrsFreeData.Clear();
        }

        #region Custom Marshaller section
        /// <summary>
        /// Stack before: native pointer; after: managed object cast to the parameter type. The
        /// marshaler comes from its static GetInstance with the MarshalCookie or null, converts the
        /// pointer, and has its native data cleaned up right away instead of through FreeMemory.
        /// </summary>
        private void MarshalToManagedWithCustomMarshaler(MarshalAsAttribute marshaller, ParameterInfo param)
        {
            LocalBuilder nativePtrLocal = mtGen.DeclareLocal(typeof(IntPtr), true);
            LocalBuilder marshalerLocal = mtGen.DeclareLocal(marshaller.MarshalTypeRef);
            // The native value is stored first because the marshaler instance must sit below it on
            // the stack for the instance call.
            mtGen.Emit(OpCodes.Stloc, nativePtrLocal);
            if (marshaller.MarshalCookie == null)
                mtGen.Emit(OpCodes.Ldnull);
            else
                mtGen.Emit(OpCodes.Ldstr, marshaller.MarshalCookie);
            // GetInstance is found whether it is public or not.
            mtGen.Emit(OpCodes.Call, marshaller.MarshalTypeRef.GetMethod("GetInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            mtGen.Emit(OpCodes.Stloc, marshalerLocal);

            mtGen.Emit(OpCodes.Ldloc, marshalerLocal);

            mtGen.Emit(OpCodes.Ldloc, nativePtrLocal);
            mtGen.Emit(OpCodes.Callvirt, marshaller.MarshalTypeRef.GetMethod("MarshalNativeToManaged"));

            // CleanUpNativeData returns nothing, so the object from MarshalNativeToManaged stays
            // on top for the cast.
            mtGen.Emit(OpCodes.Ldloc, marshalerLocal);
            mtGen.Emit(OpCodes.Ldloc, nativePtrLocal);
            mtGen.Emit(OpCodes.Callvirt, marshaller.MarshalTypeRef.GetMethod("CleanUpNativeData"));

            mtGen.Emit(OpCodes.Castclass, param.ParameterType);
        }

        /// <summary>
        /// Pushes the pointer returned by MarshalManagedToNative; its cleanup is deferred by
        /// recording the marshaler and pointer locals for FreeMemory.
        /// </summary>
        private void MarshalToNativeWithCustomMarshaler(MarshalAsAttribute marshaller, ParameterInfo param, int parameterIndex)
        {
            LocalBuilder nativePtrLocal = mtGen.DeclareLocal(typeof(IntPtr), true);
            LocalBuilder marshalerLocal = mtGen.DeclareLocal(marshaller.MarshalTypeRef);
            if (marshaller.MarshalCookie == null)
                mtGen.Emit(OpCodes.Ldnull);
            else
                mtGen.Emit(OpCodes.Ldstr, marshaller.MarshalCookie);
            mtGen.Emit(OpCodes.Call, marshaller.MarshalTypeRef.GetMethod("GetInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            mtGen.Emit(OpCodes.Stloc, marshalerLocal);

            mtGen.Emit(OpCodes.Ldloc, marshalerLocal);

            InteropBuilder.LoadArg(mtGen,parameterIndex);
            // if we have a value type, we need to box it first
            if (param.ParameterType.IsValueType)
                mtGen.Emit(OpCodes.Box, param.ParameterType);
            else
                mtGen.Emit(OpCodes.Castclass, typeof(object));
            // MarshalManagedToNative takes an object, which is why the argument is boxed or cast
            // above.
            mtGen.Emit(OpCodes.Callvirt, marshaller.MarshalTypeRef.GetMethod("MarshalManagedToNative"));

            // One copy is kept for CleanUpNativeData, the other is the native argument.
            mtGen.Emit(OpCodes.Dup);
            mtGen.Emit(OpCodes.Stloc, nativePtrLocal);

            marshalersFreeData.Add(new KeyValuePair<LocalBuilder, LocalBuilder>(marshalerLocal, nativePtrLocal));
        }

        #endregion

        #region Arrays support
        /// <summary>
        /// Expects the array on the stack, copies each element with Marshal.StructureToPtr into one
        /// HGlobal block laid out back to back, and leaves the block pointer on the stack. Example:
        /// three elements of an 8-byte struct give a 24-byte block with elements at offsets 0, 8
        /// and 16.
        /// </summary>
        private void MarshalArrayToNative(int argIndex)
        {
            // Calculate structure size
            LocalBuilder elementSize = mtGen.DeclareLocal(typeof(int));
            // Consumes the array left on the stack by LoadArg to find the unmanaged size of one
            // element.
            mtGen.Emit(OpCodes.Callvirt, typeof(object).GetMethod("GetType", Type.EmptyTypes));
            mtGen.Emit(OpCodes.Callvirt, typeof(Type).GetMethod("GetElementType"));
            // The size comes from the runtime array's element type, so every element is given the
            // same unmanaged size.
            mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("SizeOf", new Type[] { typeof(Type) }));
            mtGen.Emit(OpCodes.Stloc, elementSize);


            // Allocate the pointer
            LocalBuilder ptrVariable = mtGen.DeclareLocal(typeof(IntPtr), true);
            InteropBuilder.LoadArg(mtGen, argIndex);
            mtGen.Emit(OpCodes.Callvirt, typeof(Array).GetProperty("Length").GetGetMethod());

            mtGen.Emit(OpCodes.Ldloc, elementSize);
            // Block size is Length times elementSize.
            mtGen.Emit(OpCodes.Mul);
            mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("AllocHGlobal", new Type[] { typeof(int) }));
            mtGen.Emit(OpCodes.Stloc, ptrVariable);
            // Released by FreeMemory through FreeHGlobal.
            this.ptrsFreeData.Add(ptrVariable);


            // Offset of the next element in the block
            LocalBuilder offset = mtGen.DeclareLocal(typeof(int));
            mtGen.Emit(OpCodes.Ldc_I4_0);
            mtGen.Emit(OpCodes.Stloc, offset);


            // The Array enumerator
            LocalBuilder arrayEnumerator = mtGen.DeclareLocal(typeof(IEnumerator));
            InteropBuilder.LoadArg(mtGen, argIndex);
            // The enumerator yields each element as object, which matches StructureToPtr's first
            // parameter.
            mtGen.Emit(OpCodes.Callvirt, typeof(IEnumerable).GetMethod("GetEnumerator"));
            mtGen.Emit(OpCodes.Stloc, arrayEnumerator);

            
            Label loopLabelStart = mtGen.DefineLabel();
            Label loopLabelExit = mtGen.DefineLabel();


            mtGen.MarkLabel(loopLabelStart);


            // test enumerator for more items
            mtGen.Emit(OpCodes.Ldloc, arrayEnumerator);
            mtGen.Emit(OpCodes.Callvirt, typeof(IEnumerator).GetMethod("MoveNext"));
            mtGen.Emit(OpCodes.Brfalse_S, loopLabelExit);

            // Call structure to ptr
            mtGen.Emit(OpCodes.Ldloc, arrayEnumerator);
            mtGen.Emit(OpCodes.Callvirt, typeof(IEnumerator).GetProperty("Current").GetGetMethod());

            // Add already marshalled size to variable
            mtGen.Emit(OpCodes.Ldloc, offset);
            // One copy of the current offset stays for this element's address; the other is
            // advanced by elementSize for the next element.
            mtGen.Emit(OpCodes.Dup);
            mtGen.Emit(OpCodes.Ldloc, elementSize);
            mtGen.Emit(OpCodes.Add);
            mtGen.Emit(OpCodes.Stloc, offset);

            // add structure offset to ptr variable
            mtGen.Emit(OpCodes.Ldloc, ptrVariable);
            // Adds the offset to the block pointer, giving this element's destination address.
            mtGen.Emit(OpCodes.Add);


            // Passes false for StructureToPtr's third argument, so no old content at the
            // destination is released; the block was just allocated.
            mtGen.Emit(OpCodes.Ldc_I4_0);
            mtGen.Emit(OpCodes.Call, typeof(Marshal).GetMethod("StructureToPtr", new Type[] { typeof(object), typeof(IntPtr), typeof(bool) }));

            mtGen.Emit(OpCodes.Br_S, loopLabelStart);
            mtGen.MarkLabel(loopLabelExit);

            // Leaves the block's start address as the native argument.
            mtGen.Emit(OpCodes.Ldloc, ptrVariable);
        }
        #endregion

    }
}
