// Stand-in for WelmeTor.Integration.SketchUp, which wraps the native SketchUp SDK (not served by any registry).
// It says that the SDK is not present and returns the failure value; it never converts.
using System;

namespace WelmeTor.Integration.SketchUp
{
    public class Converter
    {
        public int Convert(string inputFile, string outputDir)
        {
            Console.Error.WriteLine("The SketchUp SDK is not present: .skp files cannot be converted.");
            return 1;
        }
    }
}
