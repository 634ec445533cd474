using System.IO;
using System.Reflection;

namespace UMod.Shared.Resources
{
    /// <summary>
    /// Represents an assembly or debug symbol image in a <see cref="ModAssemblyInfoResource"/> archive. 
    /// </summary>
    public sealed class ModAssemblyEntry : IModSerialize
    {
        /// <summary>
        /// Written as an int. Each set bit means that image follows the names.
        /// </summary>
        private enum EntryFlags
        {
            None                = 0,
            AssemblyImage       = 1 << 0,
            SymbolsImage        = 1 << 1
        }

        private Assembly        assembly                = null;
        private string          assemblyName            = "";
        private string          assetName               = "";
        private byte[]          assemblyImage           = null;
        private byte[]          assemblySymbolsImage    = null;
        private byte[]          assemblyMetaData        = null;
        private byte[]          securityHash            = null;
        private bool            isUModCompiled          = false;

        /// <summary>
        /// The resolved binary assembly, this can be <i>null</i> depending on the operation.
        /// </summary>
        public Assembly Assembly { get => assembly; }

        /// <summary>
        /// Gets the name of this assembly.
        /// </summary>
        public string AssemblyName { get => assemblyName; }

        /// <summary>
        /// Gets the raw asset name of this assembly.
        /// </summary>
        public string AssetName { get => assetName; }

        /// <summary>
        /// Gets the raw <i>dll</i> bytes of this assembly, this can be <i>null</i> depending on the operation.
        /// </summary>
        public byte[] AssemblyImage { get => assemblyImage; }

        /// <summary>
        /// Gets the raw <i>debug symbols</i> bytes of this assembly, this is <i>null</i> if this assembly doesn't contain debug symbols.
        /// </summary>
        public byte[] AssemblySymbolsImage { get => assemblySymbolsImage; }

        /// <summary>
        /// Gets the raw meta data of this assembly, this is <i>null</i> if this assemblies meta data is not loaded.
        /// </summary>
        public byte[] AssemblyMetaData { get => assemblyMetaData; }

        /// <summary>
        /// Returns <i>true</i> if this assembly has debug symbols.
        /// </summary>
        public bool HasDebugSymbols { get => assemblySymbolsImage != null; }

        internal byte[] SecurityHash { get => securityHash; }
        /// <summary>
        /// True only means a hash was stamped. The hash is not checked here.
        /// </summary>
        internal bool IsSecurityVerified { get => securityHash != null; }
        internal bool IsUModCompiled { get => isUModCompiled; set => isUModCompiled = value; }

        /// <summary>
        /// Used for reading. The fields are filled by OnModDeserialize.
        /// </summary>
        internal ModAssemblyEntry()
        {
            
        }

        /// <summary>
        /// Initialize an assembly entry with the specified parameters.
        /// </summary>
        public ModAssemblyEntry(Assembly assembly, string assetName, byte[] assemblyImage, byte[] assemblySymbolsImage = null)
        {
            this.assembly = assembly;
            // The assembly must be non-null, because its simple name is read here.
            this.assemblyName = assembly.GetName().Name;
            this.assetName = assetName;
            this.assemblyImage = assemblyImage;
            this.assemblySymbolsImage = assemblySymbolsImage;
        }

        /// <summary>
        /// Add the specified debug symbols to this assembly entry.
        /// </summary>
        public void AddSymbolsImage(byte[] assemblySymbolsImage) => this.assemblySymbolsImage = assemblySymbolsImage;

        /// <summary>
        /// Add the specified meta data information to this assembly entry.
        /// </summary>
        public void AddMetaData(byte[] metaData) => this.assemblyMetaData = metaData;

        /// <inheritdoc/>
        public void OnModSerialize(BinaryWriter stream)
        {
            // Layout: name, asset name, int flags, then a length and the bytes for each set flag,
            // image before symbols. OnModDeserialize reads the same order. Metadata, hash and the
            // compiled flag are not written.
            stream.Write(assemblyName);
            stream.Write(assetName);

            EntryFlags flags = EntryFlags.None;
            if (assemblyImage   != null) flags |= EntryFlags.AssemblyImage;
            if (assemblySymbolsImage   != null) flags |= EntryFlags.SymbolsImage;
            // Example: a 4096-byte image with no symbols writes flags 1, then 4096, then the
            // bytes.
            stream.Write((int)flags);

            if ((flags & EntryFlags.AssemblyImage) != 0)
            {
                // Write(byte[]) stores raw bytes only, so the length goes first.
                stream.Write(assemblyImage.Length);
                stream.Write(assemblyImage);
            }

            if ((flags & EntryFlags.SymbolsImage) != 0)
            {
                stream.Write(assemblySymbolsImage.Length);
                stream.Write(assemblySymbolsImage);
            }
        }

        /// <inheritdoc/>
        public void OnModDeserialize(BinaryReader stream)
        {
            assemblyName = stream.ReadString();
            assetName = stream.ReadString();

            // Images whose flag is clear stay null.
            EntryFlags flags = (EntryFlags)stream.ReadInt32();

            if ((flags & EntryFlags.AssemblyImage) != 0)
            {
                int length = stream.ReadInt32();
                // ReadBytes returns fewer bytes, without throwing, if the stream ends early.
                assemblyImage = stream.ReadBytes(length);
            }

            if ((flags & EntryFlags.SymbolsImage) != 0)
            {
                int length = stream.ReadInt32();
                assemblySymbolsImage = stream.ReadBytes(length);
            }
        }

        internal void StampSecurityVerificationHash(byte[] hash)
        {
            securityHash = hash;
        }
    }
}
