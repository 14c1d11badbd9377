using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Models.Api.Responses.Photos;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Services.Api
{
    public class PhotosApi
    {
        private readonly ApiConsumer api;
        private readonly ApiOptions options;
        private readonly FileSystemService fileSystem;

        public PhotosApi(
            ApiConsumer api,
            IOptions<ApiOptions> apiOptions,
            FileSystemService fileSystem)
        {
            this.api = api;
            this.options = apiOptions.Value;
            this.fileSystem = fileSystem;
        }
        
        /// <summary>
        /// Makes a call to the API to upload the provided <paramref name="photo"/>.
        /// If successful, this will upload the photo's image to the server, along with the Sequence number.
        /// </summary>
        /// <returns>A response including the uploaded image's base file ID. Use this to map onto
        /// subsequent Create Image requests ("bfileid" param).</returns>
        public async Task<UploadImageResponseModel> UploadPhotoAsync(OrderPhoto photo)
        {
            if (photo == null)
                throw new ArgumentNullException(nameof(photo));

            // Calculate the full path of the local file
            var relativePath = photo.FilePath;
            // The upload keeps the local file name, without its directory part, as the multipart
            // file name.
            var fileName = Path.GetFileName(relativePath);
            var fullPath = Path.Combine(fileSystem.PrivatePhotosDirectory, relativePath);

            // Start a request that will stream the file's contents
            await using var originalStream = File.OpenRead(fullPath);
            // The resized copy is what gets uploaded, not the original file; 768 and 95 are passed
            // straight to the image helper.
            await using var processedStream = await ImageUtility.ResizeAndOrientImageAsync(originalStream, 768, 95);
            
            // Disposing the multipart content also disposes the parts added to it, including the
            // stream content around the processed stream.
            using var content = new MultipartFormDataContent
            {
                {new StringContent(photo.Sequence.ToString()), "sequence"},
                {new StringContent(photo.IsSystemImage.ToString()), "isSystemImage"},
                {new StreamContent(processedStream), "image", fileName}
            };

            // A photo with no label is sent without a labelId field at all, not with an empty
            // value.
            if (photo.Label != null)
            {
                content.Add(new StringContent(photo.Label.Id.ToString()), "labelId");   
            }
            
            // Post to the API
            var response = await api.PostAsync<UploadImageResponseModel>(
                Constants.Api.Routes.UploadPhoto(photo.OrderCode),
                content,
                true,
                TimeSpan.FromMilliseconds(options.PhotoUploadTimeoutMs));
            
            // Only the response data is returned, so the caller maps later requests using its base
            // file ID.
            return response.Data;
        }
    }
}
