/*
 * Contract for SHA-256 hashing of streams or byte arrays into text.
 */
using System.IO;


namespace Cyriro.Mobile.Components.Hashing
{
    public interface IHashProvider
    {
        string GenerateSha256Hash(Stream stream);
        string GenerateSha256Hash(byte[] bytes);
    }
}
