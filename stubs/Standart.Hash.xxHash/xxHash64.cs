// Stand-in for Standart.Hash.xxHash's xxHash64: standard XXH64, computed by System.IO.Hashing.
using System.IO;
using System.IO.Hashing;
using System.Threading.Tasks;

namespace Standart.Hash.xxHash
{
    public static class xxHash64
    {
        public static async Task<ulong> ComputeHashAsync(Stream stream, int bufferSize, ulong seed)
        {
            var hash = new XxHash64(unchecked((long)seed));
            var buffer = new byte[bufferSize];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                hash.Append(new ReadOnlySpan<byte>(buffer, 0, read));
            }
            return hash.GetCurrentHashAsUInt64();
        }
    }
}
