/*
 * Wraps ExportContext so each IExportContext callback from Revit, except OnDaylightPortal, is
 * forwarded inside a try block and any exception is logged through Exceptions.Write instead of
 * escaping into Revit. Callbacks with a result fall back on failure: Start gives false, IsCanceled
 * gives true, each begin callback gives RenderNodeAction.Skip and SizeOnDiskMB gives 0. Most log
 * tags are built from the current stack frame; the constructor and Finish use fixed tags.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.DB;
using WelmeTor.WebEvents;


namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class ExceptionsExportContext : IExportContext
    {
        /// <summary>
        /// Stays null if the ExportContext constructor throws; every later call then fails inside
        /// its own try block and takes that method's fallback.
        /// </summary>
        private readonly ExportContext ec;

        public ExceptionsExportContext(ExportSettings exportSettings)
        {
            try
            {
                ec = new ExportContext(exportSettings);
            }
            catch (Exception e)
            {
                // The failure is only logged, so callers still receive an instance.
                Exceptions.Write(Exceptions.SourceType.plugin, "Plugin.Revit [ExportContext/Constructor]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public bool Start()
        {
            try
            {
                // A false result, including the fallback below, tells Revit not to proceed with
                // the export.
                return ec.Start();
            }
            catch (Exception e)
            {
                // Frame 0 is this wrapper method itself, so the tag carries its signature text,
                // such as Boolean Start().
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                return false;
            }
        }

        public void Finish()
        {
            try
            {
                ec.Finish();
            }
            catch (Exception e)
            {
                // A failure during finishing is logged and not rethrown, so Revit sees Finish
                // return normally.
                Exceptions.Write(Exceptions.SourceType.plugin, "Plugin.Revit [ExportContext/Finish]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public bool IsCanceled()
        {
            try
            {
                return ec.IsCanceled();
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Reporting true on failure makes Revit cancel the export rather than keep calling
                // into a context that is failing.
                return true;
            }
        }

        /// <summary>
        /// Not forwarded to ec, so daylight portal nodes are ignored.
        /// </summary>
        public void OnDaylightPortal(DaylightPortalNode node)
        {
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            try
            {
                return ec.OnElementBegin(elementId);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Skip makes Revit leave out this element's content, so one failing element does
                // not stop the whole export.
                return RenderNodeAction.Skip;
            }
        }

        public void OnElementEnd(ElementId elementId)
        {
            try
            {
                // End callbacks have no result to fall back on, so a failure is only logged and
                // Revit moves on to the next node.
                ec.OnElementEnd(elementId);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            try
            {
                return ec.OnFaceBegin(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Skip leaves out this face's geometry.
                return RenderNodeAction.Skip;
            }
        }

        public void OnFaceEnd(FaceNode node)
        {
            try
            {
                ec.OnFaceEnd(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            try
            {
                return ec.OnInstanceBegin(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Skip leaves out this instance's content.
                return RenderNodeAction.Skip;
            }
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            try
            {
                ec.OnInstanceEnd(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public void OnLight(LightNode node)
        {
            try
            {
                // A failing light is logged and dropped; later nodes still reach ec.
                ec.OnLight(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            try
            {
                return ec.OnLinkBegin(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Skip leaves out the content of the linked model.
                return RenderNodeAction.Skip;
            }
        }

        public void OnLinkEnd(LinkNode node)
        {
            try
            {
                ec.OnLinkEnd(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public void OnMaterial(MaterialNode node)
        {
            try
            {
                // Logged only; later nodes are still forwarded.
                ec.OnMaterial(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public void OnPolymesh(PolymeshTopology node)
        {
            try
            {
                // The mesh data of a failing polymesh is not exported, but later polymeshes still
                // reach ec.
                ec.OnPolymesh(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public void OnRPC(RPCNode node)
        {
            try
            {
                // RPC nodes that fail are logged and dropped like the other void callbacks.
                ec.OnRPC(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            try
            {
                return ec.OnViewBegin(node);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
                // Skip leaves out the whole view.
                return RenderNodeAction.Skip;
            }
        }

        public void OnViewEnd(ElementId elementId)
        {
            try
            {
                ec.OnViewEnd(elementId);
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }
        }

        /// <summary>
        /// Returns the size ec reports; on failure the catch logs and falls through to the 0 below.
        /// </summary>
        public float SizeOnDiskMB()
        {
            try
            {
                return ec.SizeOnDiskMB();
            }
            catch (Exception e)
            {
                var currentMethod = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.plugin, $"Plugin.Revit [ExportContext/{currentMethod}]",
                    e.Message, e.StackTrace, 500);
            }

            return 0;
        }
    }
}
