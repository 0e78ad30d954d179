/*
 * Computes SHA-256 digests of a stream or byte array as lowercase hex text. Each call creates and
 * disposes its own SHA256 instance, and both overloads hand the 32-byte digest to one shared
 * formatter.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cyriro.Mobile.Components.Hashing
{
    public class HashProvider : IHashProvider
    {
        public string GenerateSha256Hash(Stream stream)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Reads and hashes from the stream's current position to its end.
                byte[] hash = sha256Hash.ComputeHash(stream);

                return ConvertHashToString(hash);
            }
        }

        public string GenerateSha256Hash(byte[] bytes)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] hash = sha256Hash.ComputeHash(bytes);

                return ConvertHashToString(hash);
            }
        }

        private string ConvertHashToString(IEnumerable<byte> bytes)
        {
            StringBuilder build = new StringBuilder();

            foreach (var b in bytes)
            {
                // Two lowercase digits per byte: 0x0A becomes "0a", and 32 bytes give 64
                // characters.
                build.Append(b.ToString("x2"));
            }

            return build.ToString();
        }
    }
}
