/*
 * Talks to the licensing server and keeps the license state in an ILicensingConfiguration. A first
 * login posts email and password, then stores the returned machine id and machine secret together
 * with the server's reply. Later checks use a two-step challenge-response in which the machine
 * proves it holds the secret through an HMAC over both nonces, without sending the secret. Each
 * server reply is a signed blob that DecodeServerResponse verifies against an embedded RSA public
 * key and splits into name/value pairs, and each reply must echo the client's nonce. Check can
 * answer at once from the last stored blob while a fresh check runs in the background.
 */
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.License.Infra;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DebuggerShared.Services.License.Impl
{
    class LicensingClient
    {
        private readonly ILicensingConfiguration _config;
        private readonly IWebRequest _serverComm;
        private readonly ISecureRandom _random;

        public LicensingClient(ILicensingConfiguration config, IWebRequest serverComm, ISecureRandom random)
        {
            _config = config;
            _serverComm = serverComm;
            _random = random;
        }

        public Task<LoginAndCheckAuthorizationResult> Check()
        {
            // Null, empty or whitespace values, such as the empty strings written when the
            // registry key is first created, mean the machine was never logged in, so the server
            // is not contacted.
            if (String.IsNullOrWhiteSpace(_config.MachineId) ||
                String.IsNullOrWhiteSpace(_config.MachineSecret))
            {
                return Task.FromResult(LoginAndCheckAuthorizationResult.LoginFailed);
            }

            // Without a cached reply the caller has to wait for a full online check.
            if (_config.ServerResponseBlob == null || _config.ServerResponseBlob.Length == 0)
            {
                return BeginAsyncCheck();
            }

            // The cached blob's signature is verified again on every call, and Enum.Parse throws
            // if the stored result name is not a known value.
            var prevResponse = DecodeServerResponse(_config.ServerResponseBlob);
            var result = (LoginAndCheckAuthorizationResult)Enum.Parse(typeof(LoginAndCheckAuthorizationResult), prevResponse["result"]);
            if (result == LoginAndCheckAuthorizationResult.LoginFailed)
            {
                return Task.FromResult(LoginAndCheckAuthorizationResult.LoginFailed);
            }
            // "o" is the round-trip ISO 8601 format, parsed culture-independently.
            var nextCheck = DateTime.ParseExact(prevResponse["nextCheck"], "o", CultureInfo.InvariantCulture);
            // Example: the cached result is AuthorizationOk and nextCheck is still in the future,
            // so AuthorizationOk is returned now. The background check's task is not awaited; its
            // outcome reaches later callers only through the blob it stores.
            if (nextCheck > DateTime.UtcNow && result == LoginAndCheckAuthorizationResult.AuthorizationOk)
            {
                BeginAsyncCheck();
                return Task.FromResult(LoginAndCheckAuthorizationResult.AuthorizationOk);
            }

            // Any other cached result, or an elapsed nextCheck, makes the caller wait for the
            // online check.
            return BeginAsyncCheck();
        }

        public async Task<LoginAndCheckAuthorizationResult> PerformInitialLoginAndCheck(string email, string password, CancellationToken cancellationToken)
        {
            // no machine id or no previous success - initialize machine
            // note: if user has more than one organization, he may get a different
            //  MachineId by our server in the response, which will be a bit confusing
            //  to him in the "app settings" dialog, if he switches organizations
            var clientNonce = _random.GetBase32String(128);
            var blob = await _serverComm.Post("AppAuthorizationApi/UserLoginAndRequestAuthorization",
                   new Dictionary<string, string>
                   {
                       {"email", email},
                       {"password", password},
                       {"machineName", Environment.MachineName},
                       {"clientNonce", clientNonce}
                   }, cancellationToken);
            var response = DecodeServerResponse(blob);
            if (response["clientNonce"] != clientNonce)
            {
                throw new Exception("Invalid response");
            }

            // A result name the client does not know is logged and treated as NoSubscription
            // rather than as a failed login.
            if (!Enum.TryParse(response["result"], out LoginAndCheckAuthorizationResult licenseSate))
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Unrecognized license result from server: " + response["result"]);
                return LoginAndCheckAuthorizationResult.NoSubscription;
            }

            // A failed login leaves every stored value untouched.
            if (licenseSate == LoginAndCheckAuthorizationResult.LoginFailed) return licenseSate;

            // Optional fields become null when missing; LicensingConfig does not write nulls, so
            // such a field keeps its earlier registry value.
            _config.FirstName = SafeGetResponseValue(response, "firstName");
            _config.LastName = SafeGetResponseValue(response, "lastName");
            _config.OrganizationName = SafeGetResponseValue(response, "organizationName");
            _config.OrganizationId = SafeGetResponseValue(response, "organizationId");
            _config.SubscriptionEndDate = SafeGetResponseValue(response, "subscriptionEndDate");
            _config.ServerResponseBlob = blob;
            // These two keys are required; if one is missing, a KeyNotFoundException is thrown
            // after the fields above have already been assigned.
            _config.MachineId = response["machineId"];
            _config.MachineSecret = response["machineSecret"];
            return licenseSate;
        }

        private string SafeGetResponseValue(Dictionary<string, string> response, string key)
        {
            string res;
            if (!response.TryGetValue(key, out res))
            {
                return null;
            }

            return res;
        }

        private async Task<LoginAndCheckAuthorizationResult> BeginAsyncCheck()
        {
            // A fresh nonce for each check keeps one check's replies from being accepted for
            // another.
            var clientNonce = _random.GetBase32String(128);
            var startBlob = await _serverComm.Post("AppAuthorizationApi/StartAppLogin",
                new Dictionary<string, string>
                {
                    {"machineId", _config.MachineId},
                    {"clientNonce", clientNonce}
                }, CancellationToken.None).ConfigureAwait(true);
            var startResponse = DecodeServerResponse(startBlob);
            if (startResponse["clientNonce"] != clientNonce)
            {
                throw new Exception("Invalid server response");
            }

            string loginProof;
            // The proof is HMAC-SHA512, keyed with the UTF-8 machine secret, over the
            // concatenation machineId + clientNonce + serverNonce. For example, id "M1", client
            // nonce "C" and server nonce "S" give the HMAC of "M1CS", Base32-encoded. The secret
            // itself never goes over the wire.
            using (var hmac = new HMACSHA512())
            {
                hmac.Key = Encoding.UTF8.GetBytes(_config.MachineSecret);
                loginProof =
                    Base32Encoding.ToString(
                        hmac.ComputeHash(
                            Encoding.UTF8.GetBytes(_config.MachineId + clientNonce + startResponse["serverNonce"])));
            }
 
            // The server nonce is sent back together with the proof, so the server can recompute
            // the same HMAC.
            var completeLoginBlob = await _serverComm.Post("AppAuthorizationApi/CompleteAppLoginAndCheckAuthorization",
                new Dictionary<string, string>
                {
                    {"machineId", _config.MachineId},
                    {"loginProof", loginProof},
                    {"serverNonce", startResponse["serverNonce"]},
                    {"clientNonce", clientNonce}
                }, CancellationToken.None).ConfigureAwait(true);
            // The raw reply is stored as received; it is the blob that the next Check decodes.
            _config.ServerResponseBlob = completeLoginBlob;
            var completeLoginResponse = DecodeServerResponse(completeLoginBlob);
            if (completeLoginResponse["clientNonce"] != clientNonce)
            {
                throw new Exception("Invalid server response");
            }

            // A missing or unparseable result is logged and counted as LoginFailed.
            if (completeLoginResponse.TryGetValue("result", out string state) &&
                Enum.TryParse(state, out LoginAndCheckAuthorizationResult result))
            {
                return result;
            }
            else
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Unrecognized license result from server: " + state);
                return LoginAndCheckAuthorizationResult.LoginFailed;
            }
        }

        /// <summary>
        /// A reply is UTF-8 "name=value&amp;name=value" data, then the separator "&amp;&amp;", then
        /// raw signature bytes. The data is accepted only if the signature verifies. It is then
        /// split on '&amp;' and each pair on its first '=', so values may contain '='. A pair
        /// without '=' or a repeated name throws, and every failure is rethrown wrapped, with the
        /// reply included in the message.
        /// </summary>
        private Dictionary<string, string> DecodeServerResponse(byte[] response)
        {
            try
            {
                if (response == null || response.Length == 0)
                {
                    throw new Exception("no reponse");
                }

                // Looks for the first two adjacent '&' bytes; any other byte breaks the pair.
                // Because of this the data part itself can never contain "&&".
                int pos = -1;
                bool foundSep = false;
                for (var i = 0; i < response.Length; ++i)
                {
                    if (response[i] == '&')
                    {
                        if (foundSep)
                        {
                            pos = i + 1;
                            break;
                        }

                        foundSep = true;
                    }
                    else
                    {
                        foundSep = false;
                    }
                }
                if (pos == -1)
                {
                    throw new Exception("no signature");
                }

                // Example: "a=1&&SIG" has '&' at indexes 3 and 4, so pos is 5; the data part is
                // the 3 bytes "a=1" and the signature is the bytes from index 5 to the end.
                var dataBits = new byte[pos - 2];
                Array.Copy(response, 0, dataBits, 0, pos - 2);
                using (var verifier = new RSACryptoServiceProvider())
                {
                    var sigBuf = new byte[response.Length - pos];
                    Array.Copy(response, pos, sigBuf, 0, response.Length - pos);
                    // Imports the embedded public key blob and checks the RSA signature, using
                    // SHA-512, over the data bytes only.
                    verifier.ImportCspBlob(Base32Encoding.ToBytes("AYBAAAAAUQAAAUSTIEYQABAAAAAQAAIAT4ZUHCEHMSIAKSQXSIS2GIYE5WXRYEOI5WXNUVXAU2XMISASLAKGCFCW356GFEZCG357Z2VL6JLNGYD4SLDDKNL3HWMOCOKXSXKTJJ75VRNE7WXGTJOHIL3V4OD6ND7CMBTQKHXEMSJY3LOXKQX46IMYPV3OYHC7YEMJMG54U6TNTDAQLEE4RIBUH7BG3NXO7W2O4BBQ7RA56==="));
                    if (!verifier.VerifyData(dataBits, "SHA512", sigBuf))
                    {
                        throw new Exception("Invalid signature");
                    }
                }

                // We don't expect the string to be very big, so an array here is okay
                return Encoding.UTF8.GetString(dataBits).Split('&')
                    .Select(s => new { Str = s, EqPos = s.IndexOf('=') })
                    .Select(p => new { Name = p.Str.Substring(0, p.EqPos), Value = p.Str.Substring(p.EqPos + 1) })
                    .ToDictionary(p => p.Name, p => p.Value);
            }
            catch (Exception e)
            {
                // The wrapping message includes the whole reply so that decode failures can be
                // diagnosed from the log.
                string responseString;
                if (response == null)
                {
                    responseString = "NULL RESPONSE";
                }
                else
                {
                    try
                    {
                        responseString = Encoding.UTF8.GetString(response);
                    }
                    catch
                    {
                        // If text decoding throws, the reply is logged as hex instead.
                        responseString = "binary" + string.Join("", response.Select(b => b.ToString("X2")));
                    }
                }
                throw new Exception($"Error while decoding response, error was {e.Message} response was {responseString}", e);
            }
        }
    }
}
