namespace DebuggerShared.Services.License.Impl
{
    /// <summary>The approved attributes on request messages.</summary>
    public class RequestKeyConsts
    {
        /// <summary>The key in request messages whose value is the client's nonce.</summary>
        public const string ClientNouceKey = "clientNonce";

        /// <summary>The key in request messages whose value is a user's email.</summary>
        public const string EmailKey = "email";

        /// <summary>The key in request messages whose value is a user's password.</summary>
        public const string PasswordKey = "password";

        /// <summary>The key in request messages whose value is a machineName.</summary>
        public const string MachineNameKey = "machineName";
    }
}
