/*
 * Builds and checks a keyed hash over an ordered list of strings. CalcCRC joins the values and a
 * trailing key with a separator. CalcMD5 hashes that UTF-8 text to lowercase hex with MD5 or
 * SHA-256. CheckCRC recomputes the digest and compares it with a supplied one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace CydaRio
{
    public class CRC
    {
        public enum HashMethods
        {
            MD5 = 0,
            SHA256 = 1
        }

        /// <summary>
        /// A null digest counts as empty. FixedTimeEquals compares UTF-16 bytes and returns false
        /// on differing lengths. The match is case-sensitive, so an uppercase hex digest never
        /// matches.
        /// </summary>
        public static bool CheckCRC(List<string> p, string CRCKey, string CRC, string Separator, HashMethods metod)
        {
            string expected = CalcCRC(p, CRCKey, Separator, metod) ?? "";
            string actual = CRC ?? "";
            return CryptographicOperations.FixedTimeEquals(
                MemoryMarshal.AsBytes(expected.AsSpan()),
                MemoryMarshal.AsBytes(actual.AsSpan()));
        }

        public static string CalcCRC(List<string> p, string CRCKey, string Separator, HashMethods metod) /* 2010-12-13 */
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            // A null item adds nothing but still gets its separator. For example, ["a", null, "b"]
            // with "|" and key "K" gives "a||b|K".
            foreach (string s in p)
            {
                if (first)
                    first = false;
                else
                    sb.Append(Separator);
                if (s != null)
                    sb.Append(s);
            }
            // The key is separated only when the list was non-empty, so an empty list hashes just
            // "K".
            if (first)
                first = false;
            else
                sb.Append(Separator);
            sb.Append(CRCKey);
            return CalcMD5(sb.ToString(), metod);
        }
        /// <summary>
        /// Any method other than MD5 falls to SHA-256, giving 64 hex characters instead of 32.
        /// </summary>
        public static string CalcMD5(string input, HashMethods metod)
        {
            string ret;
            if (metod == HashMethods.MD5)
            {
                using (MD5 crypto = MD5.Create())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(input);
                    byte[] md5 = crypto.ComputeHash(buffer);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i <= md5.Length - 1; i++)
                        sb.Append(md5[i].ToString("x2"));
                    ret = sb.ToString();
                }
            }
            else
            {
                using (SHA256 crypto = SHA256.Create())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(input);
                    byte[] md5 = crypto.ComputeHash(buffer);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i <= md5.Length - 1; i++)
                        sb.Append(md5[i].ToString("x2"));
                    ret = sb.ToString();
                }

            }
            return ret;
        }
    }
}
