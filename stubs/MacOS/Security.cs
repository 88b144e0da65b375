// Plain stand-in for the macOS API (Security: the keychain's generic password items), for building and running
// here; on a Mac the programs build against the real SDK. The items are kept per service in one file under the
// user's home (~/Library/Keychains/stand-in-keychain.json), readable by the user alone, so that they survive a
// restart as keychain items do.
using System.Text.Json;
using Foundation;

namespace Security
{
    public enum SecKind
    {
        GenericPassword,
    }

    public enum SecStatusCode
    {
        Success = 0,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
    }

    public class SecRecord
    {
        public SecRecord(SecKind secKind) { Kind = secKind; }
        public SecKind Kind { get; }
        public string Service { get; set; }
        public NSData ValueData { get; set; }
    }

    public static class SecKeyChain
    {
        private static readonly object Sync = new object();

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Keychains", "stand-in-keychain.json");

        /// <summary>The items by service, each value the item's data.</summary>
        private static Dictionary<string, byte[]> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, byte[]>>(File.ReadAllText(FilePath)) : new Dictionary<string, byte[]>();

        private static void Write(Dictionary<string, byte[]> items)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Emptied and made user-only before the items are written, so others never read them.
            File.WriteAllText(FilePath, string.Empty);
            File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(items));
        }

        public static SecStatusCode Add(SecRecord record)
        {
            lock (Sync)
            {
                var items = Read();
                if (!items.TryAdd(record.Service, record.ValueData?.ToArray() ?? Array.Empty<byte>()))
                    return SecStatusCode.DuplicateItem;
                Write(items);
                return SecStatusCode.Success;
            }
        }

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            lock (Sync)
            {
                if (!Read().TryGetValue(query.Service, out var data))
                {
                    result = SecStatusCode.ItemNotFound;
                    return null;
                }
                result = SecStatusCode.Success;
                return new SecRecord(query.Kind) { Service = query.Service, ValueData = NSData.FromArray(data) };
            }
        }

        public static SecStatusCode Remove(SecRecord record)
        {
            lock (Sync)
            {
                var items = Read();
                if (!items.Remove(record.Service))
                    return SecStatusCode.ItemNotFound;
                Write(items);
                return SecStatusCode.Success;
            }
        }
    }
}
