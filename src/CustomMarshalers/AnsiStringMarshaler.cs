using System;
using System.Runtime.InteropServices;

namespace SpiderMonkey.CustomMarshalers
{
    /// <summary>
    /// Custom marshaler for handling Ansi strings passed as UIntPtr
    /// </summary>
    public sealed class AnsiStringMarshaler : StringMarshalerBase
    {
        #region Methods: Protected

        /// <summary>
        /// Converts the specified managed string to an unmanaged pointer
        /// </summary>
        /// <param name="s">Managed string to convert</param>
        /// <returns>Converted unmanaged pointer</returns>
        protected override IntPtr ConvertManagedToNative(string s)
        {
            // The buffer comes from the global heap and must be freed with Marshal.FreeHGlobal.
            return Marshal.StringToHGlobalAnsi(s);
        }

        /// <summary>
        /// Converts the specified unmanaged pointer to a managed string
        /// </summary>
        /// <param name="pNativeData">Unmanaged pointer to an Ansi string</param>
        /// <returns></returns>
        protected override string ConvertNativeToManaged(IntPtr pNativeData)
        {
            // A zero pointer yields null.
            return Marshal.PtrToStringAnsi(pNativeData);
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Retrieves an instance of the custom marshaler
        /// </summary>
        /// <param name="pstrCookie">Specifies the type of marshaler to retrieve. Accepted values are: NULL - Default. 
        /// "const" = Marshal managed string to unmanaged as a const char* instead of char*.</param>
        /// <returns>Instance of the requested string marshaler</returns>
        public static ICustomMarshaler GetInstance(string pstrCookie)
        {
            // Only the exact, case-sensitive cookie "const" selects const marshaling. Null or any
            // other cookie gives the plain char* form.
            return new AnsiStringMarshaler { IsConstStringMarshaler = "const" == pstrCookie };
        }

        #endregion
    }
}
