/*
 * Copies one stream into another chunk by chunk and returns the byte count, throwing a
 * ValidationException once that count passes maxBytes.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Others.Utils
{
    public static class StreamLimits
    {
        public static async Task<long> CopyWithinLimitAsync(Stream source, Stream destination, long maxBytes)
        {
            var buffer = new byte[81920];
            long total = 0;
            int b;
            while ((b = await source.ReadAsync(buffer)) > 0)
            {
                total += b;
                // The check runs before the write, so the chunk that crosses the limit is never
                // written, but earlier chunks already are.
                if (total > maxBytes)
                    throw new ValidationException($"File size exceeds the maximum allowed ({maxBytes} bytes).");
                await destination.WriteAsync(buffer.AsMemory(0, b));
            }
            return total;
        }
    }
}
