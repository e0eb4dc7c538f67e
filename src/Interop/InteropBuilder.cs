/*
 * Generates, at run time, a value type that implements a given interface by calling native
 * functions directly. Create loads the dll map, defines the type in the shared dynamic module or
 * reuses it, and returns a boxed instance cast to the interface. Each stub loads its arguments,
 * pushes the native address as a constant and emits a cdecl calli, with MarshalingHelper mapping
 * the types and converting the values.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Collections.Generic;

namespace SpiderMonkey.Interop
{
    internal sealed class InteropBuilder
    {
         private Type InterfaceType;

        // The type builder:
        private TypeBuilder typeBuilder;

        //The created type
        private Type createdType;

        public static T Create<T>() where T : class
        {
            try
            {
                // The dll map exists only between Init and the UnInit in finally, so addresses are
                // resolved inside this try; UnInit runs even when generation throws.
                JSApiMethodAttribute.Init();

                InteropBuilder factory = new InteropBuilder();
                factory.InterfaceType = typeof(T);

                factory.InitializeType();

                // The instance is a boxed default of the generated struct, which has no fields.
                return factory.CreateInstance() as T;
            }
            finally
            {
                JSApiMethodAttribute.UnInit();
            }
        }

        private void InitializeType()
        {
            // A second Create for the same interface finds the type by name and reuses it without
            // resolving addresses again.
            if (InteropAssemblyBuilder.Instance.HasType(TypeName))
                createdType = InteropAssemblyBuilder.Instance.GetType(TypeName);
            else
                CreateType();
        }

        private string TypeName
        {
            get
            {
                return InteropAssemblyBuilder.Instance.Name + "." + InterfaceType.FullName;
            }
        }

        private void CreateType()
        {
            // Generation is refused once the assembly has been saved.
            if (InteropAssemblyBuilder.Instance.IsSaved)
                throw new InvalidOperationException();

            typeBuilder = InteropAssemblyBuilder.Instance.Builder.DefineType(TypeName,
            TypeAttributes.Sealed | TypeAttributes.Public, typeof(ValueType));
            typeBuilder.AddInterfaceImplementation(InterfaceType);

            AddMethods();

            createdType = typeBuilder.CreateType();
        }

        private void AddMethods()
        {
            MethodInfo[] infos = InterfaceType.GetMethods();

            int methodIndex = 0;
            foreach (MethodInfo info in infos)
            {
                AddMethod(info, ++methodIndex);
            }
        }

        private void AddMethod(MethodInfo info, int methodIndex)
        {
            // Methods without the attribute get no stub.
            JSApiMethodAttribute interopInfo = GetApiInfo(info);

            if (interopInfo == null)
                return;

            // The address is resolved once here and baked into the IL, so the library must be
            // loadable while the type is built.
            IntPtr functionPtr = interopInfo.GetAddress();

            ParameterInfo[] parameters = info.GetParameters();

            Type[] parameterTypes = new Type[parameters.Length];
            List<Type> calliTypes = new List<Type>();

            for (int i = 0; i < parameters.Length; i++)
            {
                parameterTypes[i] = parameters[i].ParameterType;
                // The stub keeps the interface's declared types, while the calli signature uses
                // the mapped types.
                calliTypes.Add(MarshalingHelper.MapType(parameterTypes[i]));
            }

            Type returnType = MarshalingHelper.MapType(info.ReturnType);

            // Create stub method:
            MethodBuilder mBuilder = typeBuilder.DefineMethod(
                info.Name,
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                info.ReturnType, parameterTypes);


            ILGenerator mtGen = mBuilder.GetILGenerator();

            MarshalingHelper helper = new MarshalingHelper(mtGen);
            for (int i = 0; i < parameters.Length; i++)
            {
                // Indexes start at 1 because argument 0 of the instance stub is the struct itself.
                helper.LoadArg(parameters[i], i + 1);
            }

            // Emit the address of the native code into the instruction stream
            if (IntPtr.Size == 4)
                mtGen.Emit(OpCodes.Ldc_I4, functionPtr.ToInt32());
            else if (IntPtr.Size == 8)
                mtGen.Emit(OpCodes.Ldc_I8, functionPtr.ToInt64());
            else
                throw new NotSupportedException();

            // calli expects the arguments and then the function pointer on the stack, which is why
            // the address is pushed after them as a constant sized to the process word.
            mtGen.EmitCalli(OpCodes.Calli, CallingConvention.Cdecl, returnType, calliTypes.ToArray());

            // Emitted after calli, so this cleanup runs only once the native function has
            // returned, and before the return value is converted.
            helper.FreeMemory();

            helper.MarshalNativeToManaged(info.ReturnParameter);

            mtGen.Emit(OpCodes.Ret);
        }

        private JSApiMethodAttribute GetApiInfo(MethodInfo info)
        {
            JSApiMethodAttribute[] attributes = (JSApiMethodAttribute[])info.GetCustomAttributes(typeof(JSApiMethodAttribute), false);
            if (attributes.Length > 0)
                return attributes[0];
            else
                return null;
        }

        internal static void LoadArg(ILGenerator mtGen, int id)
        {
            // Uses the shortest opcode: Ldarg_0 to Ldarg_3 for the first four, Ldarg_S for a byte
            // index below 255 (id 7 emits Ldarg_S 7), and otherwise the long Ldarg form.
            switch (id)
            {
                case 0:
                    mtGen.Emit(OpCodes.Ldarg_0);
                    break;
                case 1:
                    mtGen.Emit(OpCodes.Ldarg_1);
                    break;
                case 2:
                    mtGen.Emit(OpCodes.Ldarg_2);
                    break;
                case 3:
                    mtGen.Emit(OpCodes.Ldarg_3);
                    break;
                default:
                    if (id < 255)
                        mtGen.Emit(OpCodes.Ldarg_S, (byte)id);
                    else
                        mtGen.Emit(OpCodes.Ldarg, id);
                    break;
            }
        }
        private object CreateInstance()
        {
            return Activator.CreateInstance(createdType);
        }
    }
}
