using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Api.Requests.Logging;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Microsoft.Extensions.Options;

namespace Gallelio.InspectR.Services.Api
{
    /// <summary>
    /// Uploads diagnostics; both calls also work without a session.
    /// </summary>
    public class LoggingApi
    {
        private readonly ApiConsumer           api;
        private readonly AuthStorage           authStorage;
        private readonly IPlatformService      deviceIdService;
        private readonly FileSystemService     fileSystemService;
        private readonly GeneralOptions        generalOptions;

        public LoggingApi(
                ApiConsumer              api,
                AuthStorage              authStorage,
                IPlatformService         deviceIdService,
                FileSystemService        fileSystemService,
                IOptions<GeneralOptions> generalOptions)
        {
            this.api               = api;
            this.authStorage       = authStorage;
            this.deviceIdService   = deviceIdService;
            this.fileSystemService = fileSystemService;
            this.generalOptions    = generalOptions.Value;
        }

        /// <summary>
        /// Username and password let logs be sent before sign-in; the request is authenticated only
        /// when a session exists.
        /// </summary>
        public async Task SubmitLogsAsync(string comments, string username = null, string password = null)
        {
            var requestForm = new SubmitLogsRequestModel
                {
                    Comments   = comments,
                    Username   = username,
                    Password   = password,
                    UniqueID   = deviceIdService.GetDeviceUniqueId(),
                    AppVersion = generalOptions.AppVersion
                }
                .ToMultipartForm();

            string logsDir = fileSystemService.LogFileDirectory;
            var logFileStreams = new List<Stream>();

            try
            {
                foreach (string logFile in Directory.EnumerateFiles(logsDir))
                {
                    // ReadWrite sharing allows reading files the logger still has open for
                    // writing. Each file is copied into memory so that it can be closed before the
                    // upload.
                    await using var fileStream = File.Open(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    var memStream = new MemoryStream();

                    await fileStream.CopyToAsync(memStream);
                    memStream.Seek(0, SeekOrigin.Begin);

                    var fileContent = new StreamContent(memStream);
                    string fileName = Path.GetFileName(logFile);

                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("text/plain");

                    requestForm.Add(fileContent, name: fileName, fileName: fileName);

                    // The memory streams are kept until after the post and disposed only then,
                    // since the form reads them during the send.
                    logFileStreams.Add(memStream);
                }

                await api.PostAsync<string>("logging/submit_logs", requestForm, authorization: authStorage.IsSignedIn);
            }
            finally
            {
                foreach (var stream in logFileStreams)
                    await stream.DisposeAsync();
            }
        }

        public async Task<int?> ReportErrorAsync(Exception exception)
        {
            var requestModel = new ReportErrorRequestModel
                {
                    StackTrace  = exception.ToString(),
                    UniqueID    = deviceIdService.GetDeviceUniqueId(),
                    AppVersion  = generalOptions.AppVersion,
                    OsVersion   = DeviceInfoUtility.OsVersionString,
                    DeviceModel = DeviceInfoUtility.DeviceModelString,
                };

            // Sent unauthenticated so that errors can be reported while signed out or when the
            // session is broken.
            var result = await api.PostAsync<Models.Api.Responses.Logging.ReportErrorResponseModel>(
                    "logging/report_error", requestModel, authorization: false);

            return result?.Data?.ErrorId;
        }
    }
}
