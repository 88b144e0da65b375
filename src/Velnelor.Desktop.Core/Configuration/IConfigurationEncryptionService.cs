using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Configuration
{
    /// <summary>
    /// Interface for configuration encryption service
    /// </summary>
    public interface IConfigurationEncryptionService : IDisposable
    {
        /// <summary>
        /// Encrypts a configuration value
        /// </summary>
        /// <param name="plaintext">Plain text value to encrypt</param>
        /// <param name="keyName">Encryption key name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Encrypted value</returns>
        Task<string> EncryptValueAsync(string plaintext, string keyName = "default", CancellationToken cancellationToken = default);

        /// <summary>
        /// Decrypts a configuration value
        /// </summary>
        /// <param name="encryptedValue">Encrypted value</param>
        /// <param name="keyName">Encryption key name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Decrypted plain text value</returns>
        Task<string> DecryptValueAsync(string encryptedValue, string keyName = "default", CancellationToken cancellationToken = default);

        /// <summary>
        /// Encrypts multiple configuration values
        /// </summary>
        /// <param name="configuration">Configuration to encrypt</param>
        /// <param name="sensitiveKeys">Keys that should be encrypted</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration with encrypted sensitive values</returns>
        Task<IDictionary<string, string>> EncryptConfigurationAsync(IDictionary<string, string> configuration, string[] sensitiveKeys, CancellationToken cancellationToken = default);

        /// <summary>
        /// Decrypts multiple configuration values
        /// </summary>
        /// <param name="configuration">Configuration to decrypt</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration with decrypted values</returns>
        Task<IDictionary<string, string>> DecryptConfigurationAsync(IDictionary<string, string> configuration, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if a value is encrypted
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if the value is encrypted</returns>
        Task<bool> IsValueEncryptedAsync(string value, CancellationToken cancellationToken = default);

        /// <summary>
        /// Rotates encryption keys
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task RotateKeysAsync(CancellationToken cancellationToken = default);
    }
}
