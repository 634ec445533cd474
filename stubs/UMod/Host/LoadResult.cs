// Stand-in for the UMod runtime's LoadResult: the outcome of loading a mod (its error and message).
namespace UMod
{
    public sealed class LoadResult
    {
        public LoadResult(ModLoadError error, string message) { Error = error; Message = message; }

        public ModLoadError Error { get; }
        public string Message { get; }
        public bool Success => Error == ModLoadError.None;
    }
}
