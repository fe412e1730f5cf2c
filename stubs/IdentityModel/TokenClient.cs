// Stand-in for the old TokenClient API of IdentityModel (1.x-3.x); the versions NuGet serves here
// have another API. Holds what the project calls: a client-credentials token request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IdentityModel.Client
{
    public enum AuthenticationStyle
    {
        BasicAuthentication,
        PostValues,
        None
    }

    public class TokenClient
    {
        private readonly string _address;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly AuthenticationStyle _style;

        public TokenClient(string address, string clientId, string clientSecret, AuthenticationStyle style = AuthenticationStyle.BasicAuthentication)
        {
            _address = address ?? throw new ArgumentNullException(nameof(address));
            _clientId = clientId;
            _clientSecret = clientSecret;
            _style = style;
        }

        public async Task<TokenResponse> RequestClientCredentialsAsync(string scope = null, object extra = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var fields = new Dictionary<string, string> { { "grant_type", "client_credentials" } };
            if (!string.IsNullOrEmpty(scope))
            {
                fields["scope"] = scope;
            }
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, _address))
            {
                if (_style == AuthenticationStyle.BasicAuthentication)
                {
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.EscapeDataString(_clientId) + ":" + Uri.EscapeDataString(_clientSecret)));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                }
                else if (_style == AuthenticationStyle.PostValues)
                {
                    fields["client_id"] = _clientId;
                    fields["client_secret"] = _clientSecret;
                }
                request.Content = new FormUrlEncodedContent(fields);
                using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    return new TokenResponse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
        }
    }

    public class TokenResponse
    {
        private readonly JObject _json;

        internal TokenResponse(string raw)
        {
            Raw = raw;
            try
            {
                _json = JObject.Parse(raw);
            }
            catch (Exception)
            {
                // Not JSON (e.g. an HTML error page): no token.
                _json = new JObject();
            }
        }

        public string Raw { get; }

        public string AccessToken => (string)_json["access_token"];
    }
}
