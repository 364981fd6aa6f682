/*
 * Contracts for the per-browser setup steps that the factories return and Program calls. Each
 * operation takes only paths, IDs or a Config. NativeMessagingHosts implements both host
 * interfaces, so registration and current-user removal share one key path.
 */
namespace SetupQuaraDexExtension
{
    public interface IExtensionCopier
    {
        void CopyExtension(string srcExtensionPath, string dstExtensionPath, string extensionId);
    }

    public interface IExtensionIdGenerator
    {
        string GenerateExtensionId(string extensionPath);
    }

    public interface IExtensionRegistrar
    {
        void UnregisterExtension(string extensionId);
    }

    public interface IManifestWriter
    {
        void WriteManifest(string manifestPath, string extensionId);
    }

    public interface INativeManifestWriter
    {
        void WriteNativeManifest(Config config, string[] allowedExtensionIds);
    }

    public interface INativeMessagingHosts
    {
        void RegisterNativeMessagingHost(Config config);
    }

    public interface IUserNativeMessagingHosts
    {
        void UnregisterNativeMessagingHost(Config config);
    }
}
