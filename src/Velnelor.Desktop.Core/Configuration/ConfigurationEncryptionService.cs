/*
 * Encrypts and decrypts configuration strings with AES-256 in CBC mode, producing values of the
 * form ENC[keyName:base64] whose payload is a random 16-byte IV followed by the ciphertext. Keys
 * are cached in memory by name and read from, or written to, an ISecureKeyStore: the injected one,
 * or a nested JSON-file store when none is given. Every path that touches keys (encrypt, decrypt,
 * rotate) runs under one SemaphoreSlim, so key lookup and creation never overlap. When a store is
 * injected, the constructor first copies any keys from the legacy key file into it and deletes
 * that file only if every key was copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Abstractions;
using System.IO;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Service for encrypting and decrypting configuration values at rest.
/// Implements platform-protected key storage for maximum security.
/// </summary>
public class ConfigurationEncryptionService : IConfigurationEncryptionService, IDisposable
{
    /// <summary>
    /// Fallback/legacy file secret store implementation.
    /// </summary>
    private sealed class FileSecureKeyStore : ISecureKeyStore
    {
        /// <summary>
        /// Full path of the JSON file mapping key names to base64 key bytes; it is read once at
        /// construction and rewritten on each change.
        /// </summary>
        private readonly string _path;
        private readonly ILogger _log;
        /// <summary>
        /// In-memory copy of the file contents; every read and write of it happens under _lock.
        /// </summary>
        private readonly Dictionary<string, string> _entries;
        private readonly object _lock = new();

        public FileSecureKeyStore(string path, ILogger log)
        {
            _path = path;
            _log = log;
            _entries = Load();
        }

        /// <summary>
        /// Returns false when the name is missing, when its base64 cannot be parsed (logged, not
        /// thrown), or when it decodes to zero bytes.
        /// </summary>
        public bool TryGetKey(string keyName, out byte[] key)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(keyName, out var b64))
                {
                    try
                    {
                        key = Convert.FromBase64String(b64);
                        return key.Length > 0;
                    }
                    catch (Exception ex)
                    {
                        _log.LogWarning(ex, "Failed to read config key '{KeyName}' from file store", keyName);
                    }
                }
            }

            // Reached for a missing name and for a bad entry alike, so callers see both as "no
            // key".
            key = null!;
            return false;
        }

        /// <summary>
        /// Adds or overwrites the entry and rewrites the whole file while still holding the lock,
        /// so the file and the dictionary change together.
        /// </summary>
        public void SaveKey(string keyName, byte[] key)
        {
            lock (_lock)
            {
                _entries[keyName] = Convert.ToBase64String(key);
                Persist();
            }
        }

        /// <summary>
        /// The file is rewritten only when the name was actually present.
        /// </summary>
        public void DeleteKey(string keyName)
        {
            lock (_lock)
            {
                if (_entries.Remove(keyName))
                {
                    Persist();
                }
            }
        }

        public IEnumerable<string> GetKeyNames()
        {
            lock (_lock)
            {
                // Returns a snapshot, so callers can enumerate it while other threads change the
                // store.
                return new List<string>(_entries.Keys);
            }
        }

        /// <summary>
        /// Any read or parse error is logged and yields an empty store instead of failing
        /// construction.
        /// </summary>
        private Dictionary<string, string> Load()
        {
            try
            {
                if (File.Exists(_path))
                {
                    var json = File.ReadAllText(_path);
                    // A file whose JSON is the literal null also deserializes to null, which
                    // becomes an empty dictionary.
                    return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                           ?? new Dictionary<string, string>();
                }
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Error loading file key store, starting empty");
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// The parent folder is created first so the first save works on a fresh machine.
        /// </summary>
        private void Persist()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path) ?? string.Empty);
                var json = System.Text.Json.JsonSerializer.Serialize(_entries, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_path, json);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error saving file key store");
                // Unlike Load, write failures propagate, so SaveKey callers learn that a key was
                // not kept.
                throw;
            }
        }
    }

    private readonly ILogger<ConfigurationEncryptionService> _logger;
    /// <summary>
    /// A count of one makes this a mutex that can be awaited; it serializes all use of
    /// _encryptionKeys and _keyStore.
    /// </summary>
    private readonly SemaphoreSlim _encryptionSemaphore;
    /// <summary>
    /// Cache of raw key bytes by name; the arrays handed to AES are these same instances, which
    /// Dispose zeroes.
    /// </summary>
    private readonly Dictionary<string, byte[]> _encryptionKeys;
    private readonly ISecureKeyStore _keyStore;
    /// <summary>
    /// True only when a store was injected; it decides whether the legacy file is migrated on
    /// startup.
    /// </summary>
    private readonly bool _usingPlatformStore;
    private readonly string _legacyKeyStorePath;
    private bool _disposed;

    // Encryption prefix to identify encrypted values
    private const string EncryptedValuePrefix = "ENC[";
    private const string EncryptedValueSuffix = "]";
    
    // Key size for AES encryption (256-bit)
    private const int KeySize = 32;
    private const int IvSize = 16;

    public ConfigurationEncryptionService(
        ILogger<ConfigurationEncryptionService> logger,
        ISecureKeyStore? secureKeyStore = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _encryptionSemaphore = new SemaphoreSlim(1, 1);
        _encryptionKeys = new Dictionary<string, byte[]>();
        // Legacy plaintext key file path (kept for one-time migration)
        _legacyKeyStorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Velnelor", "ConfigKeys");
        // Computed before the fallback is applied, because afterwards _keyStore is never null.
        _usingPlatformStore = secureKeyStore != null;
        // Platform-protected store when provided; otherwise the plain file
        // store (used solely as a fallback).
        _keyStore = secureKeyStore ?? new FileSecureKeyStore(_legacyKeyStorePath, logger);

        // Runs migration synchronously, before any encryption call can observe the store.
        Initialize();
    }

    /// <summary>
    /// Encrypts a configuration value
    /// </summary>
    public async Task<string> EncryptValueAsync(
        string plaintext, 
        string keyName = "default", 
        CancellationToken cancellationToken = default)
    {
        // Null and empty strings pass through unchanged instead of being encrypted.
        if (string.IsNullOrEmpty(plaintext))
        {
            return plaintext;
        }

        // If already encrypted, return as-is
        if (await IsValueEncryptedAsync(plaintext, cancellationToken).ConfigureAwait(false))
        {
            return plaintext;
        }

        try
        {
            // Waiting happens inside the outer try but before the inner one, so a cancelled wait
            // is logged and rethrown without calling Release for a slot never taken.
            await _encryptionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var key = await GetOrCreateKeyAsync(keyName, cancellationToken).ConfigureAwait(false);
                
                var plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
                using var aes = Aes.Create();
                aes.Key = key;
                // A fresh random IV per call means the same plaintext encrypts to a different
                // string each time.
                aes.GenerateIV();
                
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                
                using var encryptor = aes.CreateEncryptor();
                using var msEncrypt = new MemoryStream();
                using var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                
                await csEncrypt.WriteAsync(plaintextBytes, 0, plaintextBytes.Length, cancellationToken).ConfigureAwait(false);
                await csEncrypt.FlushFinalBlockAsync().ConfigureAwait(false);
                
                // FlushFinalBlockAsync has already written the PKCS7 padding, so the ciphertext
                // length is a whole number of 16-byte blocks: "abc" (3 bytes) becomes 16 bytes,
                // then 32 with the IV, then 44 base64 characters.
                var encryptedBytes = msEncrypt.ToArray();
                
                // Combine IV + encrypted data
                var combinedData = new byte[IvSize + encryptedBytes.Length];
                // The IV goes first, at a fixed offset, so decryption can split the payload
                // without any length field.
                Array.Copy(aes.IV, 0, combinedData, 0, IvSize);
                Array.Copy(encryptedBytes, 0, combinedData, IvSize, encryptedBytes.Length);
                
                // Encode as base64
                var base64 = Convert.ToBase64String(combinedData);
                
                // Format: ENC[keyName:base64_encrypted_data]
                var result = $"{EncryptedValuePrefix}{keyName}:{base64}{EncryptedValueSuffix}";
                
                _logger.LogDebug("Configuration value encrypted successfully using key: {KeyName}", keyName);
                return result;
            }
            finally
            {
                _encryptionSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error encrypting configuration value");
            // Any failure is rethrown, so a failed encryption never hands back the plaintext as a
            // result.
            throw;
        }
    }

    /// <summary>
    /// Decrypts a configuration value
    /// </summary>
    public async Task<string> DecryptValueAsync(
        string encryptedValue, 
        string keyName = "default", 
        CancellationToken cancellationToken = default)
    {
        // Null and empty values come back unchanged, mirroring EncryptValueAsync.
        if (string.IsNullOrEmpty(encryptedValue))
        {
            return encryptedValue;
        }

        // If not encrypted, return as-is
        if (!await IsValueEncryptedAsync(encryptedValue, cancellationToken).ConfigureAwait(false))
        {
            return encryptedValue;
        }

        try
        {
            // Unlike encryption, every failure below, including a cancelled wait, is logged and
            // answered by returning the input string rather than throwing.
            await _encryptionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Parse the encrypted format
                var trimmed = encryptedValue.Substring(
                    EncryptedValuePrefix.Length, 
                    encryptedValue.Length - EncryptedValuePrefix.Length - EncryptedValueSuffix.Length);
                
                // Splitting at the first colon only: "ENC[default:QUJD...]" trims to
                // "default:QUJD..." and gives key name "default"; a key name that itself contains
                // ':' would be cut at that colon.
                var parts = trimmed.Split(':', 2);
                if (parts.Length != 2)
                {
                    _logger.LogWarning("Invalid encrypted value format");
                    return encryptedValue;
                }

                // The key is selected by the name embedded in the value.
                var actualKeyName = parts[0];
                var base64Data = parts[1];
                
                // If no key by that name exists, a new random key is created and saved, and the
                // decryption below then fails or yields wrong text.
                var key = await GetOrCreateKeyAsync(actualKeyName, cancellationToken).ConfigureAwait(false);
                
                var combinedData = Convert.FromBase64String(base64Data);
                // Catches payloads that cannot hold an IV, such as an empty base64 part; a payload
                // of exactly 16 bytes passes and has empty ciphertext.
                if (combinedData.Length < IvSize)
                {
                    _logger.LogWarning("Encrypted data too short to contain valid IV");
                    return encryptedValue;
                }

                // Extract IV and encrypted data
                var iv = new byte[IvSize];
                // Everything after the first 16 bytes is ciphertext, matching the layout
                // EncryptValueAsync writes.
                var ciphertext = new byte[combinedData.Length - IvSize];
                Array.Copy(combinedData, 0, iv, 0, IvSize);
                Array.Copy(combinedData, IvSize, ciphertext, 0, ciphertext.Length);
                
                using var aes = Aes.Create();
                aes.Key = key;
                aes.IV = iv;
                
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                
                using var decryptor = aes.CreateDecryptor();
                using var msDecrypt = new MemoryStream(ciphertext);
                using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                using var srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8);
                
                // A wrong key or corrupted data usually shows up here as a padding error, which
                // the outer catch turns into returning the original value.
                var plaintext = await srDecrypt.ReadToEndAsync().ConfigureAwait(false);
                _logger.LogDebug("Configuration value decrypted successfully using key: {KeyName}", actualKeyName);
                return plaintext;
            }
            finally
            {
                _encryptionSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error decrypting configuration value");
            // Callers cannot tell a failed decryption from an unencrypted value except by checking
            // the prefix again.
            return encryptedValue;
        }
    }

    /// <summary>
    /// Encrypts multiple configuration values
    /// </summary>
    public async Task<IDictionary<string, string?>> EncryptConfigurationAsync(
        IDictionary<string, string?> configuration, 
        string[] sensitiveKeys, 
        CancellationToken cancellationToken = default)
    {
        // Works on a copy, so the caller's dictionary is never modified.
        var result = new Dictionary<string, string?>(configuration);
        
        foreach (var key in sensitiveKeys)
        {
            if (result.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
            {
                // Always uses the "default" key; values already in ENC[...] form, and repeated
                // names in sensitiveKeys, come back unchanged.
                result[key] = await EncryptValueAsync(value, "default", cancellationToken).ConfigureAwait(false);
            }
        }
        
        // Logs the number of names requested, which can exceed the number actually encrypted.
        _logger.LogDebug("Encrypted {SensitiveKeyCount} sensitive configuration keys", sensitiveKeys.Length);
        return result;
    }

    /// <summary>
    /// Decrypts multiple configuration values
    /// </summary>
    public async Task<IDictionary<string, string?>> DecryptConfigurationAsync(
        IDictionary<string, string?> configuration, 
        CancellationToken cancellationToken = default)
    {
        // Every entry is copied to the result; only non-empty values go through decryption, and
        // those not in ENC[...] form pass through.
        var result = new Dictionary<string, string?>();
        
        foreach (var kvp in configuration)
        {
            // Each call takes and releases the semaphore separately, so other operations can
            // interleave between entries.
            if (!string.IsNullOrEmpty(kvp.Value))
            {
                result[kvp.Key] = await DecryptValueAsync(kvp.Value, "default", cancellationToken).ConfigureAwait(false);
            }
            else
            {
                result[kvp.Key] = kvp.Value;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Checks if a value is encrypted
    /// </summary>
    public Task<bool> IsValueEncryptedAsync(string value, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(value))
        {
            return Task.FromResult(false);
        }

        // A check of the outer markers only; "ENC[]" counts as encrypted, and DecryptValueAsync
        // then returns it as is because it has no colon.
        return Task.FromResult(value.StartsWith(EncryptedValuePrefix) && value.EndsWith(EncryptedValueSuffix));
    }

    /// <summary>
    /// Rotates encryption keys for enhanced security
    /// </summary>
    public async Task RotateKeysAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await _encryptionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Covers keys cached in memory and keys known only to the store, so every known
                // name gets a new key.
                var keyNames = new HashSet<string>(_encryptionKeys.Keys);
                keyNames.UnionWith(_keyStore.GetKeyNames());
                
                foreach (var keyName in keyNames)
                {
                    // Generate new key
                    var newKey = new byte[KeySize];
                    // Each name gets its own random 32-byte key; values encrypted under the
                    // replaced keys are not re-encrypted here.
                    using var rng = RandomNumberGenerator.Create();
                    rng.GetBytes(newKey);
                    
                    // Store new key (will be encrypted by the platform store when available)
                    _encryptionKeys[keyName] = newKey;
                    // The cache is updated before the save, so if SaveKey throws partway the loop
                    // stops and that key exists only in memory.
                    _keyStore.SaveKey(keyName, newKey);
                    
                    _logger.LogInformation("Rotated encryption key: {KeyName}", keyName);
                }
                
                _logger.LogInformation("Key rotation completed for {KeyCount} keys", keyNames.Count);
            }
            finally
            {
                _encryptionSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during key rotation");
            throw;
        }
    }

    /// <summary>
    /// Errors here are logged and swallowed, so construction always succeeds even if migration
    /// fails.
    /// </summary>
    private void Initialize()
    {
        try
        {
            // One-time migration: pull any keys out of the legacy plaintext file
            // into the platform-protected store, then retire that file.
            if (_usingPlatformStore)
            {
                MigrateLegacyFileKeys();
            }

            _logger.LogDebug("Configuration encryption service initialized (platform-protected store: {PlatformStore})", _usingPlatformStore);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing configuration encryption service");
        }
    }

    /// <summary>
    /// Migrates keys from the legacy unprotected <c>ConfigKeys</c> file into the
    /// platform-protected store and removes the file. No-ops if the file is
    /// absent or already migrated.
    /// </summary>
    private void MigrateLegacyFileKeys()
    {
        // With no legacy file there is nothing to migrate, which also makes later startups skip
        // this work.
        if (!File.Exists(_legacyKeyStorePath))
        {
            return;
        }

        try
        {
            var json = File.ReadAllText(_legacyKeyStorePath);
            var entries = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json);

            // Stays true when the file holds the JSON literal null, so such a file is deleted as
            // migrated.
            var allSucceeded = true;
            if (entries != null)
            {
                foreach (var kvp in entries)
                {
                    // A name already in the protected store keeps its stored key; the file copy
                    // never overwrites it.
                    if (_keyStore.TryGetKey(kvp.Key, out _))
                    {
                        continue; // already migrated
                    }

                    try
                    {
                        var keyData = Convert.FromBase64String(kvp.Value);
                        _keyStore.SaveKey(kvp.Key, keyData);
                        _logger.LogInformation("Migrated config encryption key '{KeyName}' from legacy file into the protected store", kvp.Key);
                    }
                    catch (Exception ex)
                    {
                        // Never delete the legacy file unless EVERY key migrated;
                        // an unmigrated key would silently lose access to data
                        // encrypted with it.
                        allSucceeded = false;
                        _logger.LogWarning(ex, "Failed to migrate config encryption key '{KeyName}' from legacy file", kvp.Key);
                    }
                }
            }

            // Bad JSON or a read error skips this check entirely through the outer catch, which
            // also leaves the file in place.
            if (!allSucceeded)
            {
                _logger.LogWarning("Retaining legacy plaintext config key file because one or more keys failed to migrate");
                return;
            }

            // Remove the legacy plaintext file now that keys live in the protected store.
            File.Delete(_legacyKeyStorePath);
            _logger.LogInformation("Removed legacy plaintext config key file after migration");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error migrating legacy config encryption keys");
        }
    }

    /// <summary>
    /// Lookup order is cache, then store, then a newly generated key; callers hold
    /// _encryptionSemaphore, which keeps two callers from creating different keys for the same
    /// name.
    /// </summary>
    private Task<byte[]> GetOrCreateKeyAsync(string keyName, CancellationToken cancellationToken = default)
    {
        // Check cache first
        if (_encryptionKeys.TryGetValue(keyName, out var cachedKey))
        {
            return Task.FromResult(cachedKey);
        }

        // Try to load from the (protected, when available) key store
        if (_keyStore.TryGetKey(keyName, out var loadedKey) && loadedKey != null && loadedKey.Length > 0)
        {
            // Caching the loaded key avoids a store read on every later call.
            _encryptionKeys[keyName] = loadedKey;
            return Task.FromResult(loadedKey);
        }

        // Create new key
        var newKey = new byte[KeySize];
        // New keys are 32 bytes, giving AES-256.
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(newKey);
        
        _encryptionKeys[keyName] = newKey;
        // Saved before returning, so a value encrypted with this key can be decrypted after
        // restart; if SaveKey throws, the key stays cached but the exception reaches the caller.
        _keyStore.SaveKey(keyName, newKey);
        _logger.LogDebug("Created new encryption key: {KeyName}", keyName);
        
        return Task.FromResult(newKey);
    }

    /// <summary>
    /// Calling it again after the first call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // Clear encryption keys from memory
            foreach (var key in _encryptionKeys.Values)
            {
                // Zeroes each key array in place before the references are dropped from the cache.
                Array.Clear(key, 0, key.Length);
            }
            
            _encryptionKeys.Clear();
            _encryptionSemaphore?.Dispose();
            
            _logger.LogDebug("Configuration encryption service disposed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing configuration encryption service");
        }

        // Set even when cleanup threw, so a failed dispose is not retried.
        _disposed = true;
    }
}
