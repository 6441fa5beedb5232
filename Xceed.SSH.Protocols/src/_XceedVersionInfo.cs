/*
 * Exposes this component's version as constant strings, and companion-component versions as
 * two-byte arrays.
 */
namespace Xceed.SSH.Protocols
{
    internal class _XceedVersionInfo
    {
        /// <summary>
        /// Const strings are compiled into the code that references them, so callers keep the value
        /// they were built with.
        /// </summary>
        public const string BaseVersion = "7.4";
        public const string Version = "7.4.26614.9283";

        public static readonly byte[] DMSMinVersion = new byte[] { 7, 4 };
        public static readonly byte[] UploadLatestVersion = new byte[] { 3, 1 };
        public static readonly byte[] UploadMinVersion = new byte[] { 3, 1 };
    }
}
