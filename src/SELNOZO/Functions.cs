/*
 * Reads the product and manufacturer strings of the device whose handle sits in
 * HIDFunction.OpenHIDHandle, so that handle must be open before either call, and declares
 * CloseHandle for releasing it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace SELNOZO
{
    //Names of the device open in HIDFunction.OpenHIDHandle, and closing its handle
    internal static class Functions
    {
        //product string (UTF-16)
        internal static string GetPName()
        {
            // 256 bytes hold up to 128 UTF-16 characters; zero bytes left after the string decode
            // to NUL characters, which TrimEnd strips.
            byte[] Buffer = new byte[256];
            NativeMethods.HidD_GetProductString(HIDFunction.OpenHIDHandle, Buffer, Buffer.Length);
            return Encoding.Unicode.GetString(Buffer).TrimEnd('\0');
        }

        //manufacturer string (UTF-16)
        internal static string GetMName()
        {
            byte[] Buffer = new byte[256];
            NativeMethods.HidD_GetManufacturerString(HIDFunction.OpenHIDHandle, Buffer, Buffer.Length);
            return Encoding.Unicode.GetString(Buffer).TrimEnd('\0');
        }

        [DllImport("kernel32.dll")]
        internal static extern bool CloseHandle(IntPtr hObject);
    }
}
