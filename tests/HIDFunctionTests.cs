/*
 * Each test writes tab-separated device lines to a temporary file, sets HID_DEVICES to it, calls
 * ListForHidDevice and checks which entries it keeps and what lands in each of the parallel lists.
 */
using System;
using System.Collections;
using System.IO;
using SELNOZO;
using Xunit;
namespace SELNOZO.Tests
{
    //ListForHidDevice on the stand-in of stubs/, one device list a test
    public class HIDFunctionTests
    {
        /// <summary>
        /// Static and never reset, so it keeps counting across tests and every generated path stays
        /// distinct.
        /// </summary>
        static int Instance;

        //one line of the list that HID_DEVICES names
        static string Device(string vid, string pid, string mi, string version, int feature, string product, string maker)
        {
            // Doubled braces are literal in string.Format; the first call in a run with pid 181c
            // and mi_00 yields a path containing pid_181c&mi_00#7&1&0.
            string path = string.Format(@"\\?\hid#vid_{0}&pid_{1}&{2}#7&{3}&0#{{4d1e55b2-f16f-11cf-88cb-001111000030}}", vid, pid, mi, ++Instance);
            // The feature value is written in decimal, so 0x805 becomes 2053.
            return string.Join("\t", path, vid, pid, version, feature, product, maker);
        }

        static ArrayList[] List(params string[] devices)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, devices);
            Environment.SetEnvironmentVariable("HID_DEVICES", file);
            try
            {
                return HIDFunction.ListForHidDevice();
            }
            finally
            {
                // The file is deleted even if the call throws, but HID_DEVICES stays set.
                File.Delete(file);
            }
        }

        [Fact]
        public void ListsSupportedMiceAndKeyboardInterfaces()
        {
            ArrayList[] hidarr = List(
                Device("0b05", "181c", "mi_01&col03", "2901", 0x805, "ROG Gladius II", "ASUSTeK Computer Inc."),
                Device("0b05", "181c", "mi_00", "2901", 9, "ROG Gladius II", "ASUSTeK Computer Inc."),
                Device("0b05", "1824", "mi_01&col03", "d002", 0x805, "ROG Spatha", "ASUSTeK"));

            // The mi_00 line of the first product is a keyboard interface, so it lands only in
            // slot 7, leaving two mice.
            Assert.Equal(2, hidarr[0].Count);
            Assert.Contains("pid_1824", (string)hidarr[0][1]);
            Assert.Equal(new object[] { "ROG Gladius II", "ROG Spatha" }, hidarr[1].ToArray());
            Assert.Equal(new object[] { "ASUSTeK Computer Inc.", "ASUSTeK" }, hidarr[2].ToArray());
            Assert.Equal(new object[] { (ushort)0x0b05, (ushort)0x0b05 }, hidarr[3].ToArray());
            Assert.Equal(new object[] { (ushort)0x181c, (ushort)0x1824 }, hidarr[4].ToArray());
            Assert.Equal(new object[] { (ushort)0x2901, (ushort)0xd002 }, hidarr[5].ToArray());
            Assert.Equal(new object[] { "Mouse", "Mouse" }, hidarr[6].ToArray());
            Assert.Single(hidarr[7]);
            Assert.Contains("mi_00", (string)hidarr[7][0]);
        }

        [Fact]
        public void DropsDevicesOutsideTheRules()
        {
            // Going by the asserts, only the 181b line passes; the mi_00 line with feature 0x805,
            // the col01 line and the other mismatches are all dropped, so slot 7 stays empty.
            ArrayList[] hidarr = List(
                Device("0b05", "181c", "mi_01&col03", "2901", 9, "Wrong length", "A"),
                Device("0b05", "181c", "mi_00", "2901", 0x805, "Wrong keyboard length", "A"),
                Device("0b05", "181c", "col01", "2901", 0x805, "Other interface", "A"),
                Device("046d", "181c", "mi_01&col03", "2901", 0x805, "Wrong VID", "A"),
                Device("0b05", "c077", "mi_01&col03", "2901", 0x805, "Wrong PID", "A"),
                Device("0b05", "181b", "mi_01&col03", "5001", 0x805, "Kept", "B"),
                Device("0b05", "181c", "mi_01&col03", "1111", 0x805, "Wrong version", "A"));

            Assert.Single(hidarr[0]);
            Assert.Equal(new object[] { "Kept" }, hidarr[1].ToArray());
            Assert.Equal(new object[] { "B" }, hidarr[2].ToArray());
            Assert.Equal(new object[] { (ushort)0x181b }, hidarr[4].ToArray());
            Assert.Empty(hidarr[7]);
        }

        [Fact]
        public void TakesAnyPidOf12cfAndReportsReversedVersionsAs181a()
        {
            ArrayList[] hidarr = List(
                Device("12cf", "9999", "mi_01&col03", "2902", 0x805, "New", "C"),
                Device("12cf", "0001", "mi_01&col03", "2700", 0x805, "Newer", "C"),
                Device("12cf", "0002", "mi_01&col03", "2901", 0x805, "Old", "C"));

            Assert.Equal(new object[] { "New", "Newer", "Old" }, hidarr[1].ToArray());
            // Boxed int and boxed ushort are never Equal, so these slots hold int 0xB05 and 0x181a
            // for versions 2902 and 2700 but the device's own ushort values for 2901.
            Assert.Equal(new object[] { 0xB05, 0xB05, (ushort)0x12cf }, hidarr[3].ToArray());
            Assert.Equal(new object[] { 0x181a, 0x181a, (ushort)0x0002 }, hidarr[4].ToArray());
        }
    }
}
