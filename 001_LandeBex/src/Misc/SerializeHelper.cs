using System;
using System.Runtime.InteropServices;

namespace LandeBex.Misc
{
    public static class SerializeHelper
    {
        /// <summary>Converts a structure to a byte array.</summary>
        /// <typeparam name="T">Type of the structure.</typeparam>
        /// <param name="msg">The message.</param>
        /// <returns>Byte array.</returns>
        public static byte[] SerializeMessage<T>(T msg) where T : struct
        {
            // The size is the marshalled layout from Marshal.SizeOf, which can differ from the
            // managed size of T.
            int sz = Marshal.SizeOf(typeof(T));
            byte[] arr = new byte[sz];
            IntPtr ptr = Marshal.AllocHGlobal(sz);
            Marshal.StructureToPtr(msg, ptr, true);
            Marshal.Copy(ptr, arr, 0, sz);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
    }
}
