/*
 * Wraps HttpWebRequest for JSON GET, POST and DELETE calls against the cloud services, with an
 * optional bearer token. Each public method builds its request, awaits SetBearerToken before any
 * body or response is requested, then reads the response body as a string. SetBearerToken gets its
 * token through a client-credentials request to the identity server address that ServerConsts
 * resolves. HttpGet also deserializes the body into T. The extension classes add a 2xx status
 * check and small request and response helpers.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public class HttpHelper
    {
        /// <summary>
        /// Returns the response body deserialized from JSON into T. A non-success status surfaces
        /// as the exception thrown by GetResponseAsync, not as a default T.
        /// </summary>
        public static async Task<T> HttpGet<T>(string url, bool addBearer)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Gzip or deflate response bodies are decompressed here, so the deserializer receives
            // plain JSON text.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (addBearer)
            {
                // The header must be added before the request is sent, because HttpWebRequest does
                // not accept header changes after that.
                await SetBearerToken(request).ConfigureAwait(false);
            }

            var content = await GetResponseAsync(request).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(content);
        }

        /// <summary>
        /// Serializes data to JSON, sends it as the request body, and returns the raw response text
        /// without deserializing it.
        /// </summary>
        public static async Task<string> HttpPost(string url, object data, bool addBearer)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            if (addBearer)
            {
                await SetBearerToken(request).ConfigureAwait(false);
            }

            string result;
            // The writer is disposed before GetResponseAsync is called, which closes the request
            // stream and completes the body; asking for the response first would send an
            // incomplete request.
            using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync().ConfigureAwait(false)))
            {
                var json = JsonConvert.SerializeObject(data);
                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var response = await request.GetResponseAsync().ConfigureAwait(false);
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                result = streamReader.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Returns the raw response text of the DELETE call.
        /// </summary>
        public static async Task<string> HttpDelete(string url, bool addBearer)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Method = "DELETE";
            if (addBearer)
            {
                await SetBearerToken(request).ConfigureAwait(false);
            }

            return await GetResponseAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the whole response body as a string; the using blocks dispose the reader, stream
        /// and response once it has been read.
        /// </summary>
        private static async Task<string> GetResponseAsync(HttpWebRequest request)
        {
            var webResponse = await request.GetResponseAsync();
            using (var response = (HttpWebResponse)webResponse)
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A new token is requested on every authenticated call, because nothing here stores one
        /// between calls.
        /// </summary>
        private static async Task SetBearerToken(HttpWebRequest request)
        {
            var token = await GetAuthBearerTokenFromIdentityServer().ConfigureAwait(false);
            request.Headers.Add("Authorization", "Bearer " + token);
        }

        /// <summary>
        /// Sends a client-credentials request for the CloudDebuggerWebApi scope to the identity
        /// server's /connect/token endpoint, with the client credentials in the Authorization
        /// header, and returns the access token.
        /// </summary>
        private static async Task<string> GetAuthBearerTokenFromIdentityServer()
        {
            var tokenClient = new TokenClient(new HttpClient(), new TokenClientOptions { Address = ServerConsts.GetIdentityServer() + "/connect/token", ClientId = "<client-id>", ClientSecret = "<client-secret>", ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader });
            var tokenResponse = await tokenClient.RequestClientCredentialsTokenAsync("CloudDebuggerWebApi", null, default(CancellationToken)).ConfigureAwait(false);
            return tokenResponse.AccessToken;
        }
    }

    public static class HttpWebResponseExtensions
    {
        /// <summary>
        /// Inclusive 2xx check: 200 and 204 give true, 301 and 404 give false.
        /// </summary>
        public static bool IsSuccessStatusCode(this HttpWebResponse response)
        {
            var statusCode = (int)response.StatusCode;
            return statusCode >= 200 && statusCode <= 299;
        }
    }

    public static class HttpWebRequestExtensions
    {
        public static async Task<HttpWebResponse> GetHttpResponseAsync(this HttpWebRequest request)
        {
            using (var response = await request.GetResponseAsync())
            {
                return (HttpWebResponse)response;
            }
        }

        /// <summary>
        /// Opens the request stream, writes count bytes from buffer starting at offset, and
        /// disposes the stream, so the whole body must be in that slice.
        /// </summary>
        public static async Task WriteAsync(this HttpWebRequest request, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (var stream = await request.GetRequestStreamAsync())
            {
                await stream.WriteAsync(buffer, offset, count, cancellationToken);
            }
        }

        /// <summary>
        /// StreamWriter writes the string as UTF-8, and disposing the writer also closes the
        /// request stream.
        /// </summary>
        public static async Task WriteAsync(this HttpWebRequest request, string content)
        {
            var stream = await request.GetRequestStreamAsync();
            using (var streamWriter = new StreamWriter(stream))
            {
                await streamWriter.WriteAsync(content);
            }
        }
    }
}
