/// <summary>
/// Holds fixed version values as byte pairs and strings, none of them computed, so each changes
/// only by editing it here.
/// </summary>
internal class _XceedVersionInfo
{
    public static readonly byte[] DMSMinVersion  = new byte[] { 7, 4 };
    public static readonly byte[] UploadLatestVersion = new byte[] { 3, 1 };
    public static readonly byte[] UploadMinVersion = new byte[] { 3, 1 };
    public const string BaseVersion = "7.4";
    public const string Version = "7.4.26614.9283";
}
