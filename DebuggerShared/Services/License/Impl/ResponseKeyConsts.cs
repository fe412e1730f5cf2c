namespace DebuggerShared.Services.License.Impl
{
    /// <summary>The approved attributes on response messages.</summary>
    public class ResponseKeyConsts {
        /// <summary>The key in response messages whose value is the server's public key.</summary>
        public const string ServerPublicKey =
         "AYBAAAAAUQAAAUSTIEYQABAAAAAQAAIAT4ZUHCEHMSIAKSQXSIS2GIYE5WXRYEOI5WXNUVXAU2XMISASLAKGCFCW"
         +"356GFEZCG357Z2VL6JLNGYD4SLDDKNL3HWMOCOKXSXKTJJ75VRNE7WXGTJOHIL3V4OD6ND7CMBTQKHXEMSJY3LOXK"
         +"QX46IMYPV3OYHC7YEMJMG54U6TNTDAQLEE4RIBUH7BG3NXO7W2O4BBQ7RA56===";

        /// <summary> The key in response messages whose value is the time in 
        /// milliseconds after which user is expected to re authenticate. 
        /// </summary>
        public const string NextCheckKey = "nextCheck";

        /// <summary> The key in response messages whose value is the machineId.</summary>
        public const string MachineIdKey = "machineId";

        /// <summary> The key in response messages whose value is the digital signature
        /// of the concatenation of the serverNonce, the email, the password,
        /// and the machine id.
        /// </summary>
        public const string LoginProofKey = "loginProof";

        /// <summary> The key in response messages whose value is the machine secret.
        /// </summary>
        public const string MachineSecretKey = "machineSecret";

        /// <summary>The key in response messages whose value is the client's nonce.</summary>
        public const string ClientNouceKey = "clientNonce";

        /// <summary>The key in response messages whose value is the server's nonce.</summary>
        public const string ServerNounceKey = "serverNonce";

        /// <summary>The key in response messages whose value is boolean value 
        /// determining if the login succeeded.
        /// </summary>
        public const string LoginSuccessKey = "loginSuccess";

        /// <summary>
        /// The key in response messages whose value is the number of active
        /// authorizations.
        /// </summary>
        public const string ActiveAuthorizationCountKey = "activeAuthorizationCount";

        /// <summary>
        /// The key in response messages whose value is the number of maximum
        /// authorizations as determined by your subscription.
        /// </summary>
        public const string MaxAuthorizationCountKey = "maxAuthorizationCount";

        /// <summary>The key in response messages whose value is the result text.</summary>
        public const string ResultKey = "result";

        /// <summary>The key in response messages whose value is the user's first name.</summary>
        public const string FirstNameKey = "firstName";

        /// <summary>The key in response messages whose value is the user's last name.</summary>
        public const string LastNameKey = "lastName";

        /// <summary>
        /// The key in response messages whose value is the name of the user's 
        /// subscribed organization.
        /// </summary>
        public const string OrganizationNameKey = "organizationName";

        /// <summary>
        /// The key in response messages whose value is the identifier of the user's 
        /// subscribed organization.
        /// </summary>
        public const string OrganizationIdKey = "organizationId";

        /// <summary>
        /// The key in response messages whose value is the user's subscription 
        /// expiration date.
        /// </summary>
        public const string SubscriptionEndDateKey = "subscriptionEndDate";
    }
}
