// Stand-in for the UMod runtime's ModLoadError: why a mod failed to load.
namespace UMod
{
    public enum ModLoadError
    {
        None,
        FileNotFound,
        ManifestNotFound,
        InvalidPath,
        IllegalCopyObject,
        ManifestParsingException,
        MissingRequiredFields,
        DuplicatedUmodPath,
        ObjectDependencyMissing,
        ScriptCompilationFailed,
        ModAlreadyLoaded,
        Unknown,
    }
}
