// Stands in for Xamarin.FFImageLoading's ImageService, Configuration and CacheType: the configured HttpClient, disk
// cache folder and duration, and the memory cache, through which CachedImage (FFImageLoading.Forms) loads images.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;

namespace FFImageLoading
{
    public interface IImageService
    {
        void Initialize(Configuration configuration);
        void InvalidateMemoryCache();
    }

    public class ImageService : IImageService
    {
        private readonly ConcurrentDictionary<string, byte[]> memoryCache = new ConcurrentDictionary<string, byte[]>();

        public static IImageService Instance { get; } = new ImageService();

        internal Configuration Configuration { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration) => Configuration = configuration;

        public void InvalidateMemoryCache() => memoryCache.Clear();

        /// <summary>
        /// The image under the key: from the memory cache, else from the disk cache while younger than the duration,
        /// else fetched (and kept in the caches the cache type allows: null or All both, Memory or Disk one, None none).
        /// </summary>
        internal async Task<byte[]> LoadAsync(string key, CacheType? cacheType, Func<HttpClient, Task<byte[]>> fetch)
        {
            var useMemory = key != null && cacheType != CacheType.Disk && cacheType != CacheType.None;
            var useDisk = key != null && cacheType != CacheType.Memory && cacheType != CacheType.None;
            if (useMemory && memoryCache.TryGetValue(key, out var image))
                return image;
            string file = null;
            if (useDisk)
            {
                using var sha = SHA1.Create();
                file = Path.Combine(Directory.CreateDirectory(Configuration.DiskCachePath).FullName,
                                    string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2"))));
            }
            if (file != null && File.Exists(file) && DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < Configuration.DiskCacheDuration)
                image = File.ReadAllBytes(file);
            else
            {
                image = await fetch(Configuration.HttpClient);
                if (file != null)
                    File.WriteAllBytes(file, image);
            }
            if (useMemory)
                memoryCache[key] = image;
            return image;
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; } = new HttpClient();
        public string DiskCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "FFImageLoading");
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}
