// Stand-in for UnityEngine.Font: a named font asset (no glyphs are drawn here).
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }
    }
}
