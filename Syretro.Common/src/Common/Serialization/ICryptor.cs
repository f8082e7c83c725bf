/*
 * Stream-to-stream encryption contract: each method takes a source stream and returns a stream of
 * the transformed data.
 */
using System.IO;

namespace Syretro.Common.Serialization
{
    public interface ICryptor
    {
        Stream Encrypt(Stream original);
        Stream Decrypt(Stream original);
    }
}
