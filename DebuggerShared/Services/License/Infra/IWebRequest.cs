/*
 * Posts data to a relative URL, either as key-value pairs or as a raw string, returning the
 * response bytes asynchronously under a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DebuggerShared.Services.License.Infra
{
    public interface IWebRequest
    {
        Task<byte[]> Post(string relativeUrl, Dictionary<string, string> data, CancellationToken cancellationToken);
        Task<byte[]> Post(string relativeUrl, string data, CancellationToken cancellationToken);
    }
}
