/*
 * Posts form-encoded data to the licensing server and returns the raw response body as bytes. The
 * string overload sends its data as a single form field named "data".
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Services.License.Infra;

namespace DebuggerShared.Services.License.Impl {
    internal class LicenseWebRequest : IWebRequest {
        public async Task<byte[]> Post(string relativeUrl, Dictionary<string, string> data, CancellationToken cancellationToken) {
            return await PostInternal(relativeUrl, cancellationToken, new FormUrlEncodedContent(data));
        }

        public async Task<byte[]> Post(string relativeUrl, string data, CancellationToken cancellationToken) {
            return await Post(relativeUrl, new Dictionary<string, string>() { { "data", data } }, cancellationToken);
        }


        private static async Task<byte[]> PostInternal(string relativeUrl, CancellationToken cancellationToken, HttpContent content) {
            string url = string.Format("http://{0}/", "licensing.example");
            // With ExpectContinue false, the body is sent with the request instead of waiting for
            // a 100-Continue reply.
            var client = new HttpClient { DefaultRequestHeaders = { ExpectContinue = false } };

            var responseMessage = await client.PostAsync(url + relativeUrl, content, cancellationToken);
            // This check runs after the post, so a cancellation that arrives once the response is
            // in still throws OperationCanceledException before the body is read.
            cancellationToken.ThrowIfCancellationRequested();
            return await responseMessage.Content.ReadAsByteArrayAsync();
        }

    }
}
