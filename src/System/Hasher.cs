/*
 * Turns text into hex digests: a salted SHA-512 digest for general hashing and two MD5 variants,
 * one with a caller-chosen character set and one with UTF-8. All three return the digest as hex
 * without dashes. GetMD5 and GetMD5Hash produce uppercase text, and GetHash and GetMD5Hash return
 * an empty string when hashing throws.
 */
#region Imports

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Tudao.Core.General;

#endregion

namespace JackyunService.Business.System
{
    public class Hasher
    {
        /// <summary>
        /// 根据文本计算获得散列码
        /// </summary>
        /// <param name="text">输入文本</param>
        /// <returns>输出散列码</returns>
        public static string GetHash(string text)
        {
            string hash = "";
            // The same fixed prefix and suffix surround every input, so equal texts always give
            // equal hashes; the output is 128 hex characters.
            string salted = "螳螂捕蝉" + text + "黄雀在后";

            using var hasher = new SHA512CryptoServiceProvider();
            try
            {
                MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(salted));
                hash = BitConverter.ToString(hasher.ComputeHash(ms)).Replace("-", "");
            }catch (Exception x)
            {
                Logger.WriteLine("计算校验码时触发异常：");
                Logger.WriteLine(x.Message);
                return "";
            }
            return hash;
        }

        /// <summary>
        /// 获取MD5加密字符串
        /// </summary>
        /// <param name="encypStr">加密字符串</param>
        /// <param name="charset">编码方式</param>
        /// <returns>返回加密后的字符串</returns>
        public static string GetMD5(string encypStr, string charset)
        {
            byte[] bytes;

            using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // GB2312 and the other code pages are there only once their provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            try
            {
                // An unknown or null charset name throws here and the bytes fall back to GB2312,
                // so the caller still gets a digest.
                bytes = Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception exception)
            {
                bytes = Encoding.GetEncoding("GB2312").GetBytes(encypStr);
                Console.WriteLine(exception);
            }
            // The result is 32 uppercase hex characters.
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToUpper();
        }

        /// <summary>
        /// 获取文本的MD5散列值
        /// </summary>
        /// <param name="text">输入文本</param>
        /// <returns>输出MD5散列值</returns>
        public static string GetMD5Hash(string text)
        {
            string hash;

            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(text));

                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // x2 gives two lowercase digits per byte; ToUpper then matches GetMD5's
                        // uppercase format, so with a UTF-8 charset both methods return the same
                        // string for the same text.
                        sb.Append(hashBytes[i].ToString("x2"));
                    }
                    hash = sb.ToString().ToUpper();
                }
            }
            catch (Exception x)
            {
                Logger.Add(x.Message);
                hash = string.Empty;
            }
            return hash;
        }
    }
}
