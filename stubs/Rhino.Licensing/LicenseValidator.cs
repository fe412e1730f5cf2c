// A stand-in for Rhino.Licensing's LicenseValidator, which isn't served. It stands where the
// licence server's check stands, so it accepts no licence: every licence file is refused as not
// found.
using System;

namespace Rhino.Licensing
{
    public enum InvalidationType
    {
        CannotGetNewLicense,
        TimeExpired
    }

    public class LicenseValidator
    {
        private readonly string _publicKey;
        private readonly string _licensePath;

        public LicenseValidator(string publicKey, string licensePath)
        {
            _publicKey = publicKey;
            _licensePath = licensePath;
        }

        public event Action<InvalidationType> LicenseInvalidated;

        public string Name { get; private set; }

        public DateTime ExpirationDate { get; private set; }

        public void AssertValidLicense()
        {
            throw new LicenseNotFoundException("The licence at " + _licensePath + " was refused: no licence server validates it here.");
        }
    }

    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException(string message) : base(message)
        {
        }
    }

    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string message, DateTime expiration) : base(message)
        {
            Expiration = expiration;
        }

        public DateTime Expiration { get; }
    }
}
