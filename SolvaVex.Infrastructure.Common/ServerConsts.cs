/*
 * Resolves server addresses from ServerParameters.XML in the assembly's folder, with runtime
 * overrides for the identity server and the cloud debugger server. The XML is loaded once, when
 * the type is initialized. Each address property then queries the first matching element on every
 * read and throws if that element is missing. The Get methods return the override when one is set
 * and the XML value otherwise.
 */
using System.Linq;
using System.Xml.Linq;

namespace SolvaVex.Infrastructure.Common
{
    public class ServerConsts
    {
        /// <summary>
        /// Runs at type initialization, so a missing or malformed file makes the first use of
        /// ServerConsts fail.
        /// </summary>
        private static XDocument serverParams = XDocument.Load(Consts.GetAssemblyPathByType(typeof(ServerConsts)) + "\\ServerParameters.XML");

        private static string CloudDebuggerServer =>
            serverParams.Descendants("CloudDebuggerServer").First().Value;

        public static string CloudSessionBrowserServer =>
            serverParams.Descendants("CloudSessionBrowserServer").First().Value;

        private static string IdentityServer => serverParams.Descendants("IdentityServer").First().Value;

        private static string CloudDebuggerServerOverride { get; set; }

        private static string IdentityServerOverride { get; set; }

        /// <summary>
        /// Accepts any value; passing null clears the override, so GetIdentityServer returns the
        /// XML value again.
        /// </summary>
        public static void OverrideIdentityServer(string idSrv)
        {
            IdentityServerOverride = idSrv;
        }

        /// <summary>
        /// Null or empty values are ignored, so once an override is set it cannot be cleared
        /// through this method.
        /// </summary>
        public static void OverrideCloudDebuggerServer(string newServer)
        {
            if (!string.IsNullOrEmpty(newServer))
            {
                CloudDebuggerServerOverride = newServer;
            }
        }

        public static string GetIdentityServer()
        {
            // Only null falls back to the XML value; an empty-string override is returned as it
            // is.
            return IdentityServerOverride ?? IdentityServer;
        }

        public static string GetCloudDebuggerServer()
        {
            return CloudDebuggerServerOverride ?? CloudDebuggerServer;
        }
    }
}
