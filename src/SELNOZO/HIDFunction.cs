/*
 * Enumerates present HID device interfaces through SetupAPI and narrows them to a fixed set of
 * devices, returning their paths and attributes as parallel lists. ListForHidDevice collects every
 * interface path into the shared str list. It then filters that list by feature report length, by
 * the vendor and product ID strings in ShareCode, and by interface substrings, opening each
 * candidate through GetDevice. GetDevice writes attributes and capabilities into static fields.
 * Paths containing "mi_01&col03" are queried again to fill the VID, PID, version and name lists,
 * which are then trimmed in lockstep against ShareCode.SNAry. Because results pass through static
 * fields, GetDevice must run before OpenCapabilities or Attributes are read.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Security.Cryptography;
using Microsoft.Win32;
namespace SELNOZO
{
    public class HIDFunction
    {
        #region Initialize
        //product GUID,用來尋找HID 總數
        static Guid HID_GUID = new Guid("{0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}}");

        /// <summary>
        /// Holds the device interface paths found by ListForHidDevice; it is cleared and refilled
        /// on each call and shrinks as each filter removes entries.
        /// </summary>
        internal static ArrayList str = new ArrayList();      //string 0
        /// <summary>
        /// ListForHidDevice does not write this field; it fills and returns a local list of the
        /// same name.
        /// </summary>
        internal static ArrayList KBstr = new ArrayList();      //string 0
        //Initialize Value.
        internal static IntPtr OpenHIDHandle = IntPtr.Zero;       //read and write handle
        /// <summary>
        /// The five Device lists are parallel: entry i of each belongs to the same kept
        /// "mi_01&amp;col03" path, so any removal must hit all of them at the same index.
        /// </summary>
        internal static ArrayList DeviceVID = new ArrayList();
        internal static ArrayList DevicePID = new ArrayList();
        internal static ArrayList DeviceSN = new ArrayList();
        internal static ArrayList DeviceName = new ArrayList();
        internal static ArrayList DeviceMName = new ArrayList();

        /// <summary>
        /// Overwritten by every GetDeviceCapabilities call; ListForHidDevice reads it right after
        /// GetDevice to get that device's feature report length.
        /// </summary>
        internal static NativeMethods.HidCaps OpenCapabilities;
        /// <summary>
        /// Overwritten by each GetDevice call with FunctionNum 1 or 2, which then returns it.
        /// </summary>
        internal static NativeMethods.HIDD_ATTRIBUTES Attributes;
        private static IntPtr PreparsedData2 = IntPtr.Zero;

        private static NativeMethods.HIDD_ATTRIBUTES CompareDevice = new NativeMethods.HIDD_ATTRIBUTES();
        #endregion

        public static ArrayList[] ListForHidDevice()
        {
            //取得所有插在USB Hub的HID Device
            String DevicePath = "";
            bool Success;
            int DeviceIndex = 0;
            IntPtr DeviceInfoSet = IntPtr.Zero;
            NativeMethods.DeviceInterfaceData DeviceInterfaceData_RW = new NativeMethods.DeviceInterfaceData();
            OpenHIDHandle = IntPtr.Zero;


            //get Handle
            DeviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref HID_GUID, null, IntPtr.Zero, NativeMethods.DIGCF_PRESENT | NativeMethods.DIGCF_DEVICEINTERFACE);	//get HID Device Handle

            // SetupAPI checks cbSize against the structure size for the process's pointer width:
            // 32 bytes for 64-bit and 28 for 32-bit. Any other width makes the method return null.
            if (IntPtr.Size == 8) //64-bit driver
                DeviceInterfaceData_RW.Size = 32;
            else if (IntPtr.Size == 4) //32-bit driver
                DeviceInterfaceData_RW.Size = 28;
            else //neither 32- nor 64-bit IntPtr.Size??
                return null;
            // Index 0 is fetched before the loop. Each pass reads the path at the current index
            // and asks for the next one, and enumeration stops once SetupDiEnumDeviceInterfaces
            // returns false past the last device.
            Success = NativeMethods.SetupDiEnumDeviceInterfaces(DeviceInfoSet, 0, ref HID_GUID, (uint)DeviceIndex, ref DeviceInterfaceData_RW);
            str.Clear(); //清空HID清單

            do //依序取得所有插在USB Hub的HID Device
            {
                if (Success)
                {
                    DevicePath = GetDevicePath(DeviceInfoSet, ref DeviceInterfaceData_RW);
                    str.Add(DevicePath);         //add to global data
                    DeviceIndex += 1;
                    Success = NativeMethods.SetupDiEnumDeviceInterfaces(DeviceInfoSet, 0, ref HID_GUID, (uint)DeviceIndex, ref DeviceInterfaceData_RW);
                }
            } while (Success);

            // The device list handle is freed once all paths have been copied out as strings;
            // later steps open devices by path only.
            NativeMethods.SetupDiDestroyDeviceInfoList(DeviceInfoSet); //free the memory reserved for hDevInfo 

            for (int a = 0; a < str.Count; a++)//清除非自訂規格的攝影机
            {
                // The expected feature report length depends on the interface: 9 for "mi_00",
                // 0x805 for "mi_01&col03", and 65535 for any other path. For example, a
                // "mi_01&col03" path whose device reports 0x805 stays, while one reporting 9 is
                // removed.
                int CompareValue = 65535;
                CompareDevice = GetDevice(str[a], 2);
                if (str[a].ToString().Contains("mi_00"))
                {
                    CompareValue = 9;
                }
                else if (str[a].ToString().Contains("mi_01&col03"))
                {
                    CompareValue = 0x805;
                }

                if (OpenCapabilities.FeatureReportByteLength != CompareValue)
                {
                    str.RemoveAt(a);
                    // Stepping the index back makes the loop test the entry that shifted into slot
                    // a after the removal.
                    if (a == 0) a = -1;
                    else a--;
                }
            }

            //清除非自訂VID的攝影机
            for (int b = 0; b < str.Count; b++)
            {
                // A path stays if it contains any ShareCode.VIDAry entry, and it is removed only
                // after the last entry fails (c + 1 == Length). With two entries, a path matching
                // neither is dropped at c = 1.
                for (int c = 0; c < ShareCode.VIDAry.Length; c++)
                {
                    if (str[b].ToString().Contains(ShareCode.VIDAry[c]))
                    {
                        break;
                    }
                    else
                    {
                        if ((c + 1) ==ShareCode.VIDAry.Length)
                        {
                            str.RemoveAt(b);
                            b--; 
                            break;
                        }
                    }
                }
            }
            //清除非自訂PID的攝影机
            for (int d = 0; d < str.Count; d++)
            {
                for (int e = 0; e < ShareCode.PIDAry.Length; e++)
                {
                    // Paths containing ShareCode.VIDAry[1] skip the PID test and are kept; every
                    // other path must contain one of the ShareCode.PIDAry entries.
                    if (!str[d].ToString().Contains(ShareCode.VIDAry[1]))
                    {
                        if (str[d].ToString().Contains(ShareCode.PIDAry[e]))
                        {
                            break;
                        }
                        else
                        {
                            if ((e + 1) == ShareCode.PIDAry.Length)
                            {
                                str.RemoveAt(d);
                                d--;
                                break;
                            }
                        }
                    }
                }
            }

            // Cleared here so that GetDevice case 1 below appends names starting from index 0,
            // aligned with Evastr.
            DeviceVID.Clear();
            DevicePID.Clear();
            DeviceSN.Clear();
            DeviceName.Clear();
            DeviceMName.Clear();

            //清除非自訂SN的攝影机
            ArrayList KBstr = new ArrayList();
            // "mi_00" paths are moved out of str into the local KBstr, which is returned in slot 7
            // without further queries.
            for (int a = 0; a < str.Count; a++)
            {
                if (str[a].ToString().Contains("mi_00"))
                {
                    KBstr.Add(str[a]);
                    str.RemoveAt(a);
                    a--;
                }
            }

            ArrayList Evastr = new ArrayList();
            for (int e = 0; e < str.Count; e++)
            {
                // Only "mi_01&col03" paths move on to Evastr; anything else left in str is not
                // returned.
                if (str[e].ToString().Contains("mi_01&col03"))
                {
                    Evastr.Add(str[e]);
                    str.RemoveAt(e);
                    e--;
                }
            }

            for (int a = 0; a < Evastr.Count; a++)
            {
                // Case 1 also appends one entry each to DeviceName and DeviceMName, so after this
                // loop all five lists have Evastr.Count entries in the same order.
                CompareDevice = GetDevice(Evastr[a], 1);
                DeviceVID.Add(CompareDevice.VendorID);
                DevicePID.Add(CompareDevice.ProductID);
                // DeviceSN holds the HID VersionNumber field, which is the value the SNAry check
                // compares.
                DeviceSN.Add(CompareDevice.VersionNumber);
            }

            for (int d = 0; d < Evastr.Count; d++)
            {
                for (int e = 0; e < ShareCode.SNAry.Length; e++)
                {
                    // Each entry's version must equal one ShareCode.SNAry value. Otherwise index d
                    // is removed from Evastr and all five lists together, keeping them aligned,
                    // and d steps back.
                    if (Convert.ToInt32(DeviceSN[d]) == ShareCode.SNAry[e])
                    {
                        break;
                    }
                    else
                    {
                        if ((e + 1) == ShareCode.SNAry.Length)
                        {
                            DeviceName.RemoveAt(d);
                            DeviceMName.RemoveAt(d);
                            DeviceVID.RemoveAt(d);
                            DevicePID.RemoveAt(d);
                            DeviceSN.RemoveAt(d);
                            Evastr.RemoveAt(d);
                            d--;
                            break;
                        }
                    }
                }
            }

            //vid pid sn

            //新機反向模式
            for (int i = 0; i < DeviceSN.Count; i++)
            {
                // Devices reporting version 0x2902 or 0x2700 get their VID and PID replaced by
                // 0xB05 and 0x181a, values also listed in ShareCode as "0b05" and "181a".
                if (Convert.ToInt32(DeviceSN[i]) == 0x2902 || Convert.ToInt32(DeviceSN[i]) == 0x2700)
                {
                    DeviceVID[i] = 0xB05;
                    DevicePID[i] = 0x181a;
                }
            }

            // Result slots are 0 paths, 1 DeviceName, 2 DeviceMName, 3 VID, 4 PID, 5 version, 6 a
            // "Mouse" label per path, and 7 the "mi_00" paths. Slots 1 to 5 are the shared static
            // lists themselves, so a later call changes what an earlier caller holds.
            ArrayList[] hidarr = new ArrayList[8];
            ArrayList dtype = new ArrayList();

            for (int d = 0; d < Evastr.Count; d++)
                dtype.Add("Mouse");

            hidarr[0] = Evastr;
            hidarr[1] = DeviceName;
            hidarr[2] = DeviceMName;
            hidarr[3] = DeviceVID;
            hidarr[4] = DevicePID;
            hidarr[5] = DeviceSN;
            hidarr[6] = dtype;
            hidarr[7] = KBstr;

            return hidarr;
        }

        /// <summary>
        /// Uses the SetupAPI two-call pattern: the first call has no buffer and fails, reporting
        /// the required size, and the second fills oDetail. Null is returned if the first call
        /// succeeds or the second fails.
        /// </summary>
        internal static string GetDevicePath(IntPtr hInfoSet, ref NativeMethods.DeviceInterfaceData oInterface)
        {
            UInt32 nRequiredSize = 0;
            NativeMethods.DeviceInterfaceDetailData oDetail = new NativeMethods.DeviceInterfaceDetailData();

            // cbSize must be the size of the fixed part of the detail structure for this pointer
            // width, not the full buffer size.
            if (IntPtr.Size == 4)
            {
                oDetail.Size = 5;
            }
            else if (IntPtr.Size == 8)
            {
                oDetail.Size = 8;
            }

            //get nRequiredSize value
            if (!NativeMethods.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface,
                IntPtr.Zero, 0, ref nRequiredSize, IntPtr.Zero))
                if (NativeMethods.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface,
                    ref oDetail, nRequiredSize, ref nRequiredSize, IntPtr.Zero))
                    return oDetail.DevicePath;
            return null;
        }

        /// <summary>
        /// Opens the device at DevicePath, reads its attributes and capabilities into the static
        /// fields, closes the handle and returns Attributes. FunctionNum 1 also appends to
        /// DeviceName and DeviceMName, and 2 only reads. Any other value returns Attributes from
        /// the previous call, and an empty path returns a zeroed structure without opening
        /// anything.
        /// </summary>
        internal static NativeMethods.HIDD_ATTRIBUTES GetDevice(object DevicePath, int FunctionNum)
        {
            if (DevicePath.ToString().Length > 0)
            {
                OpenHIDHandle = NativeMethods.CreateFile(DevicePath.ToString(), 0, NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                    IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0xC0000000, IntPtr.Zero);

                //dwShareMode: FILE_SHARE_READ與FILE_SHARE_WRITE恆為真(開啟讀寫物件的共享模式)，
                //dwcreationflags: OPEN_EXISTING恆為真(在Device已經存在的前提下，開啟讀寫物件)，
                switch (FunctionNum)
                {
                    case 1:
                        Attributes = new NativeMethods.HIDD_ATTRIBUTES();
                        // HidD_GetAttributes requires Size to be set to the structure size before
                        // the call.
                        Attributes.Size = Marshal.SizeOf(Attributes);
                        NativeMethods.HidD_GetAttributes(OpenHIDHandle, out Attributes);
                        GetDeviceCapabilities(OpenHIDHandle);
                        DeviceName.Add(Functions.GetPName());
                        DeviceMName.Add(Functions.GetMName());
                        Functions.CloseHandle(OpenHIDHandle);
                        break;

                    case 2:
                        Attributes = new NativeMethods.HIDD_ATTRIBUTES();
                        Attributes.Size = Marshal.SizeOf(Attributes);
                        NativeMethods.HidD_GetAttributes(OpenHIDHandle, out Attributes);
                        GetDeviceCapabilities(OpenHIDHandle);
                        Functions.CloseHandle(OpenHIDHandle);
                        break;
                    default:
                        break;
                }
                return Attributes;
            }
            else
            {
                return (new NativeMethods.HIDD_ATTRIBUTES());
            }
        }

        internal static void GetDeviceCapabilities(IntPtr DeviceHandle)
        {
            //System.AccessViolationException:
            //  嘗試讀取或寫入受保護的記憶體。這通常表示有其他的記憶體已損毀。
            //從HidD_GetPreparsedData(OpenHIDHandle, ref PreparsedData2);得到的值是null 所以下一行出現衝突
            OpenCapabilities = new NativeMethods.HidCaps();
            PreparsedData2 = IntPtr.Zero;
            try
            {
                // Skips the queries when CreateFile returned INVALID_HANDLE_VALUE (-1).
                // OpenCapabilities then stays zeroed, so a feature length of 0 fails every filter
                // comparison. The test reads OpenHIDHandle, which GetDevice has just set to the
                // handle it passes in.
                if (OpenHIDHandle != new IntPtr(-1))
                {
                    NativeMethods.HidD_GetPreparsedData(OpenHIDHandle, ref PreparsedData2);
                    NativeMethods.HidP_GetCaps(PreparsedData2, ref OpenCapabilities);
                    // The preparsed data is freed right after HidP_GetCaps copies the capabilities
                    // out of it.
                    NativeMethods.HidD_FreePreparsedData(PreparsedData2);
                }
            }
            catch (AccessViolationException)
            { ;}
        }

        //--------------------------------------------//

        //移除非自訂格式hid的列表
        private static void RemoveAtDevice(int Address)
        {
            // Removes one index from str and the five parallel lists together so they stay
            // aligned; Address must be valid in all six.
            str.RemoveAt(Address);
            DeviceName.RemoveAt(Address);
            DeviceMName.RemoveAt(Address);
            DeviceVID.RemoveAt(Address);
            DevicePID.RemoveAt(Address);
            DeviceSN.RemoveAt(Address);
        }
    }

    /// <summary>
    /// The vendor and product IDs are lowercase hex strings matched as substrings of device paths,
    /// and the SNAry values are compared with HIDD_ATTRIBUTES.VersionNumber.
    /// </summary>
    internal class ShareCode
    {
        internal static string[] VIDAry = { "0b05", "12cf" };
        internal static string[] PIDAry = { "181c", "1824", "181a", "181b", "0272", "185b" };
        internal static int[] SNAry = { 0xd000,0xd002,0x4201,0x4200,0x2700,0x2901,0x2902,0x3400,0x3401,0x5000,0x5001 };
    }
}
