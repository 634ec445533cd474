// Stand-in for Rhino.Commands and Rhino.PlugIns of RhinoCommon: the plug-in and command base classes.
namespace Rhino.PlugIns
{
    public abstract class PlugIn { }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure, UnknownCommand }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions { }

    public enum WriteFileResult { Failure, Success, Cancel }

    public enum FileReferenceStatus { Unknown, FullPathValid, FileNotFound }

    public class FileReference
    {
        public FileReference(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }

        public FileReferenceStatus FullPathStatus => System.IO.File.Exists(FullPath) ? FileReferenceStatus.FullPathValid : FileReferenceStatus.FileNotFound;
    }
}
