/*
 * Loads a Unity AssetBundle from an archive stream, choosing between memory and a temporary file
 * by size. Streams larger than bundleMemoryBudget are copied to a temp file, reporting progress
 * from 0 to 0.5, and then loaded from that file. Smaller streams are read into a byte array and
 * loaded from memory. Each path runs async or sync to match the operation. Errors while copying or
 * reading are stored in LoadException rather than thrown. MarkAsLoaded treats a null bundle as
 * unloaded, and Dispose unloads the bundle and deletes any temp file.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;

namespace UMod.Shared.Resources
{
    internal class ModBundleResource : ModArchiveResource, IDisposable
    {
        /// <summary>
        /// 13107200 bytes is 12.5 × 1024 × 1024. Operations larger than this go through a temp file
        /// instead of memory.
        /// </summary>
        internal static int bundleMemoryBudget = 13107200; // 12.5MB

        private ModBundleMetaResource meta    = null;
        private AssetBundle           bundle  = null;
        private FileInfo              extractedBundle   = null;
        private bool                  didExtractBundle  = false;
        /// <summary>
        /// Passed inverted to Unload in Dispose. With the default false, the bundle's loaded assets
        /// are unloaded too; with true, they stay alive.
        /// </summary>
        private bool                  keepAliveAssets   = false;
        private Exception             loadException     = null;

        public ModBundleMetaResource Meta { get => meta; internal set => meta = value; }
        public AssetBundle Bundle { get => bundle; }
        public bool KeepAliveAssets { get => keepAliveAssets; set => keepAliveAssets = value; }
        public Exception LoadException { get => loadException; }

        public ModBundleResource() : base() { }

        internal ModBundleResource(AssetBundle bundle)
        {
            this.bundle = bundle;
            // Wraps a bundle that is already loaded; a null bundle leaves the resource unloaded.
            MarkAsLoaded(bundle);
        }

        public override IEnumerator ModReadFromArchive(Stream stream, ModArchiveOperation operation)
        {
            // Example: a 20 MB operation exceeds the 12.5 MB budget and takes the temp-file path,
            // while a 5 MB one is read into memory.
            if (operation.OperationSize > bundleMemoryBudget)
            {
                this.extractedBundle = new FileInfo(Path.GetTempFileName());
                using(FileStream writer = this.extractedBundle.Create())
                {
                    if(operation.IsAsync)
                    {
                        yield return operation.RunAsync(stream.CopyToTrueAsync(writer, (long bytesRead) => {
                            // Copy progress maps bytes read onto 0 to 0.5. For example, copying
                            // half the operation size reports 0.25. The load that follows reports
                            // the second half.
                            float t = Mathf.InverseLerp(0F, operation.OperationSize, bytesRead);
                            operation.InvokeProgressCallback(LoadProgress = Mathf.Lerp(0, 0.5F, t));
                        }, (Exception e) => {
                            // Async copy failures are stored here, and the check after the using
                            // block then stops the load.
                            this.loadException = e;
                        }));
                    } 
                    else 
                    {
                        try {
                            stream.CopyTo(writer, (long bytesRead) => {
                                float t = Mathf.InverseLerp(0F, operation.OperationSize, bytesRead);
                                operation.InvokeProgressCallback(LoadProgress = Mathf.Lerp(0, 0.5F, t));
                            });
                        } catch(Exception e) {
                            this.loadException = e;
                            // On a sync copy failure the coroutine ends inside the using block, so
                            // the file stream is closed but didExtractBundle stays false.
                            yield break;
                        }
                    }
                    
                    // Set once the copy finishes, so the async load reports its progress in the
                    // 0.5 to 1 range.
                    this.didExtractBundle = true;
                }

                if (this.loadException != null) yield break;

                if(operation.IsAsync)
                {
                    IEnumerator loadAsync = this.LoadFromFileAsync(extractedBundle.FullName, operation);
                    yield return operation.RunAsync(loadAsync);
                } 
                else 
                {
                    // The sync load gives no progress callbacks after the copy.
                    this.LoadFromFile(extractedBundle.FullName);
                }

            } else {
                // ToByteArray reads the whole stream into memory. A failure is recorded in
                // LoadException and loading stops.
                byte[] bytes = new byte[0];
                try {
                    bytes = stream.ToByteArray();
                } catch(Exception e) {
                    this.loadException = e;
                    yield break;
                }

                if(operation.IsAsync)
                {
                    IEnumerator loadAsync = this.LoadFromMemoryAsync(bytes, operation);
                    yield return operation.RunAsync(loadAsync);
                } 
                else 
                {
                    this.LoadFromMemory(bytes);
                }
            }
        }

        public override IEnumerator ModWriteToArchive(Stream stream, ModArchiveOperation operation)
        {
            // This method contains no yield, so the exception is thrown when it is called, not on
            // the first MoveNext.
            throw new NotSupportedException("Writing an asset bundle to an archive is not supported");
        }

        public void LoadFromFile(string fileName)
        {
            // Every load method refuses to run while a bundle is loaded, so a resource holds at
            // most one bundle.
            if (IsLoaded) throw new InvalidOperationException("A resource bundle is already loaded");
            MarkAsLoaded(AssetBundle.LoadFromFile(fileName));
        }

        public void LoadFromMemory(byte[] data)
        {
            if (IsLoaded) throw new InvalidOperationException("A resource bundle is already loaded");
            MarkAsLoaded(AssetBundle.LoadFromMemory(data));
        }

        public IEnumerator LoadFromFileAsync(string fileName, ModArchiveOperation archiveOperation)
        {
            // Because this is an iterator, this check runs on the first MoveNext, not when the
            // method is called.
            if (IsLoaded) throw new InvalidOperationException("A resource bundle is already loaded");
            var request = AssetBundle.LoadFromFileAsync(fileName);
            while(!request.isDone)
            {
                // When the bundle was extracted first, copying used the first half of progress.
                // Example: a request progress of 0.4 reports 0.5 + 0.4 × 0.5 = 0.7.
                if(didExtractBundle)
                {
                    LoadProgress = Mathf.Lerp(0.5F, 1, request.progress);
                }
                else 
                {
                    LoadProgress = request.progress;
                }

                archiveOperation.InvokeProgressCallback(LoadProgress);
                yield return null;
            }

            // A failed Unity load gives a null assetBundle, which MarkAsLoaded turns into the
            // unloaded state.
            MarkAsLoaded(request.assetBundle);
        }

        public IEnumerator LoadFromMemoryAsync(byte[] data, ModArchiveOperation archiveOperation)
        {
            if (IsLoaded) throw new InvalidOperationException("A resource bundle is already loaded");
            var request = AssetBundle.LoadFromMemoryAsync(data);
            while(!request.isDone)
            {
                if(didExtractBundle)
                {
                    LoadProgress = Mathf.Lerp(0.5F, 1, request.progress);
                }
                else 
                {
                    LoadProgress = request.progress;
                }

                archiveOperation.InvokeProgressCallback(LoadProgress);
                yield return null;
            }

            MarkAsLoaded(request.assetBundle);
        }

        public void Dispose()
        {
            if (bundle != null)
            {
                // MarkAsUnloaded also sets bundle to null, so a second Dispose skips this block.
                bundle.Unload(!keepAliveAssets);
                MarkAsUnloaded();
            }

            if(extractedBundle != null)
            {
                // The file reference is cleared after deletion, so a repeated Dispose does not try
                // to delete it again.
                FileSystemUtil.SafeDeleteFile(this.extractedBundle, true);
                this.extractedBundle = null;
            }
        }

        public void ListContents()
        {
            // Logs nothing when no bundle is loaded.
            if (!IsLoaded) return;

            Log.Message(this, "Bundle contents");
            foreach (var asset in bundle.GetAllAssetNames())
                Log.Message(this, asset);
            foreach (var scene in bundle.GetAllScenePaths())
                Log.Message(this, scene);
        }

        protected void MarkAsLoaded(AssetBundle loadedBundle)
        {
            bundle = loadedBundle; MarkAsLoaded();
        }

        protected override void MarkAsLoaded()
        {
            // A null bundle from a failed load becomes a MarkAsUnloaded call, so the base loaded
            // state is only set when a real bundle exists.
            if (bundle != null) {
                base.MarkAsLoaded(); 
            } else MarkAsUnloaded();
        }

        protected override void MarkAsUnloaded()
        {
            base.MarkAsUnloaded();
            // Clears the reference after the base state, so the flag and the bundle are reset
            // together.
            bundle = null;
        }
    }
}
