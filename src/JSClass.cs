using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey
{
    /// <summary>
    /// Owns a native copy of the engine's class struct: name, flags and the seven mandatory hooks,
    /// set to the engine's own stubs. The engine keeps the pointer, so the instance must outlive
    /// every object of the class.
    /// </summary>
    public sealed class JSClass
    {
        /// <summary>
        /// JSCLASS_IS_GLOBAL with the reserved slots a global needs.
        /// </summary>
        public const uint GlobalFlags = 0x28B00;

        private const int StructSize = 440;

        private static JSClass _globalClass;

        private IntPtr _class;
        private IntPtr _name;
        // The hooks are handed to the engine as function pointers, so they live as long as the class.
        private Delegate[] _hooks;

        public JSClass(string name, uint flags)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            IJSApi api = JSApi.Instance;
            _hooks = new Delegate[]
            {
                (JSPropertyOp)api.JS_PropertyStub, (JSDeletePropertyOp)api.JS_DeletePropertyStub,
                (JSPropertyOp)api.JS_PropertyStub, (JSStrictPropertyOp)api.JS_StrictPropertyStub,
                (JSEnumerateOp)api.JS_EnumerateStub, (JSResolveOp)api.JS_ResolveStub, (JSConvertOp)api.JS_ConvertStub
            };

            _name = Marshal.StringToHGlobalAnsi(name);
            _class = Marshal.AllocHGlobal(StructSize);
            Marshal.Copy(new byte[StructSize], 0, _class, StructSize);
            Marshal.WriteIntPtr(_class, 0, _name);
            Marshal.WriteInt32(_class, IntPtr.Size, (int)flags);
            for (int i = 0; i < _hooks.Length; i++)
                Marshal.WriteIntPtr(_class, (2 + i) * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_hooks[i]));
        }

        /// <summary>
        /// The class of a global object, named "global"; made once and kept for the process.
        /// </summary>
        public static JSClass GlobalClass
        {
            get
            {
                if (_globalClass == null)
                    _globalClass = new JSClass("global", GlobalFlags);
                return _globalClass;
            }
        }

        public IntPtr NativeHandle
        {
            get { return _class; }
        }

        ~JSClass()
        {
            Marshal.FreeHGlobal(_class);
            Marshal.FreeHGlobal(_name);
        }
    }
}
