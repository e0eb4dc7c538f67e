namespace SpiderMonkey.CustomMarshalers
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// A simple custom marshaler that copies an array of structures into a
    /// block of unmanaged memory.
    /// </summary>
    public sealed class ArrayMarshaler: ICustomMarshaler
    {
        /// <summary>
        /// This method is called by interop to create the custom marshaler.
        /// The (optional) cookie is the value specified in MarshalCookie="asdf",
        /// or "" is none is specified.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            // The marshaler holds no state, so the cookie is ignored and each request gets a fresh
            // instance.
            return new ArrayMarshaler();
        } //GetInstance()
        
        /// <summary>
        /// Called by interop before the method is called, this method takes an
        /// array of managed structures and makes them ready to be called from
        /// unmanged code.
        /// </summary>
        /// <param name="ManagedObj">This will always be an array of structures.</param>
        public System.IntPtr MarshalManagedToNative(object ManagedObj)
        {
            ICollection alist = (ICollection)ManagedObj;
            // Every element is written at the same stride, the marshaled size of the element type.
            // For example, 3 elements of 12 bytes need a 36-byte block, with element 2 at offset
            // 24.
            int iStructSize = Marshal.SizeOf(ManagedObj.GetType().GetElementType());
            IntPtr ip = Marshal.AllocHGlobal(iStructSize * alist.Count);
            
            int i = 0;
            IEnumerator enumerator = alist.GetEnumerator();
            // The block is new and holds no earlier structures, so fDeleteOld is false and nothing
            // is freed before writing.
            while (enumerator.MoveNext())
                Marshal.StructureToPtr(enumerator.Current, new IntPtr((long)ip + (i++ * iStructSize)), false);
            return ip;
        } //MarshalManagedToNative
        
        /// <summary>
        /// Converting native data back to a managed array is not supported.
        /// </summary>
        /// <param name="pNativeData"></param>
        public object MarshalNativeToManaged(System.IntPtr pNativeData)
        {
            throw new NotSupportedException();
        } //MarshalNativeToManaged
          
        /// <summary>
        /// This method is called by interop to give the marshaler a chance to
        /// cleanup memory allocated during MarshalManagedToNative.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Frees the single block from MarshalManagedToNative. This runs on the pointer it
            // returned.
            Marshal.FreeHGlobal(pNativeData);
        } //CleanUpNativeData()
        
        /// <summary>
        /// This method is called by interop to give the marhsaler a chance to
        /// cleanup unamanged memory allocated during MarshalNativeToManaged.
        /// This isn't used here.
        /// </summary>
        public void CleanUpManagedData(object ManagedObj)
        {
        } //CleanUpManagedData()         

        /// <summary>
        /// This method is called by interop to determine the size of the buffer.
        /// We return -1, as we don't use a buffer.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        } //GetNativeDataSize()
    } //ArrayMarshaler
} //SpiderMonkey.CustomMarshalers
