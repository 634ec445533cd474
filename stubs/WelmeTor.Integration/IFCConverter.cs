// Stand-in for WelmeTor.Integration.IFC, which wraps a native IFC SDK (not served by any registry).
// It says that the SDK is not present and returns the failure value; it never converts.
using System;

namespace WelmeTor.Integration.IFC
{
    public class Converter
    {
        public int Convert(string inputFile, string outputDir, float scale)
        {
            Console.Error.WriteLine("The IFC SDK is not present: .ifc files cannot be converted.");
            return 1;
        }
    }
}
