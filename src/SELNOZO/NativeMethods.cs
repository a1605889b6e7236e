/*
 * Declares the SetupAPI, kernel32 and hid.dll entry points and structs used to enumerate present
 * HID interfaces, open each one by path, and read its attributes, capabilities and strings.
 */
using System;
using System.Runtime.InteropServices;
namespace SELNOZO
{
    //Win32 declarations that HIDFunction and Functions call
    internal static class NativeMethods
    {
        /// <summary>
        /// OR-ed together, these limit enumeration to devices now attached that expose an interface
        /// of the given class.
        /// </summary>
        internal const uint DIGCF_PRESENT = 0x02;
        internal const uint DIGCF_DEVICEINTERFACE = 0x10;
        /// <summary>
        /// Both share flags let the device be opened while other handles to it are open.
        /// </summary>
        internal const uint FILE_SHARE_READ = 0x01;
        internal const uint FILE_SHARE_WRITE = 0x02;
        /// <summary>
        /// CreateFile fails instead of creating anything when the path does not exist.
        /// </summary>
        internal const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Size must be set to this struct's marshaled size before SetupDiEnumDeviceInterfaces,
        /// which fills in the rest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceData
        {
            internal int Size;
            internal Guid InterfaceClassGuid;
            internal int Flags;
            internal IntPtr Reserved;
        }

        /// <summary>
        /// Size must hold what the native call expects for its fixed header, not this struct's full
        /// size; paths longer than 256 characters do not fit DevicePath.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceDetailData
        {
            internal int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct HIDD_ATTRIBUTES
        {
            internal int Size;
            internal ushort VendorID;
            internal ushort ProductID;
            internal ushort VersionNumber;
        }

        //HIDP_CAPS
        [StructLayout(LayoutKind.Sequential)]
        internal struct HidCaps
        {
            internal ushort Usage;
            internal ushort UsagePage;
            internal ushort InputReportByteLength;
            internal ushort OutputReportByteLength;
            internal ushort FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal ushort[] Reserved;
            internal ushort NumberLinkCollectionNodes;
            internal ushort NumberInputButtonCaps;
            internal ushort NumberInputValueCaps;
            internal ushort NumberInputDataIndices;
            internal ushort NumberOutputButtonCaps;
            internal ushort NumberOutputValueCaps;
            internal ushort NumberOutputDataIndices;
            internal ushort NumberFeatureButtonCaps;
            internal ushort NumberFeatureValueCaps;
            internal ushort NumberFeatureDataIndices;
        }

        [DllImport("setupapi.dll")]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, int DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref DeviceInterfaceData DeviceInterfaceData);

        /// <summary>
        /// This overload takes IntPtr.Zero and size 0 to learn RequiredSize; the one below receives
        /// the path.
        /// </summary>
        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref DeviceInterfaceData DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, ref uint RequiredSize, IntPtr DeviceInfoData);

        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref DeviceInterfaceData DeviceInterfaceData, ref DeviceInterfaceDetailData DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, ref uint RequiredSize, IntPtr DeviceInfoData);

        /// <summary>
        /// Each set from SetupDiGetClassDevs must be released here once enumeration ends.
        /// </summary>
        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE (-1), not zero.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr CreateFile(string FileName, uint DesiredAccess, uint ShareMode, IntPtr SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, IntPtr TemplateFile);

        [DllImport("hid.dll")]
        internal static extern bool HidD_GetAttributes(IntPtr HidDeviceObject, out HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll")]
        internal static extern bool HidD_GetPreparsedData(IntPtr HidDeviceObject, ref IntPtr PreparsedData);

        /// <summary>
        /// Returns a status code, not a bool; the preparsed data it reads must later go to
        /// HidD_FreePreparsedData.
        /// </summary>
        [DllImport("hid.dll")]
        internal static extern int HidP_GetCaps(IntPtr PreparsedData, ref HidCaps Capabilities);

        [DllImport("hid.dll")]
        internal static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        /// <summary>
        /// BufferLength counts bytes, and the string comes back as UTF-16.
        /// </summary>
        [DllImport("hid.dll")]
        internal static extern bool HidD_GetProductString(IntPtr HidDeviceObject, byte[] Buffer, int BufferLength);

        [DllImport("hid.dll")]
        internal static extern bool HidD_GetManufacturerString(IntPtr HidDeviceObject, byte[] Buffer, int BufferLength);
    }
}
