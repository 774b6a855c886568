/*
 * Streams the body of an HTTP GET response into a local file in fixed-size chunks. When the server
 * sends a content length and a callback is given, it reports progress as a percentage. One
 * HttpClient is created per service instance and reused. Each call clears its default headers and
 * optionally sets a no-cache header, so calls on the same instance share that header state. The
 * response is taken as soon as its headers arrive, so the body is copied piece by piece instead of
 * being buffered whole. The cancellation token is checked before every read and is passed to both
 * the request and each read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Util
{
    public interface IDownloadService
    {
        Task DownloadFileAsync(string url, string targetFileName, Action<double> progress, CancellationToken token, bool addNoCacheHeaders = true);
    }

    public class DownloadService : IDownloadService
    {
        private HttpClient _client;
        /// <summary>
        /// Used both as the length of the read buffer and as the internal buffer size of the
        /// FileStream.
        /// </summary>
        private int bufferSize = 4095;

        public DownloadService()
        {
            _client = new HttpClient();
        }

        public async Task DownloadFileAsync(string url, string targetFileName, Action<double> progress, CancellationToken token, bool addNoCacheHeaders = true)
        {
            try
            {
                // Removes headers left by an earlier call, so the no-cache header is present only
                // when this call asks for it.
                _client.DefaultRequestHeaders.Clear();

                if (addNoCacheHeaders)
                {
                    //Add no-cache headers https://stackoverflow.com/questions/30164613/can-i-turn-off-tcp-caching-for-http-requests-in-net-framework
                    _client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };
                }

                //Setup the request
                using (HttpResponseMessage response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
                {

                // A non-success status raises a plain Exception that names the status code; at
                // this point the target file has not yet been opened or created.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(string.Format("The request returned with HTTP status code {0}", response.StatusCode));
                }

                //Determine the size of the file, and whether the progress bar can be indeterminate
                long totalData = response.Content.Headers.ContentLength ?? -1L;

                // Without a Content-Length header the length becomes -1 above, no percentage can
                // be computed, and progress is never reported.
                bool canSendProgress = totalData != -1L && progress != null;

                using (Stream fileStream = OpenStream(targetFileName))
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    long totalRead = 0L;
                    byte[] buffer = new byte[bufferSize];
                    bool isMoreDataToRead = true;

                    do
                    {
                        // Check for cancellation token
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        // A read that returns zero bytes marks the end of the stream and ends the
                        // loop.
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length, token);

                        if (read == 0)
                        {
                            isMoreDataToRead = false;
                        }
                        else
                        {
                            await fileStream.WriteAsync(buffer, 0, read);

                            totalRead += read;

                            if (canSendProgress)
                            {
                                // For example, 2048 of 8192 bytes read gives 2048 / 8192 * 100 =
                                // 25.0, so the callback receives a percentage, not a fraction.
                                progress((totalRead * 1.0) / (totalData * 1.0) * 100.0d);
                            }                            
                        }
                    } while (isMoreDataToRead);
                }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private Stream OpenStream(string path)
        {
            // FileMode.Create creates the file or truncates an existing one. FileShare.None keeps
            // other openers out until the stream is disposed.
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize);
        }
    }
}
