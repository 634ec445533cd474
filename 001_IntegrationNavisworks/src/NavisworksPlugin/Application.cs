/*
 * Exports the visible geometry, materials, properties, layers and section planes of the active
 * Navisworks document into a new package folder, then starts an external launcher. ExecuteCommand
 * picks the items and a library folder and shows a progress form on its own thread, then calls
 * Execute. Execute fixes the axis matrices and the model centre first, collects visible items and
 * their fragments, and then runs ExportGeometry. ExportGeometry feeds each fragment through
 * GenerateSimplePrimitives, which calls back into Triangle, so the per-item fields currentMesh,
 * currentMatId, currentUnit and the vertex map must be set before each call. The results are
 * written as a geometry file plus transactional package entries, and every exit path unregisters
 * the assembly resolver.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.Plugins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using WelmeTor.Format;
using WelmeTor.Json;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using ArchiCADUI;
using About = WelmeTor.Plugin.Revit.Command.UI.About;
using Microsoft.Win32;
using Autodesk.Navisworks.Api.ComApi;
using System.Globalization;
using Geometry = WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Integration.Navisworks
{
    [Plugin("WelmeTor Exporter", "WelmeTor", DisplayName = "WelmeTor")]
    [RibbonLayout("AddinRibbon.xaml")]
    [RibbonTab("WelmeTorTab", DisplayName = "WelmeTor")]
    [Command("Export", ToolTip = "Export Navisworks Model to WelmeTor")]
    [Command("Feedback", ToolTip = "Open WelmeTor website to submit feedback to WelmeTor")]
    [Command("About", ToolTip = "Show more information about WelmeTor")]
    public partial class Application : CommandHandlerPlugin, InwSimplePrimitivesCB
    {
        /// <summary>
        /// Reports the version of the executing plugin assembly as a dotted string.
        /// </summary>
        public static string Version
        {
            get { 
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
            }          
        }
        /// <summary>
        /// Kept as a field so the same delegate instance can be removed from AssemblyResolve in
        /// UnregisterHandling.
        /// </summary>
        private ResolveEventHandler resolveHandler;
        private AppDomain currentDomain = AppDomain.CurrentDomain;

        // Export State
        private Exporting ExportingForm;
        /// <summary>
        /// Library folder chosen in ExecuteCommand; Execute creates the export subfolder under it,
        /// so it must be set before Execute runs.
        /// </summary>
        private DirectoryInfo LibraryToUse;
        /// <summary>
        /// Number of visible fragments gathered in Execute; it is the denominator of the progress
        /// ratio in ExportGeometry.
        /// </summary>
        private int fragCount;
        private int modelItemCount;
        private int processedFragCount;
        /// <summary>
        /// Starts as "OK" and is set to "Warning: ...", "Failed: ..." or "Aborted"; Execute stops
        /// on the "Failed" prefix and on the exact "Aborted" value, while warnings still lead to a
        /// full export.
        /// </summary>
        private string exportStatus;
        private ModelItemCollection SelectedModels;
        /// <summary>
        /// Items whose instances produced no vertices; ExportGeometry skips them so the same empty
        /// geometry is not generated again.
        /// </summary>
        private ModelItemCollection invalidMeshes;
        /// <summary>
        /// True until the first fragment of the current item has been tessellated; ConvertVertex
        /// reads it to decide whether to move vertices into the first fragment's space.
        /// </summary>
        private bool firstFrag;
        private Transform firstFragTransform;
        private Transform otherFragTransform;
        private Transform inverseFirstFragTransfrom;
        /// <summary>
        /// Mesh that receives the Triangle callbacks; ExportGeometry replaces it for each item
        /// before generating primitives.
        /// </summary>
        private Mesh currentMesh;

        // Custom Assembly Import Handling
        System.Reflection.Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Any requested assembly whose name contains "Newtonsoft" is loaded from
            // Newtonsoft.Json.dll in the plugin's own folder, so the plugin's copy is used instead
            // of failing to resolve.
            if (args.Name.Contains("Newtonsoft"))
            {
                return System.Reflection.Assembly.LoadFrom(

                Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) 
                + @"\Newtonsoft.Json.dll");
            }
            // Returning null leaves every other assembly to the runtime's normal resolution.
            return null;
        }

        // Exception Handling
        private void SendExceptionLog(Exception e, string type)
        {
            // Forwards only the message and stack trace, tagged with the Navisworks source type
            // and a caller-given label.
            Exceptions.Write(Exceptions.SourceType.Navisworks, type, e.Message, e.StackTrace);
        }

        // Utility Fields
        private float forward = 1.0f, rootUnit = -1f;

        // Handling
        private void RegisterHandling()
        {
            // Must run before any Newtonsoft type is touched in Execute; every return path of
            // Execute calls UnregisterHandling afterwards.
            resolveHandler = new ResolveEventHandler(MyResolveEventHandler);
            currentDomain.AssemblyResolve += resolveHandler;
        }

        /// <summary>
        /// Removes the handler added in RegisterHandling; calling it without a prior registration
        /// removes nothing.
        /// </summary>
        private void UnregisterHandling()
        {
            currentDomain.AssemblyResolve -= resolveHandler;
        }

        // Methods for calculating the transform matrix based on upVector, forwardVector and rightVector
        private double[,] GetWelmeTorTransformationMatrix(Vector3D upVector, Vector3D forwardVector, Vector3D rightVector, Vector3D offset)
        {
            // Builds a 4x4 matrix whose rows are the right, up and forward axes, so a point p maps
            // to R·(p + offset): the translation column is the offset projected onto each axis.
            // Example with right (1,0,0), up (0,0,1), forward (0,1,0) and offset (-10,-20,-30):
            // the translation is (-10,-30,-20), and the point (11,20,30) maps to (1,0,0). Returns
            // null if anything throws.
            try
            {
                // Translation component
                double translationX = offset.Dot(rightVector);
                // Y of the output comes from the up axis and Z from the forward axis, so the
                // document's up direction becomes the exported Y.
                double translationY = offset.Dot(upVector);
                double translationZ = offset.Dot(forwardVector);

                // Create transformation matrix
                return new double[4, 4]
                {
                    { rightVector.X, rightVector.Y, rightVector.Z, translationX },
                    { upVector.X, upVector.Y, upVector.Z, translationY },
                    { forwardVector.X, forwardVector.Y, forwardVector.Z, translationZ },
                    { 0, 0, 0, 1 }
                };
            }
            catch (Exception e)
            {
                Exceptions.Write(Exceptions.SourceType.Navisworks, "[Navisworks] RotationMatrixCreation", e.Message, e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Inverts the matrix from GetWelmeTorTransformationMatrix on the assumption that its
        /// bottom row is (0,0,0,1): the 3x3 part is inverted through its adjugate and the
        /// translation becomes -R⁻¹·t. Returns null for a null input, a matrix that is not 4x4, a
        /// zero determinant, or any exception.
        /// </summary>
        private double[,] GetInverseMatrix(double[,] m)
        {
            if (m == null || m.Length != 16)
            {
                return null;
            }
            try
            {
                double[,] inv = new double[4, 4];

                // Minors of the first row of the 3x3 rotation part
                double minor00 = m[1, 1] * m[2, 2] - m[2, 1] * m[1, 2];
                // Each minor is the 2x2 determinant that remains after deleting row 0 and the
                // matching column; the three are reused both for the determinant and for the first
                // column of the inverse.
                double minor01 = m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0];
                double minor02 = m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0];

                // Calculate the determinant of the 3x3 rotation part
                double determinant = (m[0, 0] * minor00
                                    - m[0, 1] * minor01
                                    + m[0, 2] * minor02);

                // Check if determinant is 0 (could lead to zero-division)
                if (Math.Abs(determinant) < double.Epsilon)
                {
                    // A zero determinant is logged together with the serialized matrix, and null
                    // is returned instead of dividing by zero.
                    Exceptions.Write(Exceptions.SourceType.Navisworks, "[Navisworks] InverseMatrix Determinant = 0", "Matrix: " + JsonConvert.SerializeObject(m), "", 400);
                    return null;
                }
                // For orthonormal axis rows the determinant is ±1, so invDet is ±1 and the inverse
                // equals the transpose.
                double invDet = 1.0 / determinant;

                // Invert the 3x3 rotation part
                inv[0, 0] = invDet * minor00;
                // The remaining entries are the cofactors of the transposed matrix, scaled by
                // invDet.
                inv[0, 1] = invDet * (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]);
                inv[0, 2] = invDet * (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]);
                // Translation of the inverse is -(row of R⁻¹ · t); for the example translation
                // (-10,-30,-20) with the example axes this gives back (10,20,30) in document axes.
                inv[0, 3] = -1.0 * (inv[0, 0] * m[0, 3] + inv[0, 1] * m[1, 3] + inv[0, 2] * m[2, 3]);

                inv[1, 0] = invDet * -1.0 * minor01;
                inv[1, 1] = invDet * (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]);
                inv[1, 2] = invDet * (m[1, 0] * m[0, 2] - m[0, 0] * m[1, 2]);
                inv[1, 3] = -1.0 * (inv[1, 0] * m[0, 3] + inv[1, 1] * m[1, 3] + inv[1, 2] * m[2, 3]);

                inv[2, 0] = invDet * minor02;
                inv[2, 1] = invDet * (m[2, 0] * m[0, 1] - m[0, 0] * m[2, 1]);
                inv[2, 2] = invDet * (m[0, 0] * m[1, 1] - m[1, 0] * m[0, 1]);
                inv[2, 3] = -1.0 * (inv[2, 0] * m[0, 3] + inv[2, 1] * m[1, 3] + inv[2, 2] * m[2, 3]);

                // The bottom row is fixed to (0,0,0,1), so the result stays affine.
                inv[3, 0] = 0.0;
                inv[3, 1] = 0.0;
                inv[3, 2] = 0.0;
                inv[3, 3] = 1.0;

                return inv;
            }
            catch (Exception e)
            {
                Exceptions.Write(Exceptions.SourceType.Navisworks, "[Navisworks] InverseMatrix", e.Message, e.StackTrace, 400);
            }
            return null;
        }

        /// <summary>
        /// Geometry container filled by ExportGeometry and written to geometry.vrc in Execute;
        /// Execute sets it to null after writing it.
        /// </summary>
        Geometry.Document currentDocument;
        int currentMatId;
        float currentUnit;
        string currentLayer;
        /// <summary>
        /// Maps a vertex key to its index in currentMesh.Vertices so Triangle can share identical
        /// vertices; it is cleared whenever a new mesh starts.
        /// </summary>
        Dictionary<VertKey, int> VertIndexMap;
        Dictionary<ModelItem, Mesh> exportedMesh;
        Dictionary<string, Layer> layers;
        /// <summary>
        /// Distinct fragment appearances mapped to material ids starting at 1; id 0 is the default
        /// material added in Execute.
        /// </summary>
        Dictionary<MatWrapper, int> appearances;
        List<Property> _properties;
        /// <summary>
        /// Applies the 3x3 part of transformMatrix to the point, optionally adds its translation
        /// column, then optionally multiplies by currentUnit. With the example matrix, the point
        /// (11,20,30) and currentUnit 0.001, the result is (0.001,0,0). Scaling happens after the
        /// offset, so the offset is also converted to the unit.
        /// </summary>
        Geometry.Vector3 GetTransformedPosition(Vector3D point, bool applyScale = true, bool applyOffset = true)
        {
            double[] tmp = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // With applyOffset false the translation column is ignored and only the rotation
                // is applied, which is how directions and fragment-local positions are handled.
                tmp[i] = (applyOffset ? transformMatrix[i, 3] : 0);
                for (int j = 0; j < 3; j++)
                    tmp[i] += (point[j] * transformMatrix[i, j]);
                // currentUnit is set per item in ExportGeometry, so positions come out in the same
                // scale as that item's unit factor.
                if (applyScale)
                    tmp[i] *= currentUnit;
            }
            return new Geometry.Vector3((float)tmp[0], (float)tmp[1], (float)tmp[2]);
        }
        Geometry.Vector3 GetTransformedPosition(Point3D point, bool applyScale = true, bool applyOffset = true)
        {
            return GetTransformedPosition(point.ToVector3D(), applyScale, applyOffset);
        }
        /// <summary>
        /// Directions are rotated only; they are neither offset nor scaled, so normals keep their
        /// length.
        /// </summary>
        Geometry.Vector3 GetRotatedDirection(Vector3D dir)
        {
            return GetTransformedPosition(dir, false, false);
        }
        Geometry.Vector3 GetRotatedDirection(UnitVector3D dir)
        {
            return GetRotatedDirection(new Vector3D(dir.X, dir.Y, dir.Z));
        }

        WelmeTor.Format.WelmeTor welmetor;

        /// <summary>
        /// Set in Execute when the document up vector has a non-zero Z component.
        /// </summary>
        bool NeedToInverseYZ;
        Vector3D originalUpVector;
        Vector3D originalForwardVector;
        Vector3D originalRightVector;
        /// <summary>
        /// Axis and centring matrix built once per Execute; ConvertTransform,
        /// GetTransformedPosition and the section conversion all depend on it, and it is also
        /// stored as package metadata.
        /// </summary>
        double[,] transformMatrix;
        double[,] inverseMatrix;
        /// <summary>
        /// Timestamps used to throttle progress messages to the exporting form.
        /// </summary>
        private DateTime lastModelItemUpdate, lastFragUpdate;
        /// <summary>
        /// Active clipping planes in raw document coordinates; null or empty means no section test
        /// is made.
        /// </summary>
        private List<Plane> sectionPlanes;
        /// <summary>
        /// Builds a Transform from a 4x4 fragment matrix with the translation replaced by
        /// (translate − normalizedPos) × currentUnit, then flips Z translation by the forward sign
        /// and, when NeedToInverseYZ is set, swaps Y and Z columns and then rows. Example:
        /// translate (110,20,30), centre (100,20,30), unit 1 gives translation (10,0,0).
        /// </summary>
        Transform GetOldTransform(double[,] fragTransform, Point3D translate)
        {
            // Create identity matrix (1 scale and no rotation)
            Transform result = Transform.Identity;
            // Apply Matrice
            for (int i = 0; i <= 3; i++)
            {
                // Copies every element by the same index, so the layout of fragTransform is kept
                // as it is.
                for (int j = 0; j <= 3; j++)
                {
                    result[j, i] = (float)fragTransform[j, i];
                }
            }
            // Falls back to the first translation seen as the centre if Execute has not set
            // normalizedPos.
            if (normalizedPos == null)
            {
                normalizedPos = translate;
            }
            // Only the translation is converted to the unit; the rotation and scale entries are
            // left as copied.
            using (Point3D trans = (translate - normalizedPos).ToPoint3D())
            {
                // Apply Transfrom and convert to meter
                for (int i = 0; i < 3; i++)
                {
                    result[i, 3] = (float)trans[i] * currentUnit;
                }
            }
            // Forward Multiplier
            result[2,3] *= forward;
            // Inverse Y Z
            if (NeedToInverseYZ)
            {
                // Swapping columns 1 and 2 and then rows 1 and 2 exchanges the Y and Z axes on
                // both sides of the matrix.
                for (int i = 0; i <= 3; i++)
                {
                    float temp = result[i, 1];
                    result[i, 1] = result[i, 2];
                    result[i, 2] = temp;
                }
                for (int i = 0; i <= 3; i++)
                {
                    float temp = result[2, i];
                    result[2, i] = result[1, i];
                    result[1, i] = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Count of items accepted for export; reported to the exporting form.
        /// </summary>
        int visitedModelItemCount;
        /// <summary>
        /// Document bounding-box centre; subtracted from every position so the export is centred
        /// near the origin.
        /// </summary>
        Point3D normalizedPos;
        /// <summary>
        /// Runs the whole export for the items and library folder prepared by ExecuteCommand and
        /// returns 0 on every path. Each failure shows a message, logs where the code does so,
        /// disposes the package when it exists and unregisters the resolver before returning.
        /// </summary>
        public int Execute(params string[] parameters)
        {
            // Invariant culture makes numbers written by ToString and JSON use a dot decimal
            // separator, whatever the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Must precede the first JsonConvert use in this method.
            RegisterHandling();

            // Preprocessing: Initialize violated item count
            fragCount = 0;
            // modelMeta is recreated here because FindHiddenItemsRecursive writes into it and
            // ExportGeometry reads from it.
            modelItemCount = 0;
            modelMeta = new Dictionary<ModelItem, ModelMeta>();
            Stopwatch et = new Stopwatch();

            exportStatus = "OK";
            et.Start();
            // rootUnit is the metre factor of the document unit, used as the default per-item
            // unit.
            rootUnit = GetUnitScale(Autodesk.Navisworks.Api.Application.ActiveDocument.Units);
            // Clear section planes
            sectionPlanes = null;
            // A non-zero Z in the up vector is what marks a Z-up document here.
            NeedToInverseYZ = Autodesk.Navisworks.Api.Application.ActiveDocument.UpVector.Z != 0;
            // The forward sign is read from the front vector's Y in that case and from its Z
            // otherwise.
            forward = (float)(NeedToInverseYZ ? Autodesk.Navisworks.Api.Application.ActiveDocument.FrontVector.Y : Autodesk.Navisworks.Api.Application.ActiveDocument.FrontVector.Z);
            // Math.Sign reduces the value to -1, 0 or 1, so forward only flips a sign, or zeroes
            // it when the component is 0.
            forward = Math.Sign(forward);
            // Get section data
            GetSectionCutData(Autodesk.Navisworks.Api.Application.ActiveDocument);

            // Set normalizedPos
            normalizedPos = Autodesk.Navisworks.Api.Application.ActiveDocument.GetBoundingBox(true).Center;

            // Calculate the translation vector by subtracting the original translation from the normalized position
            originalUpVector = Autodesk.Navisworks.Api.Application.ActiveDocument.UpVector.Normalize(); // Y - GLTF
            // Each axis is normalized so the rows of transformMatrix carry no scale.
            originalForwardVector = Autodesk.Navisworks.Api.Application.ActiveDocument.FrontVector.Normalize(); // Z - GLTF
            originalRightVector = Autodesk.Navisworks.Api.Application.ActiveDocument.RightVector.Normalize(); // X - GLTF
            // Negating the centre makes the matrix translate the bounding-box centre to the origin
            // before rotating.
            Vector3D offset = normalizedPos.ToVector3D().Multiply(-1);

            // Initialize the transform matrix and its inverse for the current document (matrices are needed for complex animations, we cannot simply use the bounding box)
            transformMatrix = GetWelmeTorTransformationMatrix(originalUpVector, originalForwardVector, originalRightVector, offset);
            // The inverse is used in ConvertTransform to express fragment rotations in the
            // exported axes.
            inverseMatrix = GetInverseMatrix(transformMatrix);
            
            try
            {
                // Maps each item that owns geometry to the fragments drawn for it; filled below
                // after FindRequiredItems has fixed SelectedItems.
                visibleFrags = new Dictionary<ModelItem, List<InwOaFragment3>>();
                // Both timers are reset right before the loop they throttle.
                lastModelItemUpdate = DateTime.Now;
                // Iterate selected modelItems to find all hidden items
                FindRequiredItems();
                // Reset the update timer
                lastFragUpdate = DateTime.Now;
                // Iterate selected modelItems to find all hidden fragments
                foreach (ModelItem item in SelectedItems)
                {
                    // Skip the model item if it already has adequate visible fragments
                    if (visibleFrags.ContainsKey(item)) 
                        continue;
                    // Iterate the fragment path of the model item
                    foreach (InwOaFragment3 frag in ComApiBridge.ToInwOaPath(item).Fragments())
                    {
                        // A fragment path can lead to an item other than the one being iterated,
                        // so the fragment is keyed by the item its own path resolves to.
                        ModelItem hiddenItem = ComApiBridge.ToModelItem(frag.path);
                        // Record the fragment if it is visible and the model item is not spoilted
                        if (!hiddenItem.IsHidden && hiddenItem.HasGeometry && SelectedItems.Contains(hiddenItem))
                        {
                            // Only items that passed FindRequiredItems are kept, so
                            // section-excluded and hidden items get no fragments.
                            if (!visibleFrags.ContainsKey(hiddenItem))
                            {
                                visibleFrags[hiddenItem] = new List<InwOaFragment3>();
                            }
                            visibleFrags[hiddenItem].Add(frag);
                            fragCount++;
                            
                            // Sends the running count to the form only when the Seconds part of
                            // the elapsed time exceeds one, so the dialog thread is not flooded.
                            if((DateTime.Now - lastFragUpdate).Seconds > 1)
                            {
                                ExportingForm.AddFragment(fragCount);
                                lastFragUpdate = DateTime.Now;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while gathering items or fragments ends the export before the
                // package folder is created.
                MessageBox.Show("Initialization: " + e.Message + "\n" + e.StackTrace);
                et.Stop();
                SendExceptionLog(e, "CaughtException: Initialization error");

                // The disposal helpers only release this method's reference and run a garbage
                // collection.
                Dispose(visibleFrags);
                UnregisterHandling();
                return 0;
            }
            string genDir;
            string viewName, filename;
            Error ex;
            try
            {
                // A new Guid passed through Sha1Short.Encode gives each export its own subfolder
                // name inside the library.
                genDir = Path.Combine(LibraryToUse.FullName, Sha1Short.Encode(Guid.NewGuid().ToString()));
            }
            catch (Exception e)
            {
                exportStatus = "Failed: create directory error";
                MessageBox.Show(e.Message);

                Dispose(visibleFrags);
                SendExceptionLog(e, "CaughtException: Create directory error");
                et.Stop();
                UnregisterHandling();
                return 0;
            }
            // The saved viewpoint name, if any, is appended in brackets; a project "Site" with
            // view "North" becomes "Site [North]".
            viewName = GetActiveViewName();
            filename = GetProjectName() + (string.IsNullOrEmpty(viewName) ? "" : (" [" + viewName + "]"));
            // The version label is the runtime major version plus a fixed offset, passed as text
            // to NewNaviswork.
            string nvsVersion = (Autodesk.Navisworks.Api.Application.Version.RuntimeMajor + 2003).ToString();
            // NewNaviswork reports failure through the returned Error and gives the package
            // through the out parameter.
            ex = WelmeTor.Format.WelmeTor.NewNaviswork(nvsVersion, filename, new DirectoryInfo(genDir), out welmetor);
            // A non-null error means the package was not created, so nothing further can be
            // written.
            if (ex != null)
            {
                exportStatus = "Failed: create welmetor file error";
                MessageBox.Show("Create WelmeTor Failed: " + ex.Message);

                Dispose(visibleFrags);
                UnregisterHandling();
                et.Stop();
                return 0;
            }
            try
            {
                ExportGeometry();
            }
            catch (Exception e)
            {
                exportStatus = "Failed: exporte geometry error";
                MessageBox.Show("Export Geometry: " + e.Message);
                SendExceptionLog(e, "CaughtException: Export geometry error");
            }

            // ExportGeometry has finished here, so the collected fragments and per-item meshes are
            // no longer needed.
            Dispose(invalidMeshes);
            Dispose(visibleFrags);
            Dispose(exportedMesh);
            // Statuses that begin with "Failed" stop the export; "Warning" statuses fall through
            // and the export continues.
            if (exportStatus.Length > 2 && exportStatus.Substring(0, 6) == "Failed")
            {
                MessageBox.Show("Convert Failed: " + exportStatus);
                et.Stop();

                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            // An abort from the progress form disposes and also destroys the partially created
            // package.
            if (exportStatus == "Aborted")
            {
                et.Stop();

                welmetor.Dispose();
                welmetor.Destroy();
                UnregisterHandling();
                return 0;
            }
            try
            {
                // CreateNew makes the write fail rather than overwrite an existing geometry.vrc in
                // the folder.
                using (System.IO.FileStream fp = new System.IO.FileStream(Path.Combine(genDir, "geometry.vrc"), FileMode.CreateNew))
                using (BinaryWriter fs = new BinaryWriter(fp))
                {
                    // currentDocument holds every mesh with its instances built in ExportGeometry.
                    currentDocument.WriteData(fs, false);
                    fp.Close();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                exportStatus = "Failed: write geometry error";
                MessageBox.Show("Write Geometry Failed: " + e.Message);
                SendExceptionLog(e, "CaughtException: Write geometry error");
                et.Stop();

                welmetor.Dispose();
                currentDocument = null;
                UnregisterHandling();
                return 0;
            }

            // Metadata, layers, viewports, materials and properties are added inside this
            // transaction, which Commit finishes below.
            welmetor.BeginTransaction();

            try
            {
                // Both matrices are stored so that consumers can map between document coordinates
                // and exported coordinates.
                welmetor.AddMeta("TransformMatrix", JsonConvert.SerializeObject(transformMatrix));
                welmetor.AddMeta("InverseMatrix", JsonConvert.SerializeObject(inverseMatrix));
            }
            catch (Exception e)
            {
                
                exportStatus = "Failed: get transform matrix error";
                MessageBox.Show("Get transform matrix fail: " + e.Message);
                SendExceptionLog(e, "CaughtException: Get transform matrix error");
                et.Stop();
                currentDocument = null;
                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            try
            {
                // The document unit factor is stored as a double alongside the layers collected in
                // ExportGeometry.
                welmetor.AddMeta("ModelUnit", (double)rootUnit);

                // Each layer carries the (mesh index, instance index) pairs recorded in
                // ExportGeometry.
                foreach (Layer l in layers.Values)
                {
                    welmetor.AddLayer(l);
                }
            }
            catch (Exception ex2)
            {
                exportStatus = "Failed: generate layer error";
                MessageBox.Show("Generate Layer Failed: " + ex2.Message);
                SendExceptionLog(ex2, "CaughtException: Generate layer error");
                et.Stop();
                currentDocument = null;

                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            try
            {
                // Export all viewport (sectionboxes are abandoned)
                ExportViewport(welmetor);
            }
            catch (Exception ex2)
            {
                // Viewport failures are only reported; the export carries on without them.
                MessageBox.Show("Generate viewport Failed: " + ex2.Message);
            }
            // The geometry has already been written, so the document reference is dropped before
            // the material step.
            currentDocument = null;
            try
            {
                // Material id 0 is the default used for faces whose appearance could not be read.
                Material defaultMat = new Material() { Id = 0, Source = new Source() { Type = Source.Types.Navisworks, Version = "2020" } };
                welmetor.AddMaterial(defaultMat);
                // Each distinct appearance becomes a material with its assigned id and the
                // package's source.
                List<Material> nonDefaultMaterials = appearances.Select(x => {
                    Material mat = ConvertMaterial(x.Key, x.Value);
                    mat.Source = welmetor.Manifest.Source;
                    mat.GetStandardData(mat.Id);
                    return mat;
                }).ToList();
                // Faces reference these ids through FacesByMaterial, so the ids here must match
                // those from GetMaterialId.
                welmetor.AddMaterials(nonDefaultMaterials);
            }
            catch (Exception e)
            {
                exportStatus = "Failed: export material error";
                MessageBox.Show("Export material Failed: " + e.Message);
                SendExceptionLog(e, "CaughtException: Export material error");
                et.Stop();

                Dispose(appearances);
                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            try
            {
                // Properties hold one entry per exported instance, keyed by the instance id from
                // ExportGeometry.
                welmetor.AddProperties(_properties);
            }
            catch (Exception e)
            {
                exportStatus = "Failed: export properties error";
                MessageBox.Show("Export properties Failed: " + e.Message);
                et.Stop();
                SendExceptionLog(e, "CaughtException: Export properties error");
                Dispose(appearances);
                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            // The appearance map is released on success as well as on the failure paths above.
            Dispose(appearances);
            try
            {
                // Commit finishes the transaction started above before the package is closed.
                welmetor.Commit();
                welmetor.Close();
            }
            catch (Exception e)
            {
                exportStatus = "Failed: write data error";
                MessageBox.Show("Write data Failed: " + e.Message);
                et.Stop();
                SendExceptionLog(e, "CaughtException: Write data error");

                welmetor.Dispose();
                UnregisterHandling();
                return 0;
            }
            et.Stop();

            try
            {
                // The usage record carries elapsed seconds, the project name and package size in
                // MB; any error from it is ignored.
                Utilizations.Write( Utilizations.SourceType.Navisworks, (int)(et.ElapsedMilliseconds / 1000), "[Navisworks] " + GetProjectName(), (int)Math.Round(welmetor.SizeOnDiskMB()));
            }catch {}

            // Launch WelmeTor
            try
            {
                // The launcher path is taken from Registry.LauncherPath first and from a
                // LocalMachine registry key only when that is empty.
                string launcherPath = WelmeTor.Format.Registry.LauncherPath;
                if (String.IsNullOrEmpty(launcherPath))
                {
                    // Fall back to the legacy registry key
                    RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WelmeTor", RegistryRights.ReadKey);
                    // OpenSubKey returns null when the key is absent, which leaves launcherPath
                    // null.
                    if (localKey != null)
                    {
                        launcherPath = (String)localKey.GetValue("LauncherPath");
                    }
                }
                // Without a path the user is told to start the viewer by hand; the export itself
                // has already succeeded.
                if (launcherPath == null)
                {
                    MessageBox.Show("Unable to find welmetor, please start WelmeTor Manually");
                    UnregisterHandling();
                    return 0;
                }
                // The launcher runs with its own installation folder as working directory.
                DirectoryInfo installationDir = new FileInfo(launcherPath).Directory;
                Process.Start(new ProcessStartInfo(launcherPath) { WorkingDirectory = installationDir.FullName });
            }
            catch
            {
                MessageBox.Show("Unable to find welmetor, please start WelmeTor Manually");
            }
            // Successful path: the resolver is unregistered here, after the launcher has been
            // started or reported missing.
            UnregisterHandling();
            return 0;
        }
        /// <summary>
        /// Clears the local parameter and forces a garbage collection.
        /// </summary>
        private void Dispose<T>(IEnumerable<T> input)
        {
            input = null;
            GC.Collect();
        }
        /// <summary>
        /// Get the section plane data from ActiveView.GetClippingPlanes()
        /// </summary>
        /// <param name="activeDoc"></param>
        private void GetSectionCutData(Autodesk.Navisworks.Api.Document activeDoc)
        {
            // The active view returns its clipping planes as JSON text, which is deserialized into
            // SectionCutData.
            string clippingPlanes = activeDoc.ActiveView.GetClippingPlanes();
            try
            {
                // On a parse error the message is shown and sectionPlanes stays null, so no item
                // is excluded by sections.
                sectionPlanes = GetPlanes(JsonConvert.DeserializeObject<SectionCutData>(clippingPlanes));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Convert SectionCutData to VRCSectioning
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private List<Geometry.Plane> ConvertToVRCSectioning(SectionCutData section)
        {
            // Turns every enabled plane into an exported plane: the normal is negated and rotated,
            // and the point at normal × distance is moved with offset and scale.
            return GetPlanes(section).Select(x =>
            {
                // Convert Normal to Vector 3D
                Vector3D normal = new Vector3D(-x.Normal[0], -x.Normal[1], -x.Normal[2]);

                // Scale the normalized vector by its distance
                Point3D planePosition = new Point3D(
                    x.Normal[0] * x.Distance,
                    x.Normal[1] * x.Distance,
                    x.Normal[2] * x.Distance
                );
                // GetTransformedPosition scales with currentUnit as it stands when this runs.
                return new Geometry.Plane(GetRotatedDirection(normal), GetTransformedPosition(planePosition, true, true));
            }).ToList();
        }

        /// <summary>
        /// Get section plane data from list of Plane
        /// </summary>
        /// <param name="nwsPlanes"></param>
        /// <returns></returns>
        private List<Geometry.Plane> ConvertToVRCSectioning(List<Plane> nwsPlanes)
        {
            // Null or empty input gives null, which ExportViewport reads as "no default section".
            if (nwsPlanes == null || nwsPlanes.Count== 0)
            {
                return null;
            }
            // Same conversion as the SectionCutData overload, for planes that are already
            // collected; the stored normal is negated while the point normal × distance keeps the
            // original sign.
            return nwsPlanes.Select(x =>
            {
                // Convert Normal to Vector 3D
                Vector3D normal = new Vector3D(-x.Normal[0], -x.Normal[1], -x.Normal[2]);

                // Scale the normalized vector by its distance
                Point3D planePosition = new Point3D(
                    x.Normal[0] * x.Distance,
                    x.Normal[1] * x.Distance,
                    x.Normal[2] * x.Distance
                );
                return new Geometry.Plane(GetRotatedDirection(normal), GetTransformedPosition(planePosition, true, true));
            }).ToList(); 
        }

        /// <summary>
        /// Get list of enabled planes from section cut data
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private List<Plane> GetPlanes(SectionCutData section)
        {
            // Returns an empty list, never null, when sectioning is off or absent.
            List<Plane> planes = new List<Plane>();
            // A disabled section ignores both its planes and its oriented box.
            if (section == null || !section.Enabled)
            {
                return planes;
            }
            if (section.Planes != null && section.Planes.Count > 0)
            {
                // Only enabled planes count; when none of the planes is enabled the oriented box,
                // if present, is used instead.
                if(section.Planes.Any(x => x.Enabled))
                {
                    planes = section.Planes.Where(x => x.Enabled).ToList();
                    return planes;
                }
            }
            if (section.OrientedBox != null)
            {
                // The oriented box is turned into its bounding planes through AsPlanes.
                planes = section.OrientedBox.AsPlanes;
            }
            return planes;
        }

        /// <summary>
        /// Check if a modelitem is outside section cut
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool ExcludedBySectionCut(ModelItem item)
        {
            // Items without geometry, and all items when no section planes are set, are never
            // excluded.
            if (!item.HasGeometry || sectionPlanes == null || sectionPlanes.Count == 0)
            {
                return false;
            }
            // The test uses the item's axis-aligned bounding box in document coordinates, not its
            // triangles.
            BoundingBox3D bbx = item.BoundingBox();
            if (bbx == null)
            {
                return false;
            }
            // All eight corners are tested, so an item is kept as long as any corner reaches the
            // inner side of every plane.
            Geometry.Vector3[] points = GetAllPointsOfBoundingBox(bbx);
            foreach ( Plane p in sectionPlanes)
            {
                // Planes are in raw document coordinates here, so no axis matrix or unit factor is
                // applied.
                Geometry.Vector3 normal = new Geometry.Vector3((float)p.Normal[0], (float)p.Normal[1], (float)p.Normal[2]);
                // The point normal × distance lies on the plane and serves as its reference point.
                Geometry.Vector3 planepos = new Geometry.Vector3(normal.X * (float)p.Distance, normal.Y * (float)p.Distance, normal.Z * (float)p.Distance);
                // If all points are outside section cut planes, this model is excluded
                bool ex = true;
                // A corner counts as outside when (planepos − point)·normal > 0, i.e. point·normal
                // < distance. With normal (0,0,1) and distance 5, a box spanning z 1..3 gives 2 >
                // 0 at every corner and is excluded, while a box spanning z 6..8 is kept.
                foreach (Geometry.Vector3 point in points)
                {
                    ex &= (Geometry.Vector3.Dot((planepos - point), normal) > 0);
                }
                // One plane that has all eight corners outside is enough to exclude the item.
                if (ex) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Convert a boundingbox to 8 points
        /// </summary>
        /// <param name="bbx"></param>
        /// <returns></returns>
        private Geometry.Vector3[] GetAllPointsOfBoundingBox(BoundingBox3D bbx)
        {
            // Enumerates every min/max combination of X, Y and Z, giving the eight corners of the
            // box.
            Geometry.Vector3[] points = new Geometry.Vector3[8];
            Point3D min = bbx.Min;
            Point3D max = bbx.Max;
            points[0] = new Geometry.Vector3((float)min.X, (float)min.Y, (float)min.Z);
            points[1] = new Geometry.Vector3((float)min.X, (float)min.Y, (float)max.Z);
            points[2] = new Geometry.Vector3((float)max.X, (float)min.Y, (float)min.Z);
            points[3] = new Geometry.Vector3((float)max.X, (float)min.Y, (float)max.Z);
            points[4] = new Geometry.Vector3((float)max.X, (float)max.Y, (float)max.Z);
            points[5] = new Geometry.Vector3((float)min.X, (float)max.Y, (float)max.Z);
            points[6] = new Geometry.Vector3((float)max.X, (float)max.Y, (float)min.Z);
            points[7] = new Geometry.Vector3((float)min.X, (float)max.Y, (float)min.Z);


            return points;
        }

        /// <summary>
        /// Filled in Execute and read in ExportGeometry; items appear in the order their fragments
        /// were first met.
        /// </summary>
        private Dictionary<Autodesk.Navisworks.Api.ModelItem, List<Autodesk.Navisworks.Api.Interop.ComApi.InwOaFragment3>> visibleFrags;
        /// <summary>
        /// Per-item name, resource id, unit, layer, category and parameters inherited down the tree
        /// by FindHiddenItemsRecursive.
        /// </summary>
        private Dictionary<Autodesk.Navisworks.Api.ModelItem, ModelMeta> modelMeta;

        /// <summary>
        /// Callback from GenerateSimplePrimitives for each triangle of the current fragment; adds
        /// the three vertices to currentMesh unless an equal key is already mapped, and appends a
        /// face under currentMatId.
        /// </summary>
        public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
        {
            try
            {
                int v1Index, v2Index, v3Index;
                v1Index = 0; v2Index = 0; v3Index = 0;
                Vertex vertex1 = ConvertVertex(v1);
                Vertex vertex2 = ConvertVertex(v2);
                Vertex vertex3 = ConvertVertex(v3);

                // Keys are built from the converted vertices, so two vertices match only after
                // transform and unit scaling.
                VertKey vkey1 = new VertKey(vertex1);
                VertKey vkey2 = new VertKey(vertex2);
                VertKey vkey3 = new VertKey(vertex3);

                // A new vertex gets the map's count as index, which equals its position in
                // currentMesh.Vertices as long as both are cleared together; the first three new
                // vertices of a mesh get 0, 1 and 2.
                if (!VertIndexMap.TryGetValue(vkey1, out v1Index))
                {
                    VertIndexMap.Add(vkey1, VertIndexMap.Count);
                    currentMesh.Vertices.Add(vertex1);
                    v1Index = VertIndexMap.Count - 1;
                }
                if (!VertIndexMap.TryGetValue(vkey2, out v2Index))
                {
                    VertIndexMap.Add(vkey2, VertIndexMap.Count);
                    currentMesh.Vertices.Add(vertex2);
                    v2Index = VertIndexMap.Count - 1;
                }
                if (!VertIndexMap.TryGetValue(vkey3, out v3Index))
                {
                    VertIndexMap.Add(vkey3, VertIndexMap.Count);
                    currentMesh.Vertices.Add(vertex3);
                    v3Index = VertIndexMap.Count - 1;
                }
                // The face lists vertices 1, 3, 2, which reverses the winding order given by the
                // callback.
                Face f = new Face(v1Index, v3Index, v2Index);
                // The material's face list is created on first use; list 0 already exists for
                // every new mesh.
                if (!currentMesh.FacesByMaterial.ContainsKey(currentMatId))
                    currentMesh.FacesByMaterial[currentMatId] = new List<Face>();
                currentMesh.FacesByMaterial[currentMatId].Add(f);
            }
            catch (Exception e)
            {
                // A failing triangle is dropped with a warning status; the rest of the fragment
                // continues.
                exportStatus = "Warning: Some faces are not exported correctly";
                MessageBox.Show("Face Generation: " + e.Message);
            }
        }

        /// <summary>
        /// Lines, points and snap points produce no geometry; only triangles reach the exported
        /// mesh.
        /// </summary>
        public void Line(InwSimpleVertex v1, InwSimpleVertex v2)
        {

        }

        public void Point(InwSimpleVertex v1)
        {

        }

        public void SnapPoint(InwSimpleVertex v1)
        {

        }

        /// <summary>
        /// An empty document title becomes "Untitled".
        /// </summary>
        string GetProjectName()
        {
            string ProjectName = Autodesk.Navisworks.Api.Application.ActiveDocument.Title;
            if (string.IsNullOrEmpty(ProjectName))
            {
                ProjectName = "Untitled";
            }
            return ProjectName;
        }

        /// <summary>
        /// Returns "" when no saved viewpoint is current or when reading it throws.
        /// </summary>
        string GetActiveViewName()
        {
            string viewName = "";
            try
            {
                // Uses the current saved viewpoint rather than the live view.
                SavedItem saved = Autodesk.Navisworks.Api.Application.ActiveDocument.SavedViewpoints.CurrentSavedViewpoint;
                if (saved == null) { return viewName; }
                viewName = saved.DisplayName;
                if (string.IsNullOrEmpty(viewName)) { viewName = ""; }
            }
            catch {}
            return viewName;
        }

        /// <summary>
        /// Find all hidden fragment record item into SelectedItems
        /// </summary>
        private ModelItemCollection SelectedItems;
        /// <summary>
        /// Rebuilds SelectedItems from the chosen roots, recording each accepted item's metadata in
        /// modelMeta.
        /// </summary>
        private void FindRequiredItems()
        {
            // SelectedItems is recreated on every export, so items from an earlier run never leak
            // in.
            SelectedItems = new ModelItemCollection();
            // Iterate from each selected root - modelItems
            foreach (ModelItem item in SelectedModels)
            {
                // Hidden roots and roots whose class display name is "Rooms" are skipped together
                // with their whole subtree.
                if (item.IsHidden || item.ClassDisplayName == "Rooms")
                {
                    continue;
                }
                // Root metadata starts on layer "Default" with the document unit and no name, id,
                // category or parameters.
                ModelMeta meta = new ModelMeta()
                {
                    Name = "",
                    ResourceId = "",
                    Unit = rootUnit,
                    Layer = "Default",
                    Category = "",
                    Parameters = null
                };

                FindHiddenItemsRecursive(item, meta);
            }
        }

        /// <summary>
        /// Walks the tree depth first, passing a copy of the parent's metadata down and updating it
        /// from each item; the walk stops at the first item with geometry that the section planes
        /// keep, and records that item.
        /// </summary>
        private void FindHiddenItemsRecursive(ModelItem mItem, ModelMeta parentMeta)
        {
            // Counted before the hidden check, so hidden items are included in modelItemCount.
            modelItemCount++;

            //Skip when the item is hidden
            if (mItem.IsHidden || mItem.ClassDisplayName == "Rooms")
            {
                return;
            }
            // Copying the parent's metadata keeps changes on this branch from reaching siblings;
            // Parameters is shared until a composite or insert replaces it.
            ModelMeta meta = new ModelMeta()
            {
                Name = parentMeta.Name,
                ResourceId = parentMeta.ResourceId,
                Unit = parentMeta.Unit,
                Layer = parentMeta.Layer,
                Category = parentMeta.Category,
                Parameters = parentMeta.Parameters
            };
            // Items with a blank display name leave the inherited name, layer and category
            // unchanged.
            string name = mItem.DisplayName.Trim();
            if (!string.IsNullOrEmpty(name))
            {
                // The name is taken here only while no resource id or no name has been inherited.
                if (string.IsNullOrEmpty(meta.ResourceId) || string.IsNullOrEmpty(meta.Name))
                {
                    meta.Name = name;
                }
                // An item belonging to a model prefixes its name to the inherited layer: name "A"
                // under layer "Default" gives "A - Default".
                if (mItem.Model != null)
                {
                    meta.Layer = name + " - " + parentMeta.Layer;
                }

                // A layer item replaces the composed layer with its own name.
                if (mItem.IsLayer)
                {
                    meta.Layer = name;
                }

                // A direct child of a layer sets the category for everything below it.
                if (mItem.Parent != null && mItem.Parent.IsLayer)
                {
                    meta.Category = name;
                }
            }
            // Items with a valid instance Guid become the resource id and also replace the name,
            // with "" for a blank name.
            string resourceId = mItem.InstanceGuid.ToString().Trim();
            if (IsValidResourceId(resourceId))
            {
                meta.ResourceId = resourceId;
                if (!string.IsNullOrEmpty(name))
                {
                    meta.Name = name;
                }
                else
                {
                    meta.Name = "";
                }
            }
            // Composite and insert items start a new parameter set built from the parent's and add
            // their own property categories.
            if (mItem.IsComposite || mItem.IsInsert)
            {
                meta.Parameters = new Parameters(parentMeta.Parameters);
                ExportPropertyParameters(meta.Parameters, mItem.PropertyCategories);
            }
            // An item with geometry that the section planes exclude is not recorded, and the walk
            // continues into its children.
            if (mItem.HasGeometry && !ExcludedBySectionCut(mItem))
            {
                modelMeta[mItem] = meta;
                SelectedItems.Add(mItem);
                visitedModelItemCount++;
                // Same one-second throttling as the fragment counter in Execute.
                if((DateTime.Now - lastModelItemUpdate).Seconds > 1)
                {
                    ExportingForm.AddModelItem(visitedModelItemCount);
                    lastModelItemUpdate = DateTime.Now;
                }
                return;
            }

            // Items without geometry pass their metadata to their children.
            foreach (ModelItem item in mItem.Children)
            {
                FindHiddenItemsRecursive(item, meta);
            }
        }

        /// <summary>
        /// DFSViewpoint (called for each saved viewpoint) receives the package directly; the
        /// section planes are added afterwards as one metadata entry.
        /// </summary>
        private void ExportViewport(WelmeTor.Format.WelmeTor welmetor)
        {
            foreach (var item in Autodesk.Navisworks.Api.Application.ActiveDocument.SavedViewpoints.Value)
            {
                DFSViewpoint(item, welmetor);
            }
            // Converted with the current transform matrix and unit so the planes match the
            // exported geometry's axes.
            List<Geometry.Plane> convertedPlanes = ConvertToVRCSectioning(sectionPlanes);
            if (convertedPlanes == null)
            {
                return;
            }
            welmetor.AddMeta("Default Section", JsonConvert.SerializeObject(convertedPlanes));
        }


        /// <summary>
        /// Records one property entry per exported instance, starting from the inherited parameters
        /// and adding the item's own categories.
        /// </summary>
        private void ExportProperties(PropertyCategoryCollection pcats, int Id, string resourceId, string modelName, string modelCate, Parameters passedParameters)
        {
            // Id is the instance id from ExportGeometry, which links the properties to a mesh
            // instance.
            Property property = new Property(passedParameters) { Category = modelCate, Name = modelName, Id = Id, ResourceId = resourceId, SourceType = "Navisworks" };
            ExportPropertyParameters(property.Parameters, pcats);
            string elementId = null;
            // An "Element ID" parameter with a "Value" field overrides the resource id from the
            // metadata.
            property.Parameters.TryGetParameter("Element ID", "Value", out elementId);
            if (!string.IsNullOrEmpty(elementId))
            {
                property.ResourceId = elementId;
            }
            // Lazily created if ExportGeometry has not already initialised the list.
            if (_properties == null)
            {
                _properties = new List<Property>();
            }
            _properties.Add(property);
        }

        /// <summary>
        /// Copies each property as a (category, name, value) parameter, leaving out most material
        /// categories.
        /// </summary>
        void ExportPropertyParameters(Parameters parameters, PropertyCategoryCollection pcats)
        {
            foreach (PropertyCategory pcat in pcats)
            {
                string lc = pcat.DisplayName.ToLower();
                // A category is skipped when its lower-cased name contains "material" but not
                // "id"; "Material" is skipped, while "Material ID" and "Solid Material" (which
                // contains "id" in "solid") are kept.
                if (lc.Contains("material") && !lc.Contains("id"))
                {
                    continue;
                }
                foreach (DataProperty prop in pcat.Properties)
                {
                    parameters.AddParameter(pcat.DisplayName, prop.DisplayName, ExtractValue(prop.Value));
                }
            }
        }

        /// <summary>
        /// Turns a variant into trimmed text; None and unhandled types give "".
        /// </summary>
        private string ExtractValue(VariantData data)
        {
            // Numbers are formatted with the thread culture, which Execute set to invariant.
            switch (data.DataType)
            {
                case VariantDataType.None:
                    return "";
                case VariantDataType.Double:
                    return data.ToDouble().ToString().Trim();
                case VariantDataType.Int32:
                    return data.ToInt32().ToString().Trim();
                case VariantDataType.Boolean:
                    return data.ToBoolean().ToString().Trim();
                case VariantDataType.DisplayString:
                    return data.ToDisplayString().Trim();
                case VariantDataType.DateTime:
                    return data.ToDateTime().ToString().Trim();
                case VariantDataType.DoubleLength:
                    return data.ToDoubleLength().ToString().Trim();
                case VariantDataType.DoubleAngle:
                    // Angles are given a " rad" suffix.
                    return data.ToDoubleAngle().ToString().Trim() + " rad";
                case VariantDataType.NamedConstant:
                    return data.ToNamedConstant().Name.Trim();
                case VariantDataType.IdentifierString:
                    return data.ToIdentifierString().Trim();
                case VariantDataType.DoubleArea:
                    return data.ToDoubleArea().ToString().Trim();
                case VariantDataType.DoubleVolume:
                    return data.ToDoubleVolume().ToString().Trim(); 
                case VariantDataType.Point3D:
                    // Y and Z are swapped for 3D points, matching a Y-up output.
                    return new Geometry.Vector3((float)data.ToPoint3D().X, (float)data.ToPoint3D().Z, (float)data.ToPoint3D().Y).ToString().Trim();
                case VariantDataType.Point2D:
                    return new Geometry.Vector2((float)data.ToPoint2D().X, (float)data.ToPoint2D().Y).ToString().Trim();
                default:
                    return "";
            }
        }

        /// <summary>
        /// A null, empty or all-zero Guid string is rejected, so only real instance Guids become
        /// resource ids.
        /// </summary>
        private bool IsValidResourceId(string resourceId)
        {
            if (string.IsNullOrEmpty(resourceId) || resourceId == "00000000-0000-0000-0000-000000000000")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Climbs while the parent exists, is not a layer and the current item has a name, then
        /// returns the trimmed name where it stops, or "Default" if that name is empty.
        /// </summary>
        private string GetCategory(ModelItem parent)
        {
            // The recursion ends at a direct child of a layer or at the root, so the result is the
            // highest named ancestor below a layer.
            if (parent.Parent != null && !parent.Parent.IsLayer && !string.IsNullOrEmpty(parent.DisplayName))
            {
                return GetCategory(parent.Parent);
            }
            if (parent != null && !string.IsNullOrEmpty(parent.DisplayName))
            {
                return parent.DisplayName.Trim();
            }
            return "Default";
        }

        /// <summary>
        /// Walks up from the given item to the first non-layer ancestor with a valid instance Guid,
        /// returning that Guid and its name ("None" when blank); reaching a layer or the root gives
        /// "-1" and "".
        /// </summary>
        private void GetValidNameAndResourceId(ModelItem parent, out string resourceId, out string name)
        {
            string pinstanceGuid = parent.InstanceGuid.ToString().Trim();
            string pname = parent.DisplayName.Trim();
            // Layers are never used as the source of an id.
            if (parent != null && !parent.IsLayer)
            {
                if (IsValidResourceId(pinstanceGuid))
                {
                    resourceId = pinstanceGuid;
                    name = "None";
                    if (!string.IsNullOrEmpty(pname))
                    {
                        name = pname;
                    }
                    return;
                }
                if (parent.Parent != null && !parent.Parent.IsLayer)
                {
                    GetValidNameAndResourceId(parent.Parent, out resourceId, out name);
                    return;
                }

            }
            // Fallback values when no ancestor below a layer carries a valid Guid.
            resourceId = "-1";
            name = "";
            return;
        }

        /// <summary>
        /// Builds one mesh per distinct geometry and one instance per visible item: items that
        /// share an already exported instance reuse its mesh, and multi-fragment items are merged
        /// into the space of their first fragment. It also fills layers, materials and properties,
        /// and returns early on abort.
        /// </summary>
        private void ExportGeometry()
        {
            // All shared export state is reset here, because Triangle and the steps after this
            // method read it.
            exportedMesh = new Dictionary<ModelItem, Mesh>();
            appearances = new Dictionary<MatWrapper, int>();
            _properties = new List<Property>();
            VertIndexMap = new Dictionary<VertKey, int>();
            invalidMeshes = new ModelItemCollection();
            layers = new Dictionary<string, Layer>();
            currentDocument = new Geometry.Document();

            // Maps each exported mesh to its index in currentDocument.Meshes; layers refer to
            // meshes by that index.
            Dictionary<Mesh, int> instanceMap = new Dictionary<Mesh, int>();

            int modelInstanceId = 0;

            string nameForFile;
            string resourceIdForFile;
            Parameters parametersForFile = null;

            processedFragCount = 0;
            // Iterates items in the order fragments were collected in Execute.
            foreach (KeyValuePair<ModelItem, List<InwOaFragment3>> pair in visibleFrags)
            {
                // solution to avoid initial violated fragments
                if (invalidMeshes.Count > 0 && invalidMeshes.Contains(pair.Key))
                {
                    // Skipped items still advance the progress so the bar reaches the total.
                    processedFragCount += pair.Value.Count;
                    // Above 1000 fragments the bar only updates when the count is a multiple of
                    // fragCount/1000; with 25000 fragments it updates at 25, 50, 75 and so on.
                    if (fragCount > 1000 && processedFragCount % (fragCount / 1000) != 0)
                        continue;
                    ExportingForm.SetProgress((double)processedFragCount / (double)fragCount);
                    continue;
                }
                // If any instance of this item already has an exported mesh, that mesh is reused
                // and no primitives are generated for this item.
                bool isBase = GetBaseMesh(pair.Key, out currentMesh);

                // A new mesh needs an empty vertex map so indices start at 0 again, and face list
                // 0 ready for default-material faces.
                if (!isBase)
                {
                    currentMesh = new Mesh();
                    VertIndexMap.Clear();
                    currentMesh.FacesByMaterial[0] = new List<Face>();
                }

                bool hasGeometry = true;

                // The per-item fragment transforms are reset so nothing carries over from the
                // previous item.
                firstFrag = true;
                firstFragTransform = Transform.Identity;
                inverseFirstFragTransfrom = Transform.Identity;
                otherFragTransform = Transform.Identity;
                try
                {
                    // A missing modelMeta entry throws, which falls back to empty name and id,
                    // layer "Default" and the document unit.
                    ModelMeta meta = modelMeta[pair.Key];
                    currentUnit = meta.Unit;
                    currentLayer = meta.Layer;
                    currentMesh.Category = meta.Category;

                    parametersForFile = meta.Parameters;
                    nameForFile = meta.Name;
                    resourceIdForFile = meta.ResourceId;
                }
                catch
                {
                    // Missing metadata only downgrades the status to a warning.
                    exportStatus = "Warning: ModelMeta not correct";
                    resourceIdForFile = "";
                    nameForFile = "";
                    parametersForFile = null;
                    currentLayer = "Default";
                    currentUnit = rootUnit;
                    currentMesh.Category = "";
                }

                // Each iteration checks for an abort from the progress form before doing work.
                foreach (InwOaFragment3 frag in pair.Value)
                {
                    // Abort is raised through the form's DialogResult; Execute then destroys the
                    // package.
                    if (ExportingForm.DialogResult == DialogResult.Abort)
                    {
                        exportStatus = "Aborted";
                        return;
                    }
                    // Base meshes already hold the geometry, so only their transform is read
                    // below.
                    if (!isBase)
                    {
                        // The transform of later fragments is read before tessellation so
                        // ConvertVertex can move their vertices into the first fragment's space.
                        if (!firstFrag)
                        {
                            otherFragTransform = ConvertTransform(frag);
                        }
                        // The material id must be set before GenerateSimplePrimitives, because
                        // Triangle files each face under currentMatId.
                        currentMatId = GetMaterialId(frag);
                        // Triggers the Triangle callbacks for this fragment; this object is the
                        // callback receiver.
                        frag.GenerateSimplePrimitives(frag.VertexProps, this);
                    }
                    // The first fragment's transform is read after its own tessellation, so its
                    // vertices stay in local space and only later fragments are converted.
                    if (firstFrag)
                    {
                        // This transform becomes the instance transform, and its inverse maps
                        // later fragments back into the first fragment's space.
                        firstFragTransform = (ConvertTransform(frag));
                        inverseFirstFragTransfrom = InverseTransform(firstFragTransform);
                        firstFrag = false;
                    }

                    // Same throttled progress update as for skipped items.
                    processedFragCount++;
                    if (fragCount > 1000 && processedFragCount % (fragCount / 1000) != 0)
                        continue;
                    ExportingForm.SetProgress((double)processedFragCount / (double)fragCount);
                }
                //Mesh size change
                hasGeometry = currentMesh.Vertices.Count != 0;

                // hasGeometry is computed just above from the vertex count of the mesh.
                try
                {
                    //no geometry and first time
                    if (!isBase && !hasGeometry)
                    {
                        // A new mesh with no vertices marks every instance of the item as invalid,
                        // so those instances are skipped later instead of being tessellated again.
                        foreach (var instance in pair.Key.Instances)
                        {
                            invalidMeshes.Add(instance);
                        }
                        continue;
                    }

                    // Instance ids start at 1 and increase once per exported instance; the same id
                    // is used for the item's properties.
                    modelInstanceId++;
                    // Each item adds one instance carrying its first fragment's transform,
                    // including items that reuse a base mesh.
                    currentMesh.Instances.Add(new MeshInstance(modelInstanceId, firstFragTransform));
                    ExportingForm.AddInstance();
                    // Only new meshes are added to the document and recorded, so a reused mesh
                    // keeps its original index.
                    if (!isBase)
                    {
                        // The index is taken before Add, so it equals the mesh's position in
                        // Meshes.
                        instanceMap[currentMesh] = currentDocument.Meshes.Count;
                        currentDocument.Meshes.Add(currentMesh);
                        ExportingForm.AddMesh();
                        // Meshes still without a category get one from the nearest named ancestor
                        // below a layer.
                        if (string.IsNullOrEmpty(currentMesh.Category))
                        {
                            currentMesh.Category = GetCategory(pair.Key.Parent);
                        }
                        // Recording the mesh under this item lets later instances of it find the
                        // mesh in GetBaseMesh.
                        exportedMesh[pair.Key] = currentMesh;
                    }
                    // Layers are created on first use under their composed name and marked with
                    // true.
                    if (!layers.ContainsKey(currentLayer))
                    {
                        layers[currentLayer] = new Layer(currentLayer, true);
                    }
                    // The new instance is the last one in the mesh's list, hence Count - 1.
                    layers[currentLayer].AddMeshInstance(instanceMap[currentMesh], currentMesh.Instances.Count - 1);
                    // Only the user-filtered property categories of the item are exported.
                    ExportProperties(pair.Key.GetUserFilteredPropertyCategories(), modelInstanceId, resourceIdForFile, nameForFile, currentMesh.Category, parametersForFile);
                }
                catch (Exception e)
                {
                    exportStatus = "Warning: Some fragments are not exported correctly";
                    MessageBox.Show("Fragment Process: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Converts a tessellated vertex into the exported vertex format; on error the partly
        /// filled vertex is still returned after a warning message.
        /// </summary>
        Vertex ConvertVertex(InwSimpleVertex v)
        {
            Vertex vertex = new Vertex();
            try
            {
                // The arrays are read with indices 1 to 3 for coordinates and normals and 1 to 2
                // for UVs.
                Array coord = (Array)v.coord;
                Array normal = (Array)v.normal;
                Array uv = (Array)v.tex_coord;

                // Create the coord points
                Point3D p = new Point3D((float)coord.GetValue(1), (float)coord.GetValue(2), (float)coord.GetValue(3));
                // Export the versts
                vertex.Position = GetTransformedPosition(p, true, false);

                // The normal is rotated only; it is not offset or scaled.
                Vector3D n = new Vector3D((float)normal.GetValue(1), (float)normal.GetValue(2), (float)normal.GetValue(3));
                vertex.Normal = GetRotatedDirection(n);
                // Texture coordinates are copied without transformation.
                vertex.SetUV((float)uv.GetValue(1), (float)uv.GetValue(2));

                // Transform when the first fragment is different from the current fragment
                if (!firstFrag)
                {
                    // For later fragments, the vertex is taken through their own transform and
                    // then through the inverse of the first fragment's transform, so all fragments
                    // share the first fragment's local space.
                    vertex = inverseFirstFragTransfrom * (otherFragTransform * vertex);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Warning: Some vertices are not exported correctly " + e.Message);
            }
            return vertex;
        }

        /// <summary>
        /// Returns true and the mesh of the first instance of the item already exported; otherwise
        /// returns false with a new empty mesh.
        /// </summary>
        bool GetBaseMesh(ModelItem modelItem, out Mesh mesh)
        {
            // Instances include the item itself, so an item seen twice also finds its own mesh.
            foreach (ModelItem ins in modelItem.Instances)
            {
                if (exportedMesh.ContainsKey(ins) && exportedMesh[ins] != null)
                {
                    mesh = exportedMesh[ins];
                    return true;
                }
            }
            mesh = new Mesh();
            return false;
        }

        /// <summary>
        /// Converts a fragment's local-to-world matrix into the exported axes: the rotation becomes
        /// R·C·R⁻¹ and the translation is the centred position rotated by R and scaled by
        /// currentUnit. Any failure shows a warning and returns the identity.
        /// </summary>
        Transform ConvertTransform(InwOaFragment3 frag)
        {
            // Create arrays for calculation
            Transform transform = Transform.Identity;

            try
            {
                // Convert and fixed frag transform
                // =======================================================================================
                // (1) Extract Matrix as a 16-element array
                Array temp = (Array)frag.GetLocalToWorldMatrix().Matrix;

                // Elements 13 to 15 of the array are taken as the translation.
                using (Point3D trans = new Point3D(
                    (double)temp.GetValue(13),
                    (double)temp.GetValue(14),
                    (double)temp.GetValue(15)))
                {
                    // (2) Get current transformation. Map nws column-major to GLTF row-major
                    double[,] current = new double[4, 4];
                    // tmp holds the 3x3 product of transformMatrix and the fragment rotation.
                    double[,] tmp = new double[3, 3];
                    double[,] result;

                    // Each group of four consecutive array values fills one column of current, so
                    // values 13 to 15 become the translation column current[0..2, 3].
                    for (int i = 0; i <= 3; i++)
                    {
                        for (int j = 0; j <= 3; j++)
                        {
                            // Swap row and column
                            current[j, i] = (double)temp.GetValue(1 + i * 4 + j);
                        }
                    }

                    // (3) Multiply rotation component r = transformMatrix * current (3x3)
                    for (int i = 0; i < 3; i++)
                    {
                        // Rotating by transformMatrix alone changes the output basis; the product
                        // with inverseMatrix below changes the input basis back.
                        for (int j = 0; j < 3; j++)
                        {
                            double sum = 0.0;
                            for (int k = 0; k < 3; k++)
                            {
                                sum += transformMatrix[i, k] * current[k, j];
                            }
                            tmp[i, j] = sum;
                        }
                    }
                    // Falls back to the first fragment's translation as the centre if Execute has
                    // not set normalizedPos.
                    if (normalizedPos == null)
                    {
                        normalizedPos = trans;
                    }
                    result = new double[4, 4];

                    // (4) Multiply the rotation component by the inverse transformation matrix (3x3)
                    for (int i = 0; i < 3; i++)
                    {
                        // Only the 3x3 blocks are multiplied; the translation column of
                        // inverseMatrix is not used.
                        for (int j = 0; j < 3; j++)
                        {
                            double sum = 0.0;
                            for (int k = 0; k < 3; k++)
                            {
                                sum += tmp[i, k] * inverseMatrix[k, j];
                            }
                            result[i, j] = sum;
                        }
                    }
                    // The translation is centred on normalizedPos first, as is done for the whole
                    // document.
                    using (Point3D trans_new = (trans - normalizedPos).ToPoint3D())
                    {
                        // Reusing the axis matrix with the centred position as offset yields
                        // R·position in its translation column. Example: position (110,20,30),
                        // centre (100,20,30) and right axis (1,0,0) give an X translation of 10 ×
                        // currentUnit.
                        double[,] offset = GetWelmeTorTransformationMatrix(originalUpVector, originalForwardVector, originalRightVector, trans_new.ToVector3D());
                        for (int i = 0; i < 3; i++)
                        {
                            // Only the translation is scaled by the unit; the rotation part stays
                            // unitless.
                            result[i, 3] = offset[i, 3] * currentUnit;
                        }
                        // The bottom row stays (0,0,0,1) because the other three entries are left
                        // at 0 in the new array.
                        result[3, 3] = 1.0;
                    }
                    // (5) Convert result into C# Transform
                    for (int i = 0; i < 4; i++)
                    {
                        // Values are narrowed to float for the Transform type.
                        for (int j = 0; j < 4; j++)
                        {
                            transform[i, j] = (float)result[i, j];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed conversion uses the identity, which places the fragment without
                // rotation at the local origin.
                MessageBox.Show("Warning: Some transform are not exported correctly " + e.Message);
                transform = Transform.Identity;
            }
            return transform;
        }

        /// <summary>
        /// Inverts a general 4x4 float matrix by Laplace expansion over row pairs 0-1 and 2-3: the
        /// twelve 2x2 determinants form the full determinant and every cofactor of the adjugate.
        /// </summary>
        Transform InverseTransform(Transform a)
        {
            //Calculate the 4X4 matrix of the inverse
            float det2_01_01 = a[0, 0] * a[1, 1] - a[1, 0] * a[0, 1];
            // The det2_rr_cc names give the rows and columns each 2x2 determinant is taken from.
            float det2_01_02 = a[0, 0] * a[1, 2] - a[1, 0] * a[0, 2];
            float det2_01_03 = a[0, 0] * a[1, 3] - a[1, 0] * a[0, 3];
            float det2_01_12 = a[0, 1] * a[1, 2] - a[1, 1] * a[0, 2];
            float det2_01_13 = a[0, 1] * a[1, 3] - a[1, 1] * a[0, 3];
            float det2_01_23 = a[0, 2] * a[1, 3] - a[1, 2] * a[0, 3];
            float det2_23_23 = a[2, 2] * a[3, 3] - a[3, 2] * a[2, 3];
            float det2_23_13 = a[2, 1] * a[3, 3] - a[3, 1] * a[2, 3];
            float det2_23_12 = a[2, 1] * a[3, 2] - a[3, 1] * a[2, 2];
            float det2_23_03 = a[2, 0] * a[3, 3] - a[3, 0] * a[2, 3];
            float det2_23_02 = a[2, 0] * a[3, 2] - a[3, 0] * a[2, 2];
            float det2_23_01 = a[2, 0] * a[3, 1] - a[3, 0] * a[2, 1];
            // Sum of signed products of complementary 2x2 determinants from rows 0-1 and rows 2-3.
            float detMat = det2_01_01 * det2_23_23 - det2_01_02 * det2_23_13
                + det2_01_03 * det2_23_12 + det2_01_12 * det2_23_03
                - det2_01_13 * det2_23_02 + det2_01_23 * det2_23_01;
            // Only an exact zero is rejected; the warning is shown and the identity is returned in
            // place of an inverse.
            if (detMat == 0)
            {
                MessageBox.Show("Warning: Some transform are not invertable");
                return Transform.Identity;
            }
            // Every cofactor is scaled by 1/det to form the inverse.
            float invDet = 1.0f / detMat;
            Transform inv = new Transform();
            // Each entry is the cofactor of the transposed position, built from one row and the
            // complementary 2x2 determinants.
            inv[0, 0] = (a[1, 1] * det2_23_23 - a[1, 2] * det2_23_13 + a[1, 3] * det2_23_12) * invDet;
            inv[0, 1] = (-a[0, 1] * det2_23_23 + a[0, 2] * det2_23_13 - a[0, 3] * det2_23_12) * invDet;
            inv[0, 2] = (a[3, 1] * det2_01_23 - a[3, 2] * det2_01_13 + a[3, 3] * det2_01_12) * invDet;
            inv[0, 3] = (-a[2, 1] * det2_01_23 + a[2, 2] * det2_01_13 - a[2, 3] * det2_01_12) * invDet;
            inv[1, 0] = (-a[1, 0] * det2_23_23 + a[1, 2] * det2_23_03 - a[1, 3] * det2_23_02) * invDet;
            inv[1, 1] = (a[0, 0] * det2_23_23 - a[0, 2] * det2_23_03 + a[0, 3] * det2_23_02) * invDet;
            inv[1, 2] = (-a[3, 0] * det2_01_23 + a[3, 2] * det2_01_03 - a[3, 3] * det2_01_02) * invDet;
            inv[1, 3] = (a[2, 0] * det2_01_23 - a[2, 2] * det2_01_03 + a[2, 3] * det2_01_02) * invDet;
            inv[2, 0] = (a[1, 0] * det2_23_13 - a[1, 1] * det2_23_03 + a[1, 3] * det2_23_01) * invDet;
            inv[2, 1] = (-a[0, 0] * det2_23_13 + a[0, 1] * det2_23_03 - a[0, 3] * det2_23_01) * invDet;
            inv[2, 2] = (a[3, 0] * det2_01_13 - a[3, 1] * det2_01_03 + a[3, 3] * det2_01_01) * invDet;
            inv[2, 3] = (-a[2, 0] * det2_01_13 + a[2, 1] * det2_01_03 - a[2, 3] * det2_01_01) * invDet;
            inv[3, 0] = (-a[1, 0] * det2_23_12 + a[1, 1] * det2_23_02 - a[1, 2] * det2_23_01) * invDet;
            inv[3, 1] = (a[0, 0] * det2_23_12 - a[0, 1] * det2_23_02 + a[0, 2] * det2_23_01) * invDet;
            inv[3, 2] = (-a[3, 0] * det2_01_12 + a[3, 1] * det2_01_02 - a[3, 2] * det2_01_01) * invDet;
            inv[3, 3] = (a[2, 0] * det2_01_12 - a[2, 1] * det2_01_02 + a[2, 2] * det2_01_01) * invDet;

            return inv;
        }

        /// <summary>
        /// Linear search through the appearances using MatWrapper.Equals; returns -1 when no entry
        /// matches.
        /// </summary>
        int FindMaterial(MatWrapper mat)
        {
            foreach (KeyValuePair<MatWrapper, int> item in appearances)
            {
                if (mat.Equals(item.Key))
                {
                    return item.Value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the id of the fragment's appearance, adding it on first sight; returns 0 (the
        /// default material) if the appearance cannot be read.
        /// </summary>
        int GetMaterialId(InwOaFragment3 frag)
        {
            int MatId;
            try
            {
                // The appearance is read as an array and wrapped so it can be compared by value.
                MatWrapper mat = new MatWrapper((Array)frag.Appearance);
                //use Equals method

                MatId = FindMaterial(mat);
                // -1 means the appearance is new and needs an id.
                if (MatId == -1)
                {
                    // New ids are the map size plus one, so they start at 1 and never collide with
                    // the default id 0; a first, second and repeated-first appearance get 1, 2 and
                    // 1.
                    MatId = appearances.Count + 1;
                    appearances.Add(mat, MatId);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Warning: Some materials are not processed correctly " + e.Message);
                return 0;
            }
            return MatId;
        }

        /// <summary>
        /// Builds a material named "navisDefault" with the given id, holding the wrapper's colours
        /// as JSON; on failure the material is returned without data.
        /// </summary>
        private Material ConvertMaterial(MatWrapper defaultMat, int MatId)
        {
            // Execute replaces the source set here with the package's own source.
            Material mat = new Material() { Id = MatId, Name = "navisDefault", Source = new Source() { Type = Source.Types.Navisworks, Version = "2020" } };
            try
            {
                // Ambient, diffuse, specular and emissive are stored as RGB triples, followed by
                // shininess and transparency as single values.
                JsonObject data = new JsonObject();
                data["Ambient"] = new JsonArray {
                                                    new JsonValue(defaultMat.AmbientR),
                                                    new JsonValue(defaultMat.AmbientG),
                                                    new JsonValue(defaultMat.AmbientB)
                                                };
                data["Diffuse"] = new JsonArray {
                                                    new JsonValue(defaultMat.DiffuseR),
                                                    new JsonValue(defaultMat.DiffuseG),
                                                    new JsonValue(defaultMat.DiffuseB)
                                                };
                data["Specular"] = new JsonArray {
                                                    new JsonValue(defaultMat.SpecularR),
                                                    new JsonValue(defaultMat.SpecularG),
                                                    new JsonValue(defaultMat.SpecularB)
                                                };
                data["Emissive"] = new JsonArray {
                                                    new JsonValue(defaultMat.EmissiveR),
                                                    new JsonValue(defaultMat.EmissiveG),
                                                    new JsonValue(defaultMat.EmissiveB)
                                                };
                data["Shininess"] = new JsonValue(defaultMat.Shininess);
                data["Transparency"] = new JsonValue(defaultMat.Transparency);
                // Data is only attached once every field has been read.
                mat.Data = data;
            }
            catch (Exception e)
            {
                MessageBox.Show("Warning: Some materials are not converted correctly " + e.Message);
            }
            return mat;
        }

        /// <summary>
        /// Metre factors for the supported document units: centimetres 0.01, millimetres 0.001,
        /// feet 0.3048 and inches 0.0254.
        /// </summary>
        private float GetUnitScale(Units unit)
        {
            switch (unit)
            {
                case Units.Meters:
                    return 1.0f;
                case Units.Centimeters:
                    return 0.01f;
                case Units.Millimeters:
                    return 0.001f;
                case Units.Feet:
                    return 0.3048f;
                case Units.Inches:
                    return 0.0254f;
                // Any other unit is treated as metres.
                default:
                    return 1.0f;
            }
        }
        /// <summary>
        /// Opens the online help page in the default browser and reports the help request as
        /// handled.
        /// </summary>
        public override bool TryShowCommandHelp(string name)
        {
            Process.Start("https://welmetor.example/help/navisworks-manage-into-welmetor/");
            return true;
        }
        /// <summary>
        /// Dispatches the three ribbon commands: Export prepares selection, library folder and
        /// viewpoint before calling Execute, while Feedback and About only open a page or dialog.
        /// </summary>
        public override int ExecuteCommand(string name, params string[] parameters)
        {
            // Export uses the current selection, and all model root items when nothing is
            // selected.
            if (name == "Export")
            {
                // Get Selected Models
                SelectedModels = Autodesk.Navisworks.Api.Application.ActiveDocument.CurrentSelection.SelectedItems;
                // An empty selection falls back to the root items of every loaded model.
                if (SelectedModels.IsEmpty)
                {
                    SelectedModels = Autodesk.Navisworks.Api.Application.ActiveDocument.Models.CreateCollectionFromRootItems();
                }
                // Still empty means no model is open.
                if (SelectedModels.IsEmpty)
                {
                    MessageBox.Show("Please open a file to export to WelmeTor.", "Operation unsupported", MessageBoxButtons.OK);
                    return 0;
                }

                // Show Library Options
                LibraryToUse = WelmeTor.Format.WelmeTor.ImportLibraryDirectoryInfo;
                // Repeats until a library folder on a drive with enough space is accepted, or the
                // user cancels.
                bool libraryChosen = false;
                // Alternate libraries are re-read on each pass so a Retry can offer them again.
                while (!libraryChosen)
                {
                    // Alternates are only offered when the current library is missing or does not
                    // exist.
                    var alts = WelmeTor.Format.WelmeTor.AlternateLibraryDirectoryInfos;
                    bool hasAlts = alts != null && alts.Count > 0;
                    // Without alternates the default import library is used again as it is.
                    if (LibraryToUse == null || !LibraryToUse.Exists)
                    {
                        if (hasAlts)
                        {
                            // Cancelling the picker ends the command without exporting.
                            using (LibraryPicker picker = new LibraryPicker(GetProjectName(), alts))
                            {
                                if (picker.ShowDialog() != DialogResult.OK) return 0;
                                LibraryToUse = new DirectoryInfo(picker.SelectedDirectory.FullName);
                            }
                        }
                        else LibraryToUse = WelmeTor.Format.WelmeTor.ImportLibraryDirectoryInfo;
                    }

                    // The library's drive is found by matching its root folder with the system
                    // drives.
                    DirectoryInfo driveRoot = LibraryToUse.Root;
                    // Array.Find returns null when no drive root matches.
                    DriveInfo driveInfo = Array.Find(DriveInfo.GetDrives(), d => d.RootDirectory.FullName == driveRoot.FullName);
                    // The check is skipped for unknown and network drives; local drives pass when
                    // ready with more than 5 GB free.
                    if (driveInfo == null || driveInfo.DriveType == DriveType.Network || (driveInfo != null && driveInfo.IsReady && driveInfo.AvailableFreeSpace > 5368709120L))
                        break;

                    // Free bytes divided by 2^30 give gigabytes, rounded to two places; 3221225472
                    // bytes shows as 3 GB.
                    double availableFreeSpaceInGB = Math.Round(driveInfo.AvailableFreeSpace / 1.073741824e9, 2, MidpointRounding.AwayFromZero);
                    var result = DialogResult.None;
                    // With alternates the warning offers Abort, Retry and Ignore; without them it
                    // offers OK and Cancel.
                    if (hasAlts) 
                    {
                        result = MessageBox.Show(string.Format(
                            "You only have {0} GB of disk space available on {1} ({2}). " +
                            "Please make at least 5 GB of disk space available to avoid potential errors during export. " +
                            "Click Retry to select a new library (if available).",
                            availableFreeSpaceInGB, driveInfo.VolumeLabel, driveInfo.Name.Replace(@"\", "")
                        ), "Warning: Insufficient Space", MessageBoxButtons.AbortRetryIgnore);
                    } 
                    else
                    {
                        result = MessageBox.Show(string.Format(
                            "You only have {0} GB of disk space available on {1} ({2}). " +
                            "Please make at least 5 GB of disk space available to avoid potential errors during export.",
                            availableFreeSpaceInGB, driveInfo.VolumeLabel, driveInfo.Name.Replace(@"\", "")
                        ), "Warning: Insufficient Space", MessageBoxButtons.OKCancel);
                    }

                    // Retry clears the library so the picker is shown again; OK and Ignore accept
                    // the low-space drive; any other answer ends the command.
                    switch (result)
                    {
                        case DialogResult.Retry:
                            LibraryToUse = null; 
                            continue;
                        case DialogResult.OK:
                        case DialogResult.Ignore:
                            // Accepting a library leaves the loop through libraryChosen on the
                            // next check.
                            if (LibraryToUse != null) libraryChosen = true;
                            break;
                        default:
                            return 0;
                    }
                }
                // Choose Viewpoint(s) To Use
                ViewPicker picker1 = new ViewPicker(GetProjectName());
                // The view picker must be confirmed, otherwise nothing is exported.
                if (picker1.ShowDialog() == DialogResult.OK)
                {
                    // Create Form And Initialize A New Thread For It
                    ExportingForm = new Exporting(GetProjectName());
                    // The progress form runs its own modal loop on a separate thread, so it can be
                    // shown and can raise Abort while Execute runs on the calling thread.
                    Thread formThread = new Thread(new ThreadStart(() =>
                    {
                        ExportingForm.ShowDialog();
                    }));
                    // Windows Forms dialogs need a single-threaded apartment.
                    formThread.SetApartmentState(ApartmentState.STA);
                    formThread.Start();

                    // Export Model
                    int ret = Execute(parameters);
                    // The form is closed once Execute returns, whatever the outcome.
                    ExportingForm.Close();
                    return ret;
                }
            }
            else if (name == "Feedback")
            {
                // Opens the contact page in the default browser.
                Process.Start("https://welmetor.example/contact-us/");
                return 0;
            }
            else if (name == "About")
            {
                // Shows the about dialog modally.
                About frm = new About();
                frm.ShowDialog();
                return 0;
            }
            return 0;
        }
    }
}
