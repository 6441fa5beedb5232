/************************************************************************************************************/
/* THIS FILE IS AUTO-GENERATED...Do not make any changes to this file unless you really know what you're doing !*/
/************************************************************************************************************/
class _XceedVersionInfo
{
    public const string BaseVersion = "7.2";
    public const string Version = "7.2.25102.57750";

    public static readonly byte[] DMSMinVersion = new byte[] { 7, 2 };
    public static readonly byte[] UploadLatestVersion = new byte[] { 3, 1 };
    public static readonly byte[] UploadMinVersion = new byte[] { 3, 1 };
}
