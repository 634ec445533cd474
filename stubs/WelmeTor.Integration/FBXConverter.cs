// Stand-in for WelmeTor.Integration.FBX, which wraps the native FBX SDK (not served by any registry).
// It says that the SDK is not present and returns the failure value; it never converts.
using System;

namespace WelmeTor.Integration.FBX
{
    public class Converter
    {
        public Converter(float scale)
        {
        }

        public bool Convert(string inputFile, string outputDir)
        {
            Console.Error.WriteLine("The FBX SDK is not present: .fbx files cannot be converted.");
            return false;
        }
    }
}
