// Stand-in for WelmeTor.Integration.ExportFBX, which writes .fbx through the native FBX SDK (not served by any registry).
// It says that the SDK is not present and returns the failure value; it never exports.
using System;

namespace WelmeTor.Integration.ExportFBX
{
    public class Converter
    {
        public bool Convert(global::WelmeTor.Format.WelmeTor project, string outputFile)
        {
            Console.Error.WriteLine("The FBX SDK is not present: projects cannot be exported to .fbx.");
            return false;
        }
    }
}
