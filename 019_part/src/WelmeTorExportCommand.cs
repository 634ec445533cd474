using Rhino;
using Rhino.Commands;

namespace WelmeTor
{
    /// <summary>
    /// The WelmeTorExport command: exports the active model into the WelmeTor library.
    /// </summary>
    public class WelmeTorExportCommand : Command
    {
        public override string EnglishName
        {
            get { return "WelmeTorExport"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return WelmeTorExportPlugin.Instance.RunCommandAndCatchException(doc, mode, false);
        }
    }
}
