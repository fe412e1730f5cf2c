/*
 * Supplies cryptographically random bytes as Base32 text. The generator is created on first use,
 * and both GetBytes and Dispose reach it only under one lock, so an instance can be shared across
 * threads.
 */
using System;
using System.Security.Cryptography;

namespace DebuggerShared.Services.License.Infra {
    internal class SecureRandom : ISecureRandom, IDisposable {
        private RNGCryptoServiceProvider _rng;
        private readonly object _lock = new object();

        public void Dispose() {
            lock (_lock) {
                if (_rng != null) {
                    _rng.Dispose();
                }
            }
        }

        private byte[] GetBytes(int byteCount) {
            var bytes = new byte[byteCount];
            lock (_lock) {
                if (_rng == null) {
                    _rng = new RNGCryptoServiceProvider();
                }
                _rng.GetBytes(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// entropyBytes is the number of random bytes, not the length of the returned string.
        /// </summary>
        public string GetBase32String(int entropyBytes) {
            return Base32Encoding.ToString(GetBytes(entropyBytes));
        }
    }
}
