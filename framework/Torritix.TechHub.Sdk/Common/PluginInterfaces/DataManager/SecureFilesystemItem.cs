using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>A file a collected item brings along, to be kept in the secure file store under its id.</summary>
public class SecureFilesystemItem
{
    public SecureFilesystemItem(SecureFileId fileId, string path, string appDataStorePath, string relativePath)
    {
        FileId = fileId;
        Path = path;
        AppDataStorePath = appDataStorePath;
        RelativePath = relativePath;
    }

    public SecureFileId FileId { get; }

    /// <summary>Where the file is now.</summary>
    public string Path { get; }

    /// <summary>The client app's store folder and the file's place in it.</summary>
    public string AppDataStorePath { get; }

    public string RelativePath { get; }

    public void Deconstruct(out SecureFileId fileId, out string path)
    {
        fileId = FileId;
        path = Path;
    }
}

/// <summary>A file to be kept obfuscated by the secure file store.</summary>
public class SecureFilesystemObfuscatedItem : SecureFilesystemItem
{
    public SecureFilesystemObfuscatedItem(SecureFileId fileId, string path, string appDataStorePath, string relativePath)
        : base(fileId, path, appDataStorePath, relativePath)
    {
    }
}

/// <summary>A file the secure file store has kept: its id and the path it was taken from.</summary>
public record SecureFilesystemItemResult(SecureFileId FileId, string FullPath);

/// <summary>A collected item that brings files to keep in the secure file store.</summary>
public interface ISecureFilesystemItemProvider
{
    IEnumerable<SecureFilesystemItem> SecureFilesystemItems { get; }

    /// <summary>Tells the item one of its files is kept.</summary>
    void OnSecureFilesystemItemFulfilled(SecureFilesystemItemResult result);
}

public static class SecureFileStoreExtensions
{
    /// <summary>Keeps the item's file for the client app until the given time.</summary>
    public static async Task<SecureFilesystemItemResult> StoreFileAsync(this ISecureFileStorePlugin store, ClientAppId clientAppId, SecureFilesystemItem item, DateTimeOffset retainUntil, CancellationToken ct)
    {
        await store.StoreFileAsync(item.FileId, item.Path, retainUntil - DateTimeOffset.Now, ct);
        return new SecureFilesystemItemResult(item.FileId, item.Path);
    }
}
