/*
 * Packs values into byte arrays and unpacks them at a caller-held cursor p, which each method
 * advances by exactly the bytes it touches, so calls chain to build or parse one record. Shorts
 * are stored big-endian by hand and ints little-endian by hand; floats, longs and int arrays go
 * little-endian through DataConverter. Arrays are indexed with no range checks of their own, so
 * the caller must size them first, as FBXCache does with CalculateLength. Strings take a fixed
 * 128-byte UTF-16 slot.
 */
namespace ZalsaRix.Fbx {
    using System;
    using System.Text;
    using UnityEngine;
    using Mono;
    

    public static class FBXCacheExtensionMethods {

        /// <summary>
        /// Big-endian, high byte first. The low byte is s minus its high part: 300 (0x012C) gives 1
        /// then 44, and -1 gives 255 then 255, because &gt;&gt; keeps the sign.
        /// </summary>
        public static void AddShort(this byte[] byteArray, short s, ref int p) {
            byte d = (byte)(s >> 8);
            byte low = (byte)(s - ((s >> 8) << 8));
            byteArray[p] = d;
            byteArray[p + 1] = low;
            p += 2;
        }

        /// <summary>
        /// Reverses AddShort; the sum is an int, and the cast back to short restores negatives:
        /// bytes 255, 255 give 65535, which casts to -1.
        /// </summary>
        public static short GetShort(this byte[] byteArray, ref int p) {
            short s = (short)((byteArray[p] << 8) + byteArray[p + 1]);
            p += 2;
            return s;
        }

        /// <summary>
        /// Little-endian, unlike AddShort, with the lowest byte first, so 300 is stored as 44, 1,
        /// 0, 0.
        /// </summary>
        public static void AddInt(this byte[] byteArray, int i, ref int p) {
            byte h1 = (byte)i;
            byte h2 = (byte)(i >> 8);
            byte h3 = (byte)(i >> 16);
            byte h4 = (byte)(i >> 24);
            byteArray[p] = h1;
            byteArray[p + 1] = h2;
            byteArray[p + 2] = h3;
            byteArray[p + 3] = h4;
            p += 4;
        }

        /// <summary>
        /// Reassembles AddInt's byte order; a top byte of 128 or more shifts into bit 31 and yields
        /// the negative value that was written.
        /// </summary>
        public static int GetInt(this byte[] byteArray, ref int p) {
            int i = ((byteArray[p]) + (byteArray[p + 1] << 8) + (byteArray[p + 2] << 16) + (byteArray[p + 3] << 24));
            p += 4;
            return i;
        }

        public static void AddLong(this byte[] byteArray, long l, ref int p) {
            DataConverter.LittleEndian.PutBytes(byteArray, p, l);
            p += 8;
        }

        public static long GetLong(this byte[] byteArray, ref int p) {
            long l = DataConverter.LittleEndian.GetInt64(byteArray, p);
            p += 8;
            return l;
        }

        public static void AddBool(this byte[] byteArray, bool b, ref int p) {
            byteArray[p] = (byte)(b ? 1 : 0);
            p += 1;
        }

        public static bool GetBool(this byte[] byteArray, ref int p) {
            bool b = byteArray[p] != 0;
            p += 1;
            return b;
        }

        /// <summary>
        /// Each vector takes 12 bytes: x, y and z as little-endian floats at offsets 0, 4 and 8.
        /// </summary>
        public static void AddVector3sNew(this byte[] byteArray, Vector3[] vArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++) {
                dc.PutBytes(byteArray, p, vArray[i][0]);
                dc.PutBytes(byteArray, p + 4, vArray[i][1]);
                dc.PutBytes(byteArray, p + 8, vArray[i][2]);
                p += 12;
            }
        }

        /// <summary>
        /// howMany comes from a count stored earlier in the record, so a wrong count shifts every
        /// later field.
        /// </summary>
        public static Vector3[] GetVector3sNew(this byte[] byteArray, int howMany, ref int p) {
            Vector3[] vArray = new Vector3[howMany];
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++) {
                vArray[i] = new Vector3(dc.GetFloat(byteArray, p), dc.GetFloat(byteArray, p + 4), dc.GetFloat(byteArray, p + 8));
                p += 12;
            }
            return vArray;
        }

        /// <summary>
        /// 8 bytes per vector, x then y.
        /// </summary>
        public static void AddVector2s(this byte[] byteArray, Vector2[] vArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++) {
                dc.PutBytes(byteArray, p, vArray[i][0]);
                dc.PutBytes(byteArray, p + 4, vArray[i][1]);
                p += 8;
            }
        }

        public static Vector2[] GetVector2s(this byte[] byteArray, int howMany, ref int p) {
            Vector2[] vArray = new Vector2[howMany];
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++) {
                vArray[i] = new Vector2(dc.GetFloat(byteArray, p), dc.GetFloat(byteArray, p + 4));
                p += 8;
            }
            return vArray;
        }

        public static void AddInts(this byte[] byteArray, int[] iArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < iArray.Length; i++) {
                dc.PutBytes(byteArray, p, iArray[i]);
                p += 4;
            }
        }

        public static int[] GetInts(this byte[] byteArray, int howMany, ref int p) {
            int[] iArray = new int[howMany];
            DataConverter dc = DataConverter.LittleEndian;
            for (int i = 0; i < iArray.Length; i++) {
                iArray[i] = dc.GetInt32(byteArray, p);
                p += 4;
            }
            return iArray;
        }

        public static void AddVector3(this byte[] byteArray, Vector3 vArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            dc.PutBytes(byteArray, p, vArray[0]);
            dc.PutBytes(byteArray, p + 4, vArray[1]);
            dc.PutBytes(byteArray, p + 8, vArray[2]);
            p += 12;
        }

        public static Vector3 GetVector3(this byte[] byteArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            Vector3 vArray = new Vector3(dc.GetFloat(byteArray, p), dc.GetFloat(byteArray, p + 4), dc.GetFloat(byteArray, p + 8));
            p += 12;
            return vArray;
        }

        /// <summary>
        /// 16 bytes, in r, g, b, a order.
        /// </summary>
        public static void AddColor(this byte[] byteArray, Color c, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            dc.PutBytes(byteArray, p, c.r);
            dc.PutBytes(byteArray, p + 4, c.g);
            dc.PutBytes(byteArray, p + 8, c.b);
            dc.PutBytes(byteArray, p + 12, c.a);
            p += 16;
        }

        public static Color GetColor(this byte[] byteArray, ref int p) {
            DataConverter dc = DataConverter.LittleEndian;
            Color c = new Color(dc.GetFloat(byteArray, p), dc.GetFloat(byteArray, p + 4), dc.GetFloat(byteArray, p + 8), dc.GetFloat(byteArray, p + 12));
            p += 16;
            return c;
        }

        /// <summary>
        /// Always advances by 128 bytes whatever the string's length; bytes past the text are left
        /// as they are, which are zeros in the freshly allocated buffers FBXCache passes. Strings
        /// over 64 chars are cut to their first 64.
        /// </summary>
        public static void AddStringFixed(this byte[] byteArray, string s, ref int p) {
            if (s.Length > FBXCache.StringLength) {
                s = s.Substring(0, FBXCache.StringLength);
                Debug.Log("Shortening name from to {0}".Insert(s));
            }
            byte[] stringBytes = System.Text.Encoding.Unicode.GetBytes(s);
            for (int i = 0; i < stringBytes.Length; i++) {
                byteArray[p + i] = stringBytes[i];
            }
            p += FBXCache.StringLength * 2;
        }

        /// <summary>
        /// Always consumes 128 bytes and trims trailing NUL chars, which removes the zero padding
        /// left by AddStringFixed.
        /// </summary>
        public static string GetStringFixed(this byte[] byteArray, ref int p) {
            byte[] stringBytes = new byte[FBXCache.StringLength * 2];
            for (int i = 0; i < stringBytes.Length; i++) {
                stringBytes[i] = byteArray[p + i];
            }
            string s = System.Text.Encoding.Unicode.GetString(stringBytes).TrimEnd(new char[] { '\0' });
            p += FBXCache.StringLength * 2;
            return s;
        }
    }
}
