// Stand-in for UMod's runtime library (UMod.Shared.Resources.ModArchiveResource): one resource of a mod archive (the
// .umod file) that writes itself into, and reads itself from, the archive's stream as a routine.
using System.Collections;
using System.IO;

namespace UMod.Shared.Resources
{
    public abstract class ModArchiveResource
    {
        private bool isLoaded = false;
        private float loadProgress = 0f;

        public bool IsLoaded { get => isLoaded; }
        public float LoadProgress { get => loadProgress; protected set => loadProgress = value; }

        protected ModArchiveResource() { }

        public abstract IEnumerator ModWriteToArchive(Stream stream, ModArchiveOperation operation);

        public abstract IEnumerator ModReadFromArchive(Stream stream, ModArchiveOperation operation);

        protected virtual void MarkAsLoaded()
        {
            isLoaded = true;
            loadProgress = 1f;
        }

        protected virtual void MarkAsUnloaded()
        {
            isLoaded = false;
        }
    }
}
