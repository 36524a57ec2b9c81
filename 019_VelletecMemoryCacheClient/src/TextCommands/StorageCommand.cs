/*
 * Builds the final key from an optional prefix. Prefix "app" with key "user1" gives "app_user1", a
 * blank prefix leaves "user1", and a key containing a space after trimming throws.
 */
namespace Velletec.MemoryCache.Client.TextCommands;

internal abstract class StorageCommand : CommandBase
{
    protected readonly string Key;

    protected StorageCommand(string prefix, string key)
    {
        var prefixWithSeparator = string.Empty;
        if (!string.IsNullOrWhiteSpace(prefix))
            prefixWithSeparator = prefix + "_";

        Key = (prefixWithSeparator + key).Trim();

        if (Key.Contains(' '))
            throw new Exception("Key containing spaces not allowed. key = '" + Key + "'");
    }
}
