/*
 * Wraps an ExportContext behind Revit's IExportContext so that an exception thrown by any callback
 * is logged instead of reaching Revit. Each method forwards to the same-named method on the
 * wrapped context inside a try/catch. On failure it writes the message and stack trace through
 * Exceptions.Write, with the Revit source type and a label naming the method, and then returns a
 * fallback value where the signature needs one. Revit drives the calls: Start first, then view,
 * element, instance, link, face, material and geometry callbacks, polling IsCanceled along the
 * way, and Finish last.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Autodesk.Revit.DB;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Util;

namespace WelmeTor.Integration.Revit.Exporter
{
    class ExceptionsExportContext : IExportContext
    {
        /// <summary>
        /// Stays null when the ExportContext constructor throws; every later call then raises a
        /// NullReferenceException, which the matching catch logs and turns into its fallback, so
        /// Start returns false.
        /// </summary>
        readonly ExportContext ec;

        public ExceptionsExportContext(ExportSettings exportSettings)
        {
            try
            {
                ec = new ExportContext(exportSettings);
            }
            catch (System.Exception e)
            {
                // A constructor failure is logged under a fixed label and not rethrown, so
                // creating the wrapper itself always succeeds.
                Exceptions.Write(Exceptions.SourceType.Revit, "Revit [ExportContext/Constructor]", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Revit aborts the export when Start returns false, which is also the fallback after an
        /// exception.
        /// </summary>
        public bool Start()
        {
            try
            {
                return ec.Start();
            }
            catch (System.Exception e)
            {
                // Frame 0 of a new stack trace is the method running this catch, so the label
                // carries its signature as MethodBase formats it, for example "Revit
                // [ExportContext/Boolean Start()]".
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                return false;
            }
        }

        public void Finish()
        {
            try
            {
                ec.Finish();
            }
            catch (System.Exception e)
            {
                // Finish uses a fixed label instead of the stack-frame lookup, and a failure here
                // is only logged because there is nothing to return.
                Exceptions.Write(Exceptions.SourceType.Revit, "Revit [ExportContext/Finish]", e.Message, e.StackTrace);
            }
        }

        public bool IsCanceled()
        {
            try
            {
                return ec.IsCanceled();
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Reporting canceled after a failure makes Revit stop the export rather than keep
                // calling into a context that just threw.
                return true;
            }
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            try
            {
                return ec.OnElementBegin(elementId);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Skip tells Revit not to descend into this element, so no face, instance or
                // geometry callbacks follow for it.
                return RenderNodeAction.Skip;
            }
        }

        /// <summary>
        /// End callbacks return nothing, so a failure here is only logged and the traversal goes on
        /// to the next node.
        /// </summary>
        public void OnElementEnd(ElementId elementId)
        {
            try
            {
                ec.OnElementEnd(elementId);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            try
            {
                return ec.OnFaceBegin(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Skipping a failed face drops that face's geometry while the rest of the element
                // is still exported.
                return RenderNodeAction.Skip;
            }
        }

        public void OnFaceEnd(FaceNode node)
        {
            try
            {
                ec.OnFaceEnd(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            try
            {
                return ec.OnInstanceBegin(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Skip on an instance leaves out its nested contents, so a failure loses only that
                // instance's geometry.
                return RenderNodeAction.Skip;
            }
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            try
            {
                ec.OnInstanceEnd(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// A failed light, material, mesh or RPC callback loses just that one node; the export
        /// carries on afterwards.
        /// </summary>
        public void OnLight(LightNode node)
        {
            try
            {
                ec.OnLight(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            try
            {
                return ec.OnLinkBegin(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Skipping a link leaves out everything inside the linked document for this
                // export.
                return RenderNodeAction.Skip;
            }
        }

        public void OnLinkEnd(LinkNode node)
        {
            try
            {
                ec.OnLinkEnd(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public void OnMaterial(MaterialNode node)
        {
            try
            {
                ec.OnMaterial(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Only this polymesh is lost on failure; other meshes of the same element still arrive
        /// through later calls.
        /// </summary>
        public void OnPolymesh(PolymeshTopology node)
        {
            try
            {
                ec.OnPolymesh(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public void OnRPC(RPCNode node)
        {
            try
            {
                ec.OnRPC(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            try
            {
                return ec.OnViewBegin(node);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
                // Skipping the view on failure means none of its elements are visited, which
                // leaves the export with no geometry for that view.
                return RenderNodeAction.Skip;
            }
        }

        public void OnViewEnd(ElementId elementId)
        {
            try
            {
                ec.OnViewEnd(elementId);
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Not a Revit callback; it forwards the wrapped context's value and yields 0 when that
        /// call throws.
        /// </summary>
        public float SizeOnDiskMB()
        {
            try
            {
                return ec.SizeOnDiskMB();
            }
            catch (System.Exception e)
            {
                MethodBase methodInfo = new StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, $"Revit [ExportContext/{methodInfo}]", e.Message, e.StackTrace);
            }
            // Reached only after the catch has run, since a successful call returns inside the
            // try.
            return 0;
        }
    }
}
