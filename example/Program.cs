/*
 * Prints each supported mouse that HIDFunction.ListForHidDevice returns, with its names and IDs,
 * then the path of every keyboard interface it found.
 */
using System;
using System.Collections;
using SELNOZO;
namespace Example
{
    //Lists the supported mice and their keyboard interfaces
    internal class Program
    {
        internal static void Main()
        {
            ArrayList[] hidarr = HIDFunction.ListForHidDevice();
            // The lists are parallel by index, and slot 0 gives the mouse count.
            if (hidarr[0].Count == 0)
                Console.WriteLine("No supported mouse found.");
            for (int i = 0; i < hidarr[0].Count; i++)
            {
                Console.WriteLine("{0} {1}", hidarr[6][i], hidarr[0][i]);
                Console.WriteLine("  {0}, {1}", hidarr[1][i], hidarr[2][i]);
                // X4 pads each value to four hex digits, so 0x0b05 prints as 0B05.
                Console.WriteLine("  VID {0:X4} PID {1:X4} version {2:X4}", hidarr[3][i], hidarr[4][i], hidarr[5][i]);
            }
            foreach (object path in hidarr[7])
                Console.WriteLine("Keyboard interface {0}", path);
        }
    }
}
