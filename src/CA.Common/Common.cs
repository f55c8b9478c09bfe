/*
 * Static helpers for file fingerprints and client details. GetMD5HashFromFile and
 * CRC32.CheckSumFile each read a whole file by path. QETag.calcETag computes Qiniu's ETag, which
 * the stub server returns as the upload hash. GetClientInfo packs the machine name, OS, user and
 * runtime version into one JSON object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace CA.Common
{
    public class Common
    {
        public static string GetMD5HashFromFile(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                // ComputeHash gives 16 bytes, and BitConverter writes them as hyphen-separated
                // uppercase pairs. Dropping the hyphens and lowercasing gives the 32-character hex
                // that the stub server compares with the submitted md5.
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }

        public static string GetClientInfo()
        {
            return JsonConvert.SerializeObject(new
            {
                MachineName = Environment.MachineName,
                OSVersion = Environment.OSVersion.ToString(),
                UserName = Environment.UserName,
                CLRVersion = Environment.Version.ToString()
            });
        }
    }

    public class CRC32
    {
        public static uint CheckSumFile(string path)
        {
            System.IO.Hashing.Crc32 crc = new System.IO.Hashing.Crc32();
            using (FileStream fs = File.OpenRead(path))
            {
                crc.Append(fs);
            }
            return crc.GetCurrentHashAsUInt32();
        }
    }

    public class QETag
    {
        /// <summary>
        /// 4 × 1024 × 1024 = 4194304 bytes. Changing it changes the hash of every file larger than
        /// one block.
        /// </summary>
        private const int BLOCK_SIZE = 4 * 1024 * 1024;

        //七牛 ETag：每 4M 一块取 SHA1，一块为 0x16+SHA1，多块为 0x96+SHA1(各块SHA1)
        public static string calcETag(string path)
        {
            MemoryStream sha1s = new MemoryStream();
            int count = 0;
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] block = new byte[BLOCK_SIZE];
                do
                {
                    int len = 0, n;
                    // A single Read may return fewer bytes than asked, so this loop keeps filling
                    // until the block is full or the file ends. Each SHA1 must cover exactly one 4
                    // MiB block.
                    while (len < BLOCK_SIZE && (n = fs.Read(block, len, BLOCK_SIZE - len)) > 0)
                    {
                        len += n;
                    }
                    byte[] hash = sha1.ComputeHash(block, 0, len);
                    sha1s.Write(hash, 0, hash.Length);
                    // The do-while runs at least once, so an empty file yields one SHA1 of zero
                    // bytes and takes the single-block form.
                    count++;
                } while (fs.Position < fs.Length);

                // One prefix byte plus a 20-byte SHA1 makes 21 bytes, which Base64 turns into 28
                // characters with no padding.
                byte[] result = new byte[21];
                if (count == 1)
                {
                    result[0] = 0x16;
                    Array.Copy(sha1s.ToArray(), 0, result, 1, 20);
                }
                else
                {
                    result[0] = 0x96;
                    // For example, a 9 MiB file gives three block hashes, 60 bytes in all, and
                    // those 60 bytes are hashed once more.
                    Array.Copy(sha1.ComputeHash(sha1s.ToArray()), 0, result, 1, 20);
                }
                // Swapping + and / gives the URL-safe Base64 alphabet.
                return Convert.ToBase64String(result).Replace('+', '-').Replace('/', '_');
            }
        }
    }
}
