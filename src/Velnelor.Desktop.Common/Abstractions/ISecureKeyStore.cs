/*
 * Keeps byte-array keys by name; TryGetKey reports through its return value whether one was found.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Abstractions
{
    public interface ISecureKeyStore
    {
        bool TryGetKey(string keyName, out byte[] key);
        void SaveKey(string keyName, byte[] key);
        void DeleteKey(string keyName);
        IEnumerable<string> GetKeyNames();
    }
}
