using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WelmeTor.Format.Util
{
    // Deterministic names and GUIDs from SHA-1: the same input always gives the same id.
    public static class Sha1Short
    {
        private static byte[] Hash(string value)
        {
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(value));
        }

        private static Guid HashedGuid(string value)
        {
            var bytes = new byte[16];
            Array.Copy(Hash(value), bytes, 16);
            return new Guid(bytes);
        }

        public static string Encode(string value)
        {
            var hash = Hash(value);
            var builder = new StringBuilder();
            for (var i = 0; i < 8; i++)
                builder.Append(hash[i].ToString("x2"));
            return builder.ToString();
        }

        public static string EncodePath(string path) => Encode(path.Replace(Path.DirectorySeparatorChar, '/').ToLowerInvariant());

        public static Guid GetMaterialHashedGuid(string materialId) => HashedGuid("material/" + materialId);

        public static Guid GetMaterialHashedGuid(Guid projectId, string materialId) => HashedGuid("material/" + projectId + "/" + materialId);

        public static Guid GetMeshHashedGuid(Guid projectId, string elementId, string index) => HashedGuid("mesh/" + projectId + "/" + elementId + "/" + index);
    }
}
