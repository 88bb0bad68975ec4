/*
 * Checks that Common.GetTag gives the same tag on a second call and that, decoded, the tag holds
 * the Base64 SHA-1 of the assembly file, a dash, and a UTC time within a minute of the test run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TalreMex.Utils;
using Xunit;

namespace TalreMex.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Undoes the stand-in's scheme: the hex of an 8-byte secret, then the hex of the data
        /// XORed with it.
        /// </summary>
        private static string Decode(string tag)
        {
            // Reads the tag two hex digits at a time, so "0A1B" becomes {0x0A, 0x1B}; with an odd
            // length the last digit is dropped.
            byte[] bytes = Enumerable.Range(0, tag.Length / 2)
                .Select(i => Convert.ToByte(tag.Substring(2 * i, 2), 16)).ToArray();
            // The first 8 bytes are the key, and payload byte i is XORed with key byte i % 8, so
            // the ninth payload byte reuses key byte 0; a tag under 16 hex digits leaves nothing
            // to decode.
            byte[] data = bytes.Skip(8).Select((b, i) => (byte)(b ^ bytes[i % 8])).ToArray();
            return Encoding.ASCII.GetString(data);
        }

        [Fact]
        public void GetTag_EncryptsProgramHashAndUtcTime_OncePerProcess()
        {
            string tag = Common.GetTag();

            // A tag rebuilt later would carry a newer time, so equal tags from two calls are the
            // test's evidence of once per process.
            Assert.Equal(tag, Common.GetTag());
            string plain = Decode(tag);
            string hash;
            using (var sha1 = SHA1.Create())
            using (var exe = File.OpenRead(typeof(Common).Assembly.Location))
            {
                // The hash covers the bytes of the assembly file on disk, the same assembly that
                // defines Common.
                hash = Convert.ToBase64String(sha1.ComputeHash(exe));
            }
            Assert.StartsWith(hash + "-", plain);
            // The text after the dash must match the 24-hour pattern exactly, so any trailing
            // characters make ParseExact throw.
            DateTime time = DateTime.ParseExact(plain.Substring(hash.Length + 1), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // The window is compared with UtcNow, so a local time would fail whenever the
            // machine's zone is more than a minute off UTC.
            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}
