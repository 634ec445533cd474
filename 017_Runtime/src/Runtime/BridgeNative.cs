/*
 * P/Invoke bindings to the native bridge library, plus helpers that turn .NET strings into UTF-8
 * byte strings with a zero terminator and read zero-terminated native strings back. Private
 * externs are reached through public Cs-prefixed wrappers, so callers work with strings and byte
 * arrays instead of pointers. The static constructor registers the NativeLog callbacks before the
 * first call into the library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    static class BridgeNative
    {
        const string DllName = "Bridge_Win64";

        /// <summary>
        /// Kept private; callers go through CsOpen, which supplies the terminated UTF-8 path.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Open(byte[] path);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close(Int32 handle);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ReadPropertiesJSON(Int32 handle);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 ReadTextureSize(Int32 handle, byte[] name);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 ReadTexture(Int32 handle, byte[] name, byte[] buffer, Int32 size);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ReadMaterialsJSON(Int32 handle);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ReadGeometryPath(Int32 handle);

        /// <summary>
        /// Public raw binding with no Cs wrapper; it returns the native Int64 as is.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 ReadGeometrySize(Int32 handle);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogFunc(NativeLog.LogFunc cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogWarnFunc(NativeLog.LogFunc cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogErrorFunc(NativeLog.LogFunc cb);

        /// <summary>
        /// Runs before the first use of this class, so the log callbacks are in place before Open
        /// or any read.
        /// </summary>
        static BridgeNative()
        {
            SetLogFunc(NativeLog.Info);
            SetLogWarnFunc(NativeLog.Warn);
            SetLogErrorFunc(NativeLog.Error);
        }

        public static Int32 CsOpen(string path)
        {
            return Open(ToCStr(path));
        }

        public static string CsReadPropertiesJson(Int32 handle)
        {
            return ToCsStr(ReadPropertiesJSON(handle));
        }

        private static Int64 CsReadTextureSize(Int32 handle, string name)
        {
            return ReadTextureSize(handle, ToCStr(name));
        }

        public static byte[] CsReadTexture(Int32 handle, string name)
        {
            // Textures take two calls: the size query sets the buffer length, and a size of zero
            // or below means there is no data, so null is returned.
            Int32 bufferSize = (Int32)CsReadTextureSize(handle, name);
            if (bufferSize <= 0)
            {
                return null;
            }

            byte[] buffer = new byte[bufferSize];
            ReadTexture(handle, ToCStr(name), buffer, bufferSize);
            return buffer;
        }

        public static string CsReadMaterialsJson(Int32 handle)
        {
            return ToCsStr(ReadMaterialsJSON(handle));
        }

        public static string CsReadGeometryPath(Int32 handle)
        {
            return ToCsStr(ReadGeometryPath(handle));
        }

        /// <summary>
        /// BitConverter.GetBytes on a char gives two bytes, so "ab" becomes 61 62 00 00: UTF-8 text
        /// plus a zero terminator.
        /// </summary>
        private static byte[] ToCStr(string str)
        {
            var cstrArr = new List<byte>();
            cstrArr.AddRange(Encoding.UTF8.GetBytes(str));
            cstrArr.AddRange(BitConverter.GetBytes('\0'));
            return cstrArr.ToArray();
        }

        /// <summary>
        /// Copies bytes one at a time until the first zero byte, then decodes them as UTF-8; a
        /// pointer to a zero byte gives an empty string.
        /// </summary>
        private static string ToCsStr(IntPtr ptr)
        {
            var cstrArr = new List<byte>();
            int offset = 0;
            var b = Marshal.ReadByte(ptr, offset);
            while (b != 0)
            {
                cstrArr.Add(b);
                offset += 1;
                b = Marshal.ReadByte(ptr, offset);
            }
            return Encoding.UTF8.GetString(cstrArr.ToArray());
        }
    }
}
