/*
 * Exposes fixed build identification as static read-only properties: a dotted version string, its
 * numeric major, minor and revision parts, and constant postfix, build, hash, date and name
 * strings.
 */
using System;

namespace LanveVex
{
    public class MVRBuildInfo
    {
        public static string Version { get { return "1.7.3.0"; } }
        /// <summary>
        /// The numeric parts repeat the first three fields of Version, so a change to one must be
        /// mirrored in the other.
        /// </summary>
        public static uint VersionMajor { get { return 1u; } }
        public static uint VersionMinor { get { return 7u; } }
        public static uint VersionRevision { get { return 3u; } }
        public static string VersionPostfix { get { return "0"; } }
        public static string VersionBuild { get { return "00000000"; } }
        public static string VersionBuildHash { get { return "ddaf20cd4"; } }
        public static string VersionBuildDate { get { return "20191220104448"; } }
        public static string VersionBuildName { get { return "Victoria"; } }
    }
}
