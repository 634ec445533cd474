/*
 * Exports the open Rhino document into a package built through Format.WelmeTor, covering layers,
 * materials with their texture files, meshes, block instances, per-object properties and named
 * views. RunCommandAndCatchException first chooses an output folder and project name with
 * GetProjectData. RunCommand then shows a progress form on its own STA thread, opens an optional
 * log, temporarily rescales the model to meters and calls ExportFile. ExportFile works in a fixed
 * order: layers, then a default material, document materials and render materials, then the
 * textures gathered while building those materials, then meshes, instances, views and layers, and
 * finally geometry and commit. Static dictionaries and a static log writer carry state between
 * these steps, and ClearAllData resets them at the start and end of each export, so two exports
 * must not run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.Render;
using UI = ArchiCADUI;

namespace WelmeTor
{
    /// <summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
    /// "Show All Files" to see it in the "Solution Explorer" window).</para>
    /// </summary>
    public class WelmeTorExportPlugin : PlugIn
    {
        #region variable_settings_

        /// <summary>
        /// When checked, the upload folder will be recreated and existing data forcefully erased
        /// </summary>
        public const bool SETTING_FORCE_OVERRIDE_WORK_DIR_IF_EXISTS = false;

        /// <summary>
        /// In Rhinoceros, the Y-axis is forward and Z-axis is up. Unity sees Z-axis as forward and Y-axis as up.
        /// When checked, the YZ coordinates of the Rhino objects will be swapped to match Unity.
        /// </summary>
        public const bool SETTING_FLIP_YZ = true;

        /// <summary>
        /// When checked, only Rhino instances will be exported, and mesh-typed objects will be skipped.
        /// </summary>
        public const bool SETTING_IGNORE_MESH_NOT_INSTANCES = false;

        /// <summary>
        /// When checked, Rhino instances will be skipped, and only the mesh-typed objects will be exported.
        /// </summary>
        public const bool SETTING_IGNORE_MESH_INSTANCES = false;

        /// <summary>
        /// When checked, Rhino instances will exported as their base mesh.
        /// This is useful when using shared level features such as the Blocks Library
        /// but will produce more data when as the mesh geometries are not packaged.
        /// </summary>
        public const bool SETTING_ONLY_USE_BASE_MESH_INSTANCE = false;

        /// <summary>
        /// This tolerance, in meters, is used to ignore small quantities when they should be ignored as zero.
        /// </summary>
        public const float TOLERANCE = 0.0001f;

        /// <summary>
        /// Path to the WelmeTor library, relative to AppData
        /// </summary>
        public const string WelmeTorLibraryRelativeLocation = @"Local\com.welmetor.library";

        /// <summary>
        /// Folder to store log files, relative to AppData
        /// </summary>
        public const string WelmeTorErrorFolderRelativeLocation = @"LocalLow\WelmeTor";

        /// <summary>
        /// Suffix added to the embedded files folder created by the plug-in.
        /// </summary>
        private const string EMBEDDED_FILES_FOLDER_EXTENSION = "_embedded_files";

        /// <summary>
        /// Format pattern used once "(unnamed)" is already taken: with the counter at 1 it yields
        /// "(unnamed1)", then "(unnamed2)", and so on until a free name is found.
        /// </summary>
        private const string UNNAMED_TEMPLATE = "(unnamed{0})";

        /// <summary>
        /// Name of the fallback material and of the fallback layer. CreateMeshFromRhino reads
        /// _matDict[DEFAULT_NAME] directly, so the material with this name must be registered
        /// before any mesh is built.
        /// </summary>
        private const string DEFAULT_NAME = "Default";
        #endregion

        /// <summary>
        /// Read from the metadata of the executing assembly, so it reports the version of this
        /// plug-in and not the version of Rhino.
        /// </summary>
        public static string WelmeTorVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Resolved lazily from the LauncherPath value under the current user's SOFTWARE\WelmeTor
        /// registry key. It is cached only once a non-empty value has been found, so a missing key
        /// is looked up again on every read and yields an empty string.
        /// </summary>
        public static string WelmeTorLauncherLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_welmetorLauncherLocation))
                {
                    // OpenSubKey returns null when the key does not exist, which is why the value
                    // is read only inside the null check.
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\WelmeTor");
                    if (key != null)
                    {
                        string location = key.GetValue("LauncherPath") as string;
                        if (!string.IsNullOrEmpty(location))
                        {
                            _welmetorLauncherLocation = location;
                        }
                    }
                }
                return _welmetorLauncherLocation;
            }
        }
        /// <summary>
        /// An empty string means not resolved yet; the getter treats it as the trigger for the
        /// registry lookup.
        /// </summary>
        private static string _welmetorLauncherLocation = string.Empty;

        /// <summary>
        /// Drops the last segment of the roaming application data folder, so a path ending in
        /// "AppData\Roaming" becomes its parent "AppData". The relative locations "Local\..." and
        /// "LocalLow\..." declared above can then be combined onto it.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_appDataPath))
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Expects the folder path to contain at least one separator. If it had none,
                    // LastIndexOfAny would return -1 and Substring would throw.
                    _appDataPath = _appDataPath.Substring(0, _appDataPath.LastIndexOfAny(new char[] { '\\', '/' }));
                }
                return _appDataPath;
            }
        }
        /// <summary>
        /// Cache for AppDataPath; a blank value means it has not been computed yet.
        /// </summary>
        private static string _appDataPath = string.Empty;

        /// <summary>
        /// <para>Constructs the plug-in.</para>
        /// <para>NOTE: The constructor is called when the plug-in is loaded and
        /// should be used exclusively to "register" the plug-in. Many Rhino
        /// singletons are still not properly initialised at this moment.</para>
        /// <para>IMPORTANT: Because the plug-in is constructed on a background
        /// thread, there is a limited set of tasks that can be performed here.</para>
        /// <para>ALSO: It is important to name your plugin’s main assembly the
        /// same name as the .RHP file.</para>
        /// </summary>
        public WelmeTorExportPlugin()
        {
            // Rhino constructs exactly one instance of the plug-in. Storing it here lets
            // RunCommand reach ExportFile through Instance.
            Instance = this;
        }

        ///<summary>Gets the only instance of the WelmeTorExportPlugin plug-in.</summary>
        public static WelmeTorExportPlugin Instance { get; private set; }

        #region static_variable_
        /// <summary>
        /// Progress form shared by the whole export. RunCommand creates it and closes it,
        /// ExportFile updates its percentage and counters, and IsCancelled reads from it.
        /// ExportFile calls it without a null check, so it must be set before ExportFile runs.
        /// </summary>
        public static UI.Exporting ExportForm = null;

        /// <summary>
        /// Maps a layer's position in doc.Layers to that layer's render material index, or to -1.
        /// CreateMeshFromRhino consults it when an object reports a negative material index,
        /// meaning its material comes from its layer.
        /// </summary>
        private static Dictionary<int, int> _layerMatIndexMap = new Dictionary<int, int>();
        /// <summary>
        /// Maps a material index to the colour of a layer that uses it; ExportFile turns this into
        /// LayerShadedColor. When two layers share a material, the colour of the later layer wins.
        /// </summary>
        private static Dictionary<int, System.Drawing.Color> _layerMatToColorMap = new Dictionary<int, System.Drawing.Color>();

        /// <summary>
        /// Maps an exported material name to its exported id. Ids are taken from _matDict.Count, so
        /// they run 0, 1, 2 in order of first appearance, and the default material gets 0 because
        /// it is registered first.
        /// </summary>
        private static Dictionary<string, int> _matDict = new Dictionary<string, int>();

        /// <summary>
        /// Stores the Rhino material indices as key and their corresponding exported id as value.
        /// </summary>
        private static Dictionary<string, int> _matMap = new Dictionary<string, int>();
        /// <summary>
        /// Maps a texture key, as produced by CreateTextureKeyFromFullPath, to the full source path
        /// on disk. It is filled while materials are built and then copied into the package as
        /// assets.
        /// </summary>
        private static Dictionary<string, string> _textureDict = new Dictionary<string, string>();
        #endregion

        /// <summary>
        /// When set and the folder exists, GetProjectData uses it instead of the standard library
        /// folder in library mode.
        /// </summary>
        public DirectoryInfo LibraryToUse;

        /// <summary>
        /// Used to build fallback property names for objects that have no name.
        /// </summary>
        private string _projectName = "";

        /// <summary>
        /// Exported layers, kept in the same order as doc.Layers so that an object's
        /// Attributes.LayerIndex addresses its entry directly. Meshes and instances register
        /// themselves on these entries.
        /// </summary>
        private List<Format.Resources.Layer> _layerList = new List<Format.Resources.Layer>();


        /// <summary>
        /// Package size in megabytes, measured after commit and sent with the analytics event in
        /// RunCommand.
        /// </summary>
        private float _size = 0;

        #region util_
        /// <summary>
        /// One shared decomposer reused for every texture. AssignTransform clears the cached
        /// results each time, so values from a previous texture never carry over.
        /// </summary>
        private static TransformMatrix matrix = new TransformMatrix(null);
        /// <summary>
        /// Log writer for the current export. While it is null, logging is silently skipped because
        /// LogWriter returns false.
        /// </summary>
        private static StreamWriter log = null;
        /// <summary>
        /// Shortcut that writes to the shared static log.
        /// </summary>
        private static bool LogWriter(string text, int indentation = 0)
        {
            return LogWriter(log, text, indentation);
        }

        /// <summary>
        /// Prefixes the text with one tab per indentation level and flushes after every line, so
        /// the log stays complete up to the last written line. Returns false and writes nothing
        /// when the logger is null.
        /// </summary>
        public static bool LogWriter(StreamWriter logger, string text, int indentation = 0)
        {
            if (logger != null)
            {
                logger.WriteLine(new string('\t', indentation) + text);
                logger.Flush();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the lower-cased extension including its dot, so "Wood.JPG" gives ".jpg". A name
        /// with no dot gives an empty string.
        /// </summary>
        public static string GetExtension(string filename)
        {
            int x = filename.LastIndexOf('.');
            if (x < 0)
            {
                return string.Empty;
            }
            else
            {
                return filename.Substring(x).ToLower();
            }
        }

        /// <summary>
        /// Exact element-by-element comparison of two 4x4 transforms with no tolerance; it returns
        /// false at the first differing element.
        /// </summary>
        public static bool CompareTransformValues(Format.Resources.Geometry.Transform t1, Format.Resources.Geometry.Transform t2)
        {
            for (int j = 0; j < 4; j++)
            {
                for (int k = 0; k < 4; k++)
                {
                    if (t1[j, k] != t2[j, k])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Holds the 2D part of a Rhino UVW texture transform in a 2x3 array and derives rotation,
        /// repeat and offset from it. Each result is computed on first read and cached in a field
        /// that starts as NaN, until AssignTransform or Initialise resets the cache.
        /// </summary>
        public class TransformMatrix
        {
            /// <summary>
            /// Layout follows the properties at the bottom of the class: row 0 holds A, C and Tx,
            /// and row 1 holds B, D and Ty.
            /// </summary>
            double[,] _matrix;
            StreamWriter _logger;

            /// <summary>
            /// Derived values cached after first computation. NaN means not computed yet, and
            /// _angle is kept in radians.
            /// </summary>
            double _angle;
            double _u0;
            double _v0;
            double _uR;
            double _vR;

            /// <summary>
            /// Converts the input value from radians into degrees.
            /// </summary>
            /// <param name="radians">A value in radians (180 * 2 PI radians)</param>
            /// <returns>A value in degrees [0 - 360]</returns>
            private static float ConvertRadiansToDegrees(float radians)
            {
                // The float overload widens the value to double and narrows the result back to
                // float.
                return (float)ConvertRadiansToDegrees((double)radians);
            }

            /// <summary>
            /// Converts the input value from radians into degrees.
            /// </summary>
            /// <param name="radians">A value in radians (180 * 2 PI radians)</param>
            /// <returns>A value in degrees [0 - 360]</returns>
            private static double ConvertRadiansToDegrees(double radians)
            {
                // For example, π/2 radians gives (0.5) × 180 = 90 degrees.
                return (radians / Math.PI) * 180.0;
            }

            /// <summary>
            /// Converts the input value from degrees into radians.
            /// </summary>
            /// <param name="degrees">A value in degrees [0 - 360]</param>
            /// <returns>A value in radians (180 * 2 PI radians)</returns>
            private static float ConvertDegreesToRadians(float degrees)
            {
                return (float)ConvertDegreesToRadians((double)degrees);
            }

            /// <summary>
            /// Converts the input value from degrees into radians.
            /// </summary>
            /// <param name="degrees">A value in degrees [0 - 360]</param>
            /// <returns>A value in radians (180 * 2 PI radians)</returns>
            private static double ConvertDegreesToRadians(double degrees)
            {
                // For example, 180 degrees gives 1 × π = π radians.
                return (degrees / 180.0) * Math.PI;
            }

            /// <summary>
            /// Logs the six coefficients for diagnosis. It does nothing when log is null, because
            /// LogWriter checks for that.
            /// </summary>
            public void PrintDataFromMatrix(StreamWriter log = null, int indents = 0)
            {
                LogWriter(log, "Matrix generated:", indents);
                LogWriter(log, "A: " + A.ToString(), indents + 1);
                LogWriter(log, "B: " + B.ToString(), indents + 1);
                LogWriter(log, "C: " + C.ToString(), indents + 1);
                LogWriter(log, "D: " + D.ToString(), indents + 1);
                LogWriter(log, "Tx: " + Tx.ToString(), indents + 1);
                LogWriter(log, "Ty: " + Ty.ToString(), indents + 1);
            }

            /// <summary>
            /// Raw access to the 2x3 array: the first index runs 0..1 and the second 0..2. Indices
            /// outside that range throw IndexOutOfRangeException.
            /// </summary>
            public double this[int x, int y]
            {
                get
                {
                    return _matrix[x, y];
                }
                set
                {
                    _matrix[x, y] = value;
                }
            }

            /// <summary>
            /// Forms a 2x3 Matrix.
            /// </summary>
            /// <param name="log"></param>
            public TransformMatrix(StreamWriter log = null)
            {
                // All coefficients start at zero, and Initialise marks every derived value as not
                // yet computed.
                _matrix = new double[2, 3];
                AssignLogger(log);
                Initialise();
            }

            /// <summary>
            /// Builds the matrix from a Rhino transform, using only its upper-left 2x2 block and
            /// its X and Y translation.
            /// </summary>
            public TransformMatrix(Transform transform, StreamWriter log = null)
            {
                _matrix = new double[2, 3];
                AssignLogger(log);
                AssignTransform(transform);
            }

            /// <summary>
            /// Clears the caches so that the next property read recomputes its value from the
            /// current coefficients.
            /// </summary>
            public void Initialise()
            {
                _angle = double.NaN;
                _u0 = double.NaN;
                _v0 = double.NaN;
                _uR = double.NaN;
                _vR = double.NaN;
            }

            /// <summary>
            /// A takes M00, B takes M01, C takes M10, D takes M11, and Tx and Ty take M03 and M13.
            /// Any value whose magnitude is below TOLERANCE is stored as exactly 0, so 0.00003
            /// becomes 0, which keeps the zero tests in RotationAngle stable.
            /// </summary>
            public void AssignTransform(Transform transform)
            {
                // Resetting first matters because the shared matrix is reused for every texture.
                Initialise();
                A = Math.Abs(transform.M00) < TOLERANCE ? 0 : transform.M00;
                B = Math.Abs(transform.M01) < TOLERANCE ? 0 : transform.M01;
                C = Math.Abs(transform.M10) < TOLERANCE ? 0 : transform.M10;
                D = Math.Abs(transform.M11) < TOLERANCE ? 0 : transform.M11;
                Tx = Math.Abs(transform.M03) < TOLERANCE ? 0 : transform.M03;
                Ty = Math.Abs(transform.M13) < TOLERANCE ? 0 : transform.M13;
            }

            public void AssignLogger(StreamWriter log)
            {
                _logger = log;
            }

            /// <summary>
            /// Returns angle in degrees.
            /// </summary>
            public double RotationAngle
            {
                get
                {
                    // The angle is taken from D and C when D is non-zero, otherwise from A and -B.
                    // When both are zero it is π/2 if C or -B is positive, otherwise 3π/2 if
                    // either is non-zero, otherwise 0. For example, D=1 and C=1 give
                    // atan2(1,1)=π/4, which is 45 degrees.
                    if (double.IsNaN(_angle))
                    {
                        if (Math.Abs(D) > TOLERANCE)
                        {
                            // Atan2 returns a value in (-π, π], so negative results are wrapped
                            // below.
                            _angle = Math.Atan2(C, D);
                        }
                        else if (Math.Abs(A) > TOLERANCE)
                        {
                            _angle = Math.Atan2(-1 * B, A);
                        }
                        else if (C > TOLERANCE || -1 * B > TOLERANCE)
                        {
                            _angle = Math.PI / 2.0;
                        }
                        else if (Math.Abs(C) > TOLERANCE || Math.Abs(B) > TOLERANCE)
                        {
                            _angle = Math.PI * 3.0 / 2.0;
                        }
                        else if (Math.Abs(B) < TOLERANCE && Math.Abs(C) < TOLERANCE)
                        {
                            _angle = 0;
                        }
                        else
                        {
                            LogWriter(_logger, "Angle cannot be calculated as the conditions of A!=0 or D!=0 or (B>0 && C<0) or (B<0 && C>0) cannot be fulfilled");
                            PrintDataFromMatrix(_logger, 1);
                        }

                        // Brings the angle into [0, 2π): for example, -π/4 becomes 7π/4, which is
                        // reported as 315 degrees.
                        if (_angle < 0)
                        {
                            _angle += 2 * Math.PI;
                        }
                    }
                    // The cache holds radians, and the conversion to degrees happens on every
                    // read.
                    return ConvertRadiansToDegrees(_angle);
                }
            }

            /// <summary>
            /// Returns scale in negative percentage shrink: (0%, 100%]
            /// </summary>
            public double URepeatScale
            {
                get
                {
                    // Uses the cached _angle directly rather than RotationAngle, so RotationAngle
                    // must be read first after AssignTransform. Otherwise _angle is NaN and the
                    // result is NaN. The material export reads RotationAngle before the repeat
                    // values.
                    if (double.IsNaN(_uR))
                    {
                        double cos = Math.Cos(_angle);
                        if (Math.Abs(cos) >= TOLERANCE)
                        {
                            // Divides A by the cosine, so at angle 0 with A=2 the U repeat is 2.
                            // Near 90 or 270 degrees, where the cosine is below TOLERANCE, it
                            // divides -B by the sine instead.
                            _uR = A / cos;
                        }
                        else
                        {
                            _uR = -1 * B / Math.Sin(_angle);
                        }
                    }
                    return _uR;
                }
            }

            /// <summary>
            /// Returns scale in negative percentage shrink: (0%, 100%]
            /// </summary>
            public double VRepeatScale
            {
                get
                {
                    // Depends on _angle in the same way as URepeatScale, so RotationAngle must be
                    // read before this as well.
                    if (double.IsNaN(_vR))
                    {
                        double cos = Math.Cos(_angle);
                        if (Math.Abs(cos) >= TOLERANCE)
                        {
                            // Divides D by the cosine, or C by the sine when the cosine is near
                            // zero.
                            _vR = D / cos;
                        }
                        else
                        {
                            _vR = C / Math.Sin(_angle);
                        }
                    }
                    return _vR;
                }
            }

            // Rhino UVW transforms are applied with rotation, then scaling, then offset.

            /// <summary>
            /// Offset [-0.5, 0.5]
            /// </summary>
            public double UOffset
            {
                get
                {
                    // Solves the 2x2 system for the offset using the determinant A·D − B·C; a
                    // determinant below TOLERANCE gives an offset of 0.
                    if (double.IsNaN(_u0))
                    {
                        // Example: A=D=1, B=C=0, Tx=0.25 and Ty=0 give (0 − 0.25) / 1 = −0.25.
                        if (Math.Abs(A * D - B * C) >= TOLERANCE)
                        {
                            _u0 = (Ty * B - Tx * D) / (A * D - C * B); // Negative as the offsets are applied inverted.
                        }
                        // One of equations returned infinity
                        else
                        {
                            _u0 = 0;
                        }
                    }
                    return _u0;
                }
            }
            public double VOffset
            {
                get
                {
                    if (double.IsNaN(_v0))
                    {
                        // Uses the same determinant as UOffset. Example: A=D=1, B=C=0, Tx=0 and
                        // Ty=0.5 give (0 − 0.5) / 1 = −0.5.
                        double denum = A * D - B * C;
                        if (Math.Abs(denum) >= TOLERANCE)
                        {
                            _v0 = (Tx * C - Ty * A) / denum;
                        }
                        // One of equations returned infinity
                        else
                        {
                            _v0 = 0;
                        }
                    }
                    return _v0;
                }
            }

            /// <summary>
            /// These six properties are the only named views of _matrix. B sits in row 1 and C in
            /// row 0, which is also what the raw indexer sees.
            /// </summary>
            public double A { get { return _matrix[0, 0]; } set { _matrix[0, 0] = value; } }
            public double B { get { return _matrix[1, 0]; } set { _matrix[1, 0] = value; } }
            public double C { get { return _matrix[0, 1]; } set { _matrix[0, 1] = value; } }
            public double D { get { return _matrix[1, 1]; } set { _matrix[1, 1] = value; } }
            public double Tx { get { return _matrix[0, 2]; } set { _matrix[0, 2] = value; } }
            public double Ty { get { return _matrix[1, 2]; } set { _matrix[1, 2] = value; } }
        }

        /// <summary>
        /// Formats a 4x4 transform as a bracketed block with one row per line, indented by the
        /// given number of tabs, for use in the log.
        /// </summary>
        public static string GetTransformString(Format.Resources.Geometry.Transform t, int indentation = 0)
        {
            string overallIndent = new string('\t', indentation);
            string indent = new string('\t', indentation + 1);
            return overallIndent
                + "Transform = [\n"
                + indent + "[" + t[0, 0].ToString() + ", " + t[0, 1].ToString() + ", " + t[0, 2].ToString() + ", " + t[0, 3].ToString() + "]\n"
                + indent + "[" + t[1, 0].ToString() + ", " + t[1, 1].ToString() + ", " + t[1, 2].ToString() + ", " + t[1, 3].ToString() + "]\n"
                + indent + "[" + t[2, 0].ToString() + ", " + t[2, 1].ToString() + ", " + t[2, 2].ToString() + ", " + t[2, 3].ToString() + "]\n"
                + indent + "[" + t[3, 0].ToString() + ", " + t[3, 1].ToString() + ", " + t[3, 2].ToString() + ", " + t[3, 3].ToString() + "]\n"
                + overallIndent + "]";
        }

        /// <summary>
        /// Formats a vector on a single line as "[x, y, z]".
        /// </summary>
        public static string GetVector3String(Format.Resources.Geometry.Vector3 v)
        {
            return "[" + v.X.ToString() + ", " + v.Y.ToString() + ", " + v.Z.ToString() + "]";
        }

        /// <summary>
        /// Reports false whenever no progress form exists. Otherwise it returns the form's own
        /// cancel flag, which ExportFile polls between steps.
        /// </summary>
        public static bool IsCancelled
        {
            get
            {
                if (ExportForm == null)
                {
                    return false;
                }

                return ExportForm.IsCancelled;
            }
        }

        /// <summary>
        /// Recursively adds up file lengths in bytes. On any exception, such as a folder that does
        /// not exist, it reports the error through Format.Util.Exceptions and returns whatever it
        /// had summed so far, which may be 0.
        /// </summary>
        public static long GetDirectorySize(DirectoryInfo dir)
        {
            long size = 0;
            try
            {
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo f in files)
                {
                    size += f.Length;
                }
                DirectoryInfo[] subDirs = dir.GetDirectories();
                foreach (DirectoryInfo d in subDirs)
                {
                    size += GetDirectorySize(d);
                }
            }
            catch (Exception e)
            {
                // Stack frame 0 is this method itself, and its name labels the error report.
                var currentMethod = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod();
                Format.Util.Exceptions.Write(Format.Util.Exceptions.SourceType.PLUGIN_RHINO, $"FileStream [Utils/{currentMethod}]", e.Message, e.StackTrace);
            }
            return size;
        }
        #endregion

        /// <summary>
        /// The dictionaries are static and would otherwise keep material ids and textures from the
        /// previous export. The log writer is only dropped here, not closed; RunCommand owns it and
        /// closes it.
        /// </summary>
        private void ClearAllData()
        {
            _layerList.Clear();
            _layerMatIndexMap.Clear();
            _layerMatToColorMap.Clear();
            _matDict.Clear();
            _matMap.Clear();
            _textureDict.Clear();
            _size = 0;
            log = null;
        }

        #region rhino_conversions_
        /// <summary>
        /// The four overloads swap Y and Z when flipYZ is set, which is the default from
        /// SETTING_FLIP_YZ, so (1, 2, 3) becomes (1, 3, 2).
        /// </summary>
        private static Format.Resources.Geometry.Vector3 CreateVector3FromRhino(Point3f point, bool flipYZ = SETTING_FLIP_YZ)
        {
            if (flipYZ)
            {
                return new Format.Resources.Geometry.Vector3(point.X, point.Z, point.Y);
            }
            else
            {
                return new Format.Resources.Geometry.Vector3(point.X, point.Y, point.Z);
            }
        }

        private static Format.Resources.Geometry.Vector3 CreateVector3FromRhino(Vector3f point, bool flipYZ = SETTING_FLIP_YZ)
        {
            if (flipYZ)
            {
                return new Format.Resources.Geometry.Vector3(point.X, point.Z, point.Y);
            }
            else
            {
                return new Format.Resources.Geometry.Vector3(point.X, point.Y, point.Z);
            }
        }

        /// <summary>
        /// The double-precision overloads narrow each coordinate to float.
        /// </summary>
        private static Format.Resources.Geometry.Vector3 CreateVector3FromRhino(Point3d point, bool flipYZ = SETTING_FLIP_YZ)
        {
            if (flipYZ)
            {
                return new Format.Resources.Geometry.Vector3((float)point.X, (float)point.Z, (float)point.Y);
            }
            else
            {
                return new Format.Resources.Geometry.Vector3((float)point.X, (float)point.Y, (float)point.Z);
            }
        }

        private static Format.Resources.Geometry.Vector3 CreateVector3FromRhino(Vector3d point, bool flipYZ = SETTING_FLIP_YZ)
        {
            if (flipYZ)
            {
                return new Format.Resources.Geometry.Vector3((float)point.X, (float)point.Z, (float)point.Y);
            }
            else
            {
                return new Format.Resources.Geometry.Vector3((float)point.X, (float)point.Y, (float)point.Z);
            }
        }

        /// <summary>
        /// Texture coordinates are copied as they are, without any axis swap.
        /// </summary>
        private static Format.Resources.Geometry.Vector2 CreateVector2FromRhino(Point2f point)
        {
            return new Format.Resources.Geometry.Vector2(point.X, point.Y);
        }

        /// <summary>
        /// An invalid or identity transform becomes Identity. Otherwise the 4x4 matrix is copied
        /// into the export type with each element narrowed to float.
        /// </summary>
        private static Format.Resources.Geometry.Transform CreateTransformFromRhino(Transform transform, bool flipYZ = SETTING_FLIP_YZ)
        {
            if (!transform.IsValid || transform.IsIdentity)
            {
                return Format.Resources.Geometry.Transform.Identity;
            }
            else
            {
                // The scale is fixed at 1, so multiplying by it leaves every value unchanged.
                float scale = 1;
                Format.Resources.Geometry.Transform newTransform = new Format.Resources.Geometry.Transform();
                if (flipYZ)
                {
                    // [M00][M01][M02][M03]
                    // [M10][M11][M12][M13]
                    // [M20][M21][M22][M23]
                    // [M30][M31][M32][M33]

                    // [1, 0, 0]     [M00][M01][M02]^t
                    // [0, 0, 1]  X  [M10][M11][M12]
                    // [0, 1, 0]     [M20][M21][M22]

                    // [M00][M02][M01]
                    // [M20][M22][M21]
                    // [M10][M12][M11]
                    //
                    // [1, 0, 0][M00] [M01] [M02]
                    // [0, 0, 1][M10] [M11] [M12]
                    // [0, 1, 0][M20] [M21] [M22]

                    // [M00] [M02] [M01]
                    // [M20] [M22] [M21]
                    // [M10] [M12] [M11]

                    // [1, 0, 0][M03]
                    // [0, 0, 1][M13]
                    // [0, 1, 0][M23]

                    // [M03]
                    // [M23]
                    // [M13]

                    // [0, 0, 0, 1][M30][M31][M32][M33]
                    //
                    // [M30][M31][M32][M33]
                    newTransform[0, 0] = (float)(transform.M00) * scale;
                    // Row 0 keeps Rhino's X row with its Y and Z columns swapped, while the
                    // translation stays in column 3. A translation (tx, ty, tz) therefore ends up
                    // as (tx, tz, ty) across rows 0, 1 and 2.
                    newTransform[0, 1] = (float)(transform.M02) * scale;
                    newTransform[0, 2] = (float)(transform.M01) * scale;
                    newTransform[0, 3] = (float)(transform.M03) * scale;

                    // Row 1 is Rhino's Z row, again with the Y and Z columns swapped.
                    newTransform[1, 0] = (float)(transform.M20) * scale;
                    newTransform[1, 1] = (float)(transform.M22) * scale;
                    newTransform[1, 2] = (float)(transform.M21) * scale;
                    newTransform[1, 3] = (float)(transform.M23) * scale;

                    // Row 2 is Rhino's Y row with the Y and Z columns swapped.
                    newTransform[2, 0] = (float)(transform.M10) * scale;
                    newTransform[2, 1] = (float)(transform.M12) * scale;
                    newTransform[2, 2] = (float)(transform.M11) * scale;
                    newTransform[2, 3] = (float)(transform.M13) * scale;

                    // The projective row keeps M30 and M33 in place and swaps M31 and M32, in line
                    // with the column swap above.
                    newTransform[3, 0] = (float)(transform.M30) * scale;
                    newTransform[3, 1] = (float)(transform.M32) * scale;
                    newTransform[3, 2] = (float)(transform.M31) * scale;
                    newTransform[3, 3] = (float)(transform.M33) * scale;
                }
                else
                {
                    // In this branch the columns stay in Rhino order, but row 1 is still taken
                    // from Rhino row 2 and row 2 from Rhino row 1.
                    newTransform[0, 0] = (float)(transform.M00) * scale;
                    newTransform[0, 1] = (float)(transform.M01) * scale;
                    newTransform[0, 2] = (float)(transform.M02) * scale;
                    newTransform[0, 3] = (float)(transform.M03) * scale;

                    newTransform[1, 0] = (float)(transform.M20) * scale;
                    newTransform[1, 1] = (float)(transform.M21) * scale;
                    newTransform[1, 2] = (float)(transform.M22) * scale;
                    newTransform[1, 3] = (float)(transform.M23) * scale;

                    newTransform[2, 0] = (float)(transform.M10) * scale;
                    newTransform[2, 1] = (float)(transform.M11) * scale;
                    newTransform[2, 2] = (float)(transform.M12) * scale;
                    newTransform[2, 3] = (float)(transform.M13) * scale;

                    newTransform[3, 0] = (float)(transform.M30) * scale;
                    newTransform[3, 1] = (float)(transform.M31) * scale;
                    newTransform[3, 2] = (float)(transform.M32) * scale;
                    newTransform[3, 3] = (float)(transform.M33) * scale;
                }

                return newTransform;
            }
        }

        /// <summary>
        /// Position and normal both go through the same Y/Z swap; the UV is left untouched.
        /// </summary>
        private static Format.Resources.Geometry.Vertex CreateVertexFromRhino(Point3f point, Vector3f normal, Point2f texCoor)
        {
            return new Format.Resources.Geometry.Vertex()
            {
                Position = CreateVector3FromRhino(point),
                Normal = CreateVector3FromRhino(normal),
                UV = CreateVector2FromRhino(texCoor)
            };
        }
        #endregion

        /// <summary>
        /// The key is a short hash of the full path from Format.Util.Sha1Short.EncodePath, so the
        /// same file always gets the same key and is stored only once even when several materials
        /// use it. This method writes to the static log, not to the log parameter.
        /// </summary>
        private static string CreateTextureKeyFromFullPath(string fullPath, StreamWriter log = null)
        {
            string hashName = Format.Util.Sha1Short.EncodePath(fullPath);
            string textureExt = GetExtension(fullPath);
            switch (textureExt)
            {
                // A ".bmp" inside the key is rewritten to ".png" because AddAssetToWelmeTor
                // re-encodes bitmap textures as PNG.
                case ".bmp":
                    {
                        hashName = hashName.Replace(textureExt, ".png");
                        LogWriter("Texture ext changed from [" + textureExt + "] to [.png]", 3);
                        break;
                    }
                case "changed":
                    break;
                // A path with no dot gives an empty extension, which is logged; the key is still
                // returned.
                case "":
                    {
                        LogWriter("Texture ext cannot be found", 3);
                        break;
                    }
                default:
                    break;
            }
            return hashName;
        }

        /// <summary>
        /// Walks the command history from the newest line backwards to the first line starting with
        /// "Successfully read file". It returns the text between that line's first and last double
        /// quote, so a line like Successfully read file "D:\m\a.3dm" gives D:\m\a.3dm. It returns
        /// an empty string when no such line exists.
        /// </summary>
        private static string GetLastFileSuccessfullyRead()
        {
            string path = string.Empty;
            string fullWindowText = RhinoApp.CommandHistoryWindowText;
            if (string.IsNullOrWhiteSpace(fullWindowText))
            {
                return path;
            }
            string[] lines = fullWindowText.Split('\n');
            string line = string.Empty;
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                line = lines[i];
                if (line.StartsWith("Successfully read file"))
                {
                    // Expects a quoted path on the matching line. Without quotes, LastIndexOf
                    // returns -1 and Substring throws.
                    path = line.Substring(0, line.LastIndexOf('"')).Substring(line.IndexOf('"') + 1);
                    break;
                }
            }
            return path;
        }

        /// <summary>
        /// Bitmap textures are decoded with System.Drawing and saved as PNG under "assets" in the
        /// package folder, at the path given by the key. Every other type is handed to
        /// welmetor.AddAsset together with its source path. It returns null on success or an error
        /// object.
        /// </summary>
        private static Format.Error AddAssetToWelmeTor(Format.WelmeTor welmetor, string key, StreamWriter log = null)
        {
            string fullPath = _textureDict[key];
            string textureExt = GetExtension(fullPath);

            if (textureExt == ".bmp")
            {
                // Loaded before the try block, so a file that cannot be loaded throws out of this
                // method instead of coming back as a returned error.
                Bitmap oldTex = new Bitmap(fullPath);
                fullPath = fullPath.Replace(textureExt, ".png");
                string writeTo = string.Empty;
                string dir = string.Empty;
                Format.Error error = null;

                try
                {
                    // The key can contain folder parts, so the parent directory is created first
                    // if needed.
                    writeTo = Path.Combine(welmetor.ContainingDirectory.FullName, "assets", key);
                    dir = writeTo.Substring(0, writeTo.LastIndexOfAny(new char[] { '\\', '/' }));
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                        LogWriter("Created directory: " + dir, 2);
                    }
                    oldTex.Save(writeTo, ImageFormat.Png);
                    error = null;
                }
                catch (Exception e)
                {
                    LogWriter("An error has occurred while trying to transfer \"" + key + "\" to \"" + writeTo + "\": " + e?.ToString());
                    error = new Format.SystemExceptionError(e);
                }

                return error;
            }
            else
            {
                return welmetor.AddAsset(key, fullPath);
            }
        }

        #region Rhino_to_WelmeTor_JSON
        /// <summary>
        /// Builds the metadata record for one exported object. The name falls back to "[project]
        /// Rhino Object N", the Id is the caller's running object counter, and ResourceId is the
        /// object's Guid. Groups, user data descriptions, user dictionary entries and user strings
        /// are copied as parameters, each inside its own empty catch, so one failing entry is
        /// skipped without stopping the rest.
        /// </summary>
        private Format.Resources.Property CreatePropertyFromRhinoObject(ObjectAttributes objAttributes, int instanceId, string[] rhinoGroupNames)
        {
            Format.Resources.Property p = new Format.Resources.Property(null)
            {
                SourceType = "Rhino"
            };
            p.Name = !string.IsNullOrWhiteSpace(objAttributes.Name) ? objAttributes.Name : "[" + _projectName + "] Rhino Object " + instanceId;
            p.Id = instanceId;
            p.ResourceId = objAttributes.ObjectId.ToString();

            if (objAttributes.GroupCount > 0)
            {
                int[] groupList = objAttributes.GetGroupList();
                foreach (int g in groupList)
                {
                    try
                    {
                        // The group index g is used to index rhinoGroupNames. An index outside
                        // that array throws, and the catch skips that group.
                        p.AddParameter("Groups", g.ToString(), rhinoGroupNames[g].ToString());
                    }
                    catch
                    {
                    }
                }
            }

            for (int i = 0; i < objAttributes.UserData.Count; i++)
            {
                try
                {
                    p.AddParameter("UserData", i.ToString(), objAttributes.UserData[i].Description);
                }
                catch
                {
                }
            }

            foreach (string s in objAttributes.UserDictionary.Keys)
            {
                try
                {
                    // The parameter category is the user dictionary's own Name, and each value is
                    // stored through ToString.
                    p.AddParameter(objAttributes.UserDictionary.Name, s, objAttributes.UserDictionary[s].ToString());
                }
                catch
                {
                }
            }

            if (objAttributes.UserStringCount > 0)
            {
                System.Collections.Specialized.NameValueCollection userStrings = objAttributes.GetUserStrings();
                foreach (string s in userStrings.Keys)
                {
                    try
                    {
                        p.AddParameter("User Strings", s, userStrings[s]);
                    }
                    catch
                    {
                    }
                }
            }
            return p;
        }

        /// <returns>Either <code>null</code> or a valid Material json object.</returns>
        private static Format.Resources.Material CreateMaterialJsonFromRhino(RenderMaterial renderMaterial, int renderMatIndex, StreamWriter log = null)
        {
            // SimulateMaterial turns the render material into a classic Material. The key "r" plus
            // the render material's position, such as "r2" for the third one, keeps these keys
            // apart from the plain numeric keys of document materials in _matMap.
            Material tempMaterial = renderMaterial.SimulateMaterial(false);
            tempMaterial.Name = renderMaterial.Name;
            return CreateMaterialJsonFromRhino(tempMaterial, "r" + renderMatIndex, log);
        }

        /// <returns>Either <code>null</code> or a valid Material json object.</returns>
        private static Format.Resources.Material CreateMaterialJsonFromRhino(Material material, StreamWriter log = null)
        {
            // The key is the material's Index as text, so the default material built with Index -1
            // is stored under "-1".
            return CreateMaterialJsonFromRhino(material, material.Index.ToString(), log);
        }

        /// <summary>
        /// <para>Warning: has side effects.</para>
        /// </summary>
        /// <returns>Either <code>null</code> or a valid Material json object.</returns>
        private static Format.Resources.Material CreateMaterialJsonFromRhino(Material material, string modifiedMatIndex, StreamWriter log = null)
        {
            // Has side effects on three static maps. An unnamed material gets the first free name
            // among "(unnamed)", "(unnamed1)" and so on. A named material whose name is already in
            // _matDict is not exported again: its key is pointed at the existing id and null is
            // returned, so callers must skip null results.
            string name = material.Name;
            if (!material.HasName || string.IsNullOrWhiteSpace(name))
            {
                int unnamedCount = 1;
                name = "(unnamed)";
                while (_matDict.ContainsKey(name))
                {
                    name = string.Format(UNNAMED_TEMPLATE, unnamedCount++);
                }
            }
            else
            {
                if (_matDict.ContainsKey(name))
                {
                    // Dictionary.Add throws if the same key is added twice. Each key is added only
                    // once per export because ClearAllData empties the map at the start.
                    _matMap.Add(modifiedMatIndex, _matDict[name]);
                    return null;
                }
            }

            // A new id equals the number of names registered so far: the default material gets 0,
            // and the next new name gets 1.
            int matId = _matDict.Count;
            _matMap.Add(modifiedMatIndex, matId);
            _matDict.Add(name, matId);

            // Colour components are byte values cast to float, so they range from 0 to 255 rather
            // than 0 to 1; opaque pure red becomes [255, 0, 0, 255].
            Format.Resources.Material data = new Format.Resources.Material
            {
                Name = name,
                Id = matId,
                Source = new Format.Source()
                {
                    Type = Format.Source.Types.Rhino,
                    Version = Rhino.RhinoApp.Version.ToString()
                },
                Data = new Json.JsonObject()
                {
                    ["AmbientColor"] = new Json.JsonArray { new Json.JsonValue((float)material.AmbientColor.R), new Json.JsonValue((float)material.AmbientColor.G), new Json.JsonValue((float)material.AmbientColor.B), new Json.JsonValue((float)material.AmbientColor.A) },
                    ["DiffuseColor"] = new Json.JsonArray { new Json.JsonValue((float)material.DiffuseColor.R), new Json.JsonValue((float)material.DiffuseColor.G), new Json.JsonValue((float)material.DiffuseColor.B), new Json.JsonValue((float)material.DiffuseColor.A) },
                    ["SpecularColor"] = new Json.JsonArray { new Json.JsonValue((float)material.SpecularColor.R), new Json.JsonValue((float)material.SpecularColor.G), new Json.JsonValue((float)material.SpecularColor.B), new Json.JsonValue((float)material.SpecularColor.A) },
                    ["EmissionColor"] = new Json.JsonArray { new Json.JsonValue((float)material.EmissionColor.R), new Json.JsonValue((float)material.EmissionColor.G), new Json.JsonValue((float)material.EmissionColor.B), new Json.JsonValue((float)material.EmissionColor.A) },
                    ["ReflectionColor"] = new Json.JsonArray { new Json.JsonValue((float)material.ReflectionColor.R), new Json.JsonValue((float)material.ReflectionColor.G), new Json.JsonValue((float)material.ReflectionColor.B), new Json.JsonValue((float)material.ReflectionColor.A) },
                    ["TransparentColor"] = new Json.JsonArray { new Json.JsonValue((float)material.TransparentColor.R), new Json.JsonValue((float)material.TransparentColor.G), new Json.JsonValue((float)material.TransparentColor.B), new Json.JsonValue((float)material.TransparentColor.A) },
                    ["PreviewColor"] = new Json.JsonArray { new Json.JsonValue((float)material.PreviewColor.R), new Json.JsonValue((float)material.PreviewColor.G), new Json.JsonValue((float)material.PreviewColor.B), new Json.JsonValue((float)material.PreviewColor.A) },
                    ["FresnelIndexOfRefraction"] = new Json.JsonValue((float)material.FresnelIndexOfRefraction),
                    ["FresnelReflections"] = new Json.JsonValue(material.FresnelReflections),
                    ["Reflectivity"] = new Json.JsonValue((float)material.Reflectivity),
                    ["RefractionGlossiness"] = new Json.JsonValue((float)material.RefractionGlossiness),
                    ["Shine"] = new Json.JsonValue((float)material.Shine),
                    ["Transparency"] = new Json.JsonValue((float)material.Transparency),
                    ["Textures"] = new Json.JsonObject(),
                }
            };

            // Only enabled textures are exported, keyed by their texture type. A second texture of
            // the same type replaces the first in the Textures object.
            if(material.GetTextures().Length > 0)
            {
                if (log != null)
                {
                    LogWriter("Textures found: " + material.GetTextures().Length, 2);
                }
                for (int i = 0; i < material.GetTextures().Length; i++)
                {
                    Texture tex = material.GetTextures()[i];
                    if (tex.Enabled)
                    {
                        string texType = tex.TextureType.ToString();
                        data.Data["Textures"][texType] = new Json.JsonObject();
                        FileReference fileReference = tex.FileReference;
                        string rhinoTexturePath = fileReference.FullPath;
                        // The entry for this texture type is created before this check, so a
                        // texture whose file cannot be found still leaves an empty object under
                        // its type.
                        if (fileReference.FullPathStatus == FileReferenceStatus.FileNotFound)
                        {
                            LogWriter(log, "File cannot be found at: " + rhinoTexturePath, 4);
                            continue;
                        }
                        else
                        {
                            string relativePath = CreateTextureKeyFromFullPath(rhinoTexturePath, log);
                            // The first source path recorded for a key is kept, and later
                            // materials reuse it.
                            if (!_textureDict.ContainsKey(relativePath))
                            {
                                _textureDict[relativePath] = rhinoTexturePath;
                            }
                            data.Data["Textures"][texType]["Filename"] = new Json.JsonValue(relativePath);
                            data.Data["Textures"][texType]["TextureCombineMode"] = new Json.JsonValue(tex.TextureCombineMode.ToString());
                            tex.GetAlphaBlendValues(out double alphaConstant, out double alpha0, out double alpha1, out double alpha2, out double alpha3);
                            data.Data["Textures"][texType]["AlphaConstant"] = new Json.JsonValue((float)alphaConstant);
                            data.Data["Textures"][texType]["Alpha0"] = new Json.JsonValue((float)alpha0);
                            data.Data["Textures"][texType]["Alpha1"] = new Json.JsonValue((float)alpha1);
                            data.Data["Textures"][texType]["Alpha2"] = new Json.JsonValue((float)alpha2);
                            data.Data["Textures"][texType]["Alpha3"] = new Json.JsonValue((float)alpha3);
                            data.Data["Textures"][texType]["WrapU"] = new Json.JsonValue(tex.WrapU.ToString());
                            data.Data["Textures"][texType]["WrapV"] = new Json.JsonValue(tex.WrapV.ToString());
                            data.Data["Textures"][texType]["WrapW"] = new Json.JsonValue(tex.WrapW.ToString());
                            Transform rhinoUVW = tex.UvwTransform;
                            // The UVW transform is decomposed only when it is valid and set to be
                            // applied. RotationAngle is read before the repeat values, which need
                            // the angle it caches.
                            if (rhinoUVW.IsValid && tex.ApplyUvwTransform)
                            {
                                matrix.AssignLogger(log);
                                matrix.AssignTransform(rhinoUVW);
                                data.Data["Textures"][texType]["RotationAngle"] = new Json.JsonValue((float)matrix.RotationAngle);
                                data.Data["Textures"][texType]["U-Offset"] = new Json.JsonValue((float)matrix.UOffset);
                                data.Data["Textures"][texType]["V-Offset"] = new Json.JsonValue((float)matrix.VOffset);
                                data.Data["Textures"][texType]["U-Repeat"] = new Json.JsonValue((float)matrix.URepeatScale);
                                data.Data["Textures"][texType]["V-Repeat"] = new Json.JsonValue((float)matrix.VRepeatScale);
                            }
                        }
                    }
                }
            }
            data.GetStandardData(matId);
            return data;
        }
        #endregion

        /// <summary>
        /// Converts one Rhino mesh into a single exported mesh with one identity instance that
        /// carries meshId. A negative materialIndex means the material comes from the layer and is
        /// found through _layerMatIndexMap and _matMap. Any lookup miss falls back to the default
        /// material id, and every face is stored under that one material id.
        /// </summary>
        private static Format.Resources.Geometry.Mesh CreateMeshFromRhino(Mesh mesh, int meshId, int layerIndex, int materialIndex, bool skipNormal, StreamWriter log = null)
        {
            Format.Resources.Geometry.Mesh newMesh = new Format.Resources.Geometry.Mesh();
            newMesh.Instances.Add(new Format.Resources.Geometry.MeshInstance(meshId, Format.Resources.Geometry.Transform.Identity));

            List<Format.Resources.Geometry.Face> faces = new List<Format.Resources.Geometry.Face>();
            int exportedMatId = -1;
            if (materialIndex < 0)
            {
                if (_layerMatIndexMap.ContainsKey(layerIndex) && _layerMatIndexMap[layerIndex] != -1)
                {
                    int validMatIndex = _layerMatIndexMap[layerIndex];
                    // Every document material index is mapped by the material pass in ExportFile,
                    // which runs before any mesh is built, so a valid layer material index is
                    // found here.
                    exportedMatId = _matMap[validMatIndex.ToString()];
                }
                else
                {
                    exportedMatId = _matDict[DEFAULT_NAME];
                    LogWriter("ERROR: Cannot find corresponding material id for [MaterialIndex:" + materialIndex + "] and [LayerIndex:" + layerIndex + "]. Using DEFAULT material instead", 1);
                }
            }
            else
            {
                // A non-negative index that the material pass did not map, for example one for
                // which no material was registered, also falls back to the default material.
                if (_matDict.Keys.Count == 0 || !_matMap.ContainsKey(materialIndex.ToString()))
                {
                    exportedMatId = _matDict[DEFAULT_NAME];
                    LogWriter("ERROR: Cannot find corresponding material id for [MaterialIndex:" + materialIndex + "]. Using DEFAULT material instead", 1);
                }
                else
                {
                    exportedMatId = _matMap[materialIndex.ToString()];
                }
            }
            newMesh.FacesByMaterial.Add(exportedMatId, faces);

            // This is 0 for a freshly created mesh, so the face offsets below are zero. It keeps
            // indices correct relative to any vertices already present.
            int vertCount = newMesh.Vertices.Count;
            int normIndex = 0;
            // Texture coordinates are read by vertex index whenever the mesh has any, which
            // assumes one coordinate per vertex.
            bool hasTexCoords = mesh.TextureCoordinates.Count > 0;
            foreach (Point3f p in mesh.Vertices)
            {
                // When the caller has found that normals and vertices differ in count, every
                // normal is written as zero instead of being read.
                newMesh.Vertices.Add(CreateVertexFromRhino(p, skipNormal ? Vector3f.Zero : mesh.Normals[normIndex], hasTexCoords ? mesh.TextureCoordinates[normIndex] : new Point2f(0, 0)));
                normIndex++;
            }

            for (int j = 0; j < mesh.Faces.Count; j++)
            {
                MeshFace mf = mesh.Faces[j];
                if (mf.IsTriangle)
                {
                    // The winding order is reversed to (A, C, B), which makes up for the change of
                    // handedness that swapping Y and Z causes.
                    faces.Add(new Format.Resources.Geometry.Face(vertCount + mf.A, vertCount + mf.C, vertCount + mf.B)); // Swap the Y and Z coordinate.
                }
                else
                {
                    // Quads are split along their shorter diagonal. If AC measures 1.5 and BD
                    // measures 1.4, the split follows BD and gives (B, D, C) and (B, A, D);
                    // otherwise it follows AC and gives (A, C, B) and (A, D, C), both with
                    // reversed winding.
                    if (mesh.Vertices[mf.A].DistanceTo(mesh.Vertices[mf.C]) > mesh.Vertices[mf.B].DistanceTo(mesh.Vertices[mf.D]))
                    {
                        faces.Add(new Format.Resources.Geometry.Face(vertCount + mf.B, vertCount + mf.D, vertCount + mf.C));
                        faces.Add(new Format.Resources.Geometry.Face(vertCount + mf.B, vertCount + mf.A, vertCount + mf.D));
                    }
                    else
                    {
                        faces.Add(new Format.Resources.Geometry.Face(vertCount + mf.A, vertCount + mf.C, vertCount + mf.B)); // Swap the Y and Z coordinate.
                        faces.Add(new Format.Resources.Geometry.Face(vertCount + mf.A, vertCount + mf.D, vertCount + mf.C));
                    }
                }
            }
            return newMesh;
        }

        /// <summary>
        /// Exports a 3dm file to WelmeTor format i.e. Rhino to WelmeTor
        /// </summary>
        /// <param name="dir">The directory to save all the data into</param>
        /// <param name="name">The name of the project</param>
        /// <param name="doc">The active 3dm file to export</param>
        /// <param name="options">Options associated with writing the file</param>
        /// <param name="filename">The name of the 3dm file being saved</param>
        /// <returns>Returns a Rhino defined value informing of the status of writing the geometry</returns>
        public WriteFileResult ExportFile(string dir, string name, RhinoDoc doc, FileWriteOptions options, string filename, StreamWriter logger = null)
        {
            // The maps are static, so they are cleared before anything else to drop data from any
            // earlier export.
            ClearAllData();
            _projectName = name;
            int total = 0;
            int max = 1;
            // ExportForm must already exist here, because it is used without a null check.
            ExportForm.UpdatePercentage(1);

            log = logger;
            if (log != null)
            {
                log.AutoFlush = true;
            }

            Format.Error error;
            Format.WelmeTor welmetor = null;
            // Creates the package in dir. Any error ends the export with Failure before a
            // transaction has been opened.
            error = Format.WelmeTor.NewRhino(Rhino.RhinoApp.Version.ToString(), _projectName, new DirectoryInfo(dir), out welmetor);
            if (error != null)
            {
                return WriteFileResult.Failure;
            }

            // On success the transaction is ended with Commit; on cancel the package is only
            // closed, without a commit.
            welmetor.BeginTransaction();

            // Print log
            LogWriter("Project Name: " + _projectName + "\n\n");
            LogWriter("Dir saved to: " + dir);
            LogWriter("Object count: " + doc.Objects.Count);

            Format.Resources.Geometry.Document json = new Format.Resources.Geometry.Document();
            string layerName = DEFAULT_NAME;

            // ----- Start Layer -----
            LogWriter("Layer count: " + doc.Layers.Count);
            // Every layer, deleted ones included, is appended, so each position in _layerList
            // matches doc.Layers and objects' LayerIndex. Deleted layers are filtered out only
            // when layers are added to the package at the end.
            foreach (Layer l in doc.Layers)
            {
                if (IsCancelled) { break; }
                int index = _layerList.Count;
                int matIndex = -1;
                layerName = l.HasName ? l.Name : "Layer";

                LogWriter("Layer " + index + ": " + layerName);

                // As some Objects does not know their own Material,
                // we must get the Material at the Layer level.
                // In order to properly assign a material to objects that rely on their layer to know
                // the applicable material (i.e., "RenderMaterialSource.ByLayer"), maintain a list
                // with in which the material id is saved with the corresponding layer so that when 
                // the objects are to be created, they can be added under a valid material category
                // instead of relying on the object.Material at the time of exporting. 
                if (l.RenderMaterialIndex >= 0 && l.RenderMaterialIndex < doc.Materials.Count)
                {
                    // Only indices that fall inside doc.Materials are kept. Any other layer keeps
                    // -1, and its by-layer meshes fall back to the default material.
                    matIndex = l.RenderMaterialIndex;
                    _layerMatToColorMap[l.RenderMaterialIndex] = l.Color;
                }
                _layerMatIndexMap.Add(index, matIndex);
                _layerList.Add(new Format.Resources.Layer(layerName, l.IsVisible));
                LogWriter("Layer index: " + l.RenderMaterialIndex + " is using Id: " + matIndex, 1);
            }
            // A document with no layers still gets one visible Default layer.
            if (_layerList.Count == 0)
            {
                _layerList.Add(new Format.Resources.Layer(DEFAULT_NAME, true));
            }
            // END Layer -----

            {
                // Creates the default Material used as fallback reference.
                Material nullMaterial = new Material()
                {
                    Name = DEFAULT_NAME,
                    Index = -1
                };
                // Registered before the document materials so that it gets id 0 and the key "-1".
                // A document material also named "Default" is then merged into this id through the
                // name check.
                Format.Resources.Material materialJson = CreateMaterialJsonFromRhino(nullMaterial, log);
                if(materialJson != null)
                {
                    welmetor.AddMaterial(materialJson);
                }
            }

            LogWriter("Material count in doc.Materials = " + doc.Materials.Count);
            {
                List<Format.Resources.Material> ConsolidatedMaterialsList = new List<Format.Resources.Material>();
                // Returns materials data.
                foreach (Material material in doc.Materials)
                {
                    if(IsCancelled) { break; }
                    // A null result means the material's name was already exported; its index has
                    // still been mapped to the existing id.
                    Format.Resources.Material materialJson = CreateMaterialJsonFromRhino(material, log);
                    if(materialJson != null)
                    {
                        // Materials used by a layer also carry that layer's colour, on the same
                        // 0–255 scale as the other colours.
                        if (_layerMatToColorMap.ContainsKey(material.Index))
                        {
                            System.Drawing.Color layerColor = _layerMatToColorMap[material.Index];
                            materialJson.Data["LayerShadedColor"] = new Json.JsonArray() { new Json.JsonValue((float)layerColor.R), new Json.JsonValue((float)layerColor.G), new Json.JsonValue((float)layerColor.B), new Json.JsonValue((float)layerColor.A) };
                        }
                        ConsolidatedMaterialsList.Add(materialJson);
                    }
                }
                welmetor.AddMaterials(ConsolidatedMaterialsList);
                ConsolidatedMaterialsList.Clear();
                // Returns render materials data.
                int renderMatIndex = 0;
                List<Format.Resources.Material> RenderMaterials = new List<Format.Resources.Material>();
                // The counter advances even when null is returned, so each "r" key follows the
                // render material's position in the enumeration.
                foreach (RenderMaterial material in doc.RenderMaterials)
                {
                    Format.Resources.Material materialJson = CreateMaterialJsonFromRhino(material, renderMatIndex++, log);
                    if(materialJson != null)
                    {
                        RenderMaterials.Add(materialJson);
                    }
                }
                welmetor.AddMaterials(RenderMaterials);
                RenderMaterials.Clear();
            }

            // Textures gathered during both material passes are copied into the package now. A
            // failure is logged and the export continues.
            foreach (KeyValuePair<string, string> item in _textureDict)
            {
                if(IsCancelled) { break; }
                Format.Error error1 = AddAssetToWelmeTor(welmetor, item.Key, log);
                if(error1 != null)
                {
                    LogWriter("Error while storing texture " + item.ToString() + " " + error1 + ": " + error1.Message);
                }
                else
                {
                    LogWriter("Added texture " + item.ToString(), 2);
                }
            }

            ExportForm.UpdatePercentage(2);

            // Loops through the objects
            int meshLoop = 0;
            int objLoop = 0;
            // The names are indexed by group index, which is how CreatePropertyFromRhinoObject
            // looks them up.
            string[] rhinoGroupNames = doc.Groups.GroupNames(true);

            // Estimate for progress purposes
            total = 0;
            max = 0;
            // The progress total is every mesh of every object plus one per instance definition.
            // With 49 meshes and 1 definition, max is 50, and after 25 steps the bar shows
            // (int)(98×25/50)+2 = 51.
            foreach (RhinoObject ro in doc.Objects)
            {
                max += ro.GetMeshes(MeshType.Any).Length;
            }
            max += doc.InstanceDefinitions.Count;
            // Keeps the percentage division from dividing by zero when there is nothing to count.
            if (max == 0)
            {
                max = 1;
            }

            foreach (RhinoObject rhinoObject in doc.Objects)
            {
                if(IsCancelled) { break; }
                Mesh[] listOfMeshesOfObject = rhinoObject.GetMeshes(MeshType.Any);
                foreach (Mesh mesh in listOfMeshesOfObject)
                {
                    if(IsCancelled) { break; }

                    // % estimate report
                    total++;
                    ExportForm.UpdatePercentage((int)(98.0f * total / max) + 2);

                    // For block references the instance transform is only logged here. Instanced
                    // geometry is exported in the definitions pass below.
                    InstanceReferenceGeometry irg = rhinoObject.Geometry as InstanceReferenceGeometry;
                    if (irg != null && irg.IsValid)
                    {
                        LogWriter(GetTransformString(CreateTransformFromRhino(irg.Xform), 1));
                    }

                    bool skipNormal = false;
                    // When normals and vertices differ in count, CreateMeshFromRhino writes zero
                    // normals instead of indexing past the end of the normal list.
                    if (mesh.Vertices.Count != mesh.Normals.Count)
                    {
                        LogWriter("WARNING: Mesh encountered Vertex count (" + mesh.Vertices.Count + ") =/= normal count (" + mesh.Normals.Count + ")");
                        skipNormal = true;
                    }

                    // A negative MaterialIndex from GetMaterial(true) sends CreateMeshFromRhino to
                    // the layer lookup.
                    Format.Resources.Geometry.Mesh meshJson = CreateMeshFromRhino(mesh, meshLoop, rhinoObject.Attributes.LayerIndex, rhinoObject.GetMaterial(true).MaterialIndex, skipNormal, log);
                    json.Meshes.Add(meshJson);
                    ExportForm.AddMesh();
                    ExportForm.AddInstance();
                    // The object's LayerIndex addresses _layerList directly because its order
                    // mirrors doc.Layers.
                    _layerList[rhinoObject.Attributes.LayerIndex].AddMeshInstance(meshLoop, 0);

                    Format.Resources.Property property = CreatePropertyFromRhinoObject(rhinoObject.Attributes, objLoop, rhinoGroupNames);
                    welmetor.AddProperty(property);

                    // Both counters advance together here. In the definitions pass objLoop
                    // advances once per reference, so the two can drift apart there.
                    meshLoop++;
                    objLoop++;
                }
            }

            int numberOfInstances = doc.InstanceDefinitions.Count;
            LogWriter("Number of instances: " + numberOfInstances);
            {
                if (numberOfInstances != 0)
                {
                    // Each definition's meshes are exported once. They get one MeshInstance per
                    // reference, carrying that reference's transform, in place of the single
                    // identity instance.
                    foreach (InstanceDefinition idef in doc.InstanceDefinitions)
                    {
                        if(IsCancelled) { break; }

                        // % estimate report
                        total++;
                        ExportForm.UpdatePercentage((int)(98.0f * total / max) + 2);

                        // References are fetched once per definition and reused for every mesh of
                        // that definition.
                        RhinoObject[] idefObjs = idef.GetObjects();
                        InstanceObject[] instObjs = idef.GetReferences(1);
                        int referenceCount = instObjs.Length;
                        foreach (RhinoObject rhinoObject in idefObjs) // Iterates through Objects of this Instance
                        {
                            if(IsCancelled) { break; }
                            foreach (Mesh oldMesh in rhinoObject.GetMeshes(MeshType.Any))
                            {
                                //Parsing this instance data as a mesh.

                                Format.Resources.Geometry.Mesh newMesh = CreateMeshFromRhino(oldMesh, meshLoop, rhinoObject.Attributes.LayerIndex, rhinoObject.GetMaterial(true).MaterialIndex, oldMesh.Vertices.Count != oldMesh.Normals.Count, log);
                                // Removes the identity instance that CreateMeshFromRhino adds, so
                                // only real references remain. A definition with no references
                                // leaves a mesh with no instances.
                                newMesh.Instances.Clear();
                                for (int j = 0; j < referenceCount; j++)
                                {
                                    InstanceObject io = instObjs[j];
                                    Point3d insertionPoint = io.InsertionPoint;
                                    Format.Resources.Geometry.Transform newTransform = CreateTransformFromRhino(io.InstanceXform);
                                    newMesh.Instances.Add(new Format.Resources.Geometry.MeshInstance(meshLoop, newTransform));
                                    // The layer comes from the reference's attributes, not from
                                    // the object inside the definition, and j records which
                                    // reference this is.
                                    _layerList[io.Attributes.LayerIndex].AddMeshInstance(meshLoop, j);
                                    ExportForm.AddInstance();
                                    // Properties
                                    Format.Resources.Property property = CreatePropertyFromRhinoObject(io.Attributes, objLoop, rhinoGroupNames);
                                    welmetor.AddProperty(property);
                                    objLoop++;
                                }
                                // Each mesh is added once, after all its references are attached,
                                // and meshLoop moves on to the next mesh id.
                                json.Meshes.Add(newMesh);
                                meshLoop++;
                            }
                        }
                    }
                }
                // Named views take the progress bar from 95 to 97.5 percent.
                LogWriter("Viewport count = " + doc.NamedViews.Count);
                total = 0;
                max = doc.NamedViews.Count;
                if (max == 0)
                {
                    max = 1;
                }
                foreach (ViewInfo NamedView in doc.NamedViews)
                {
                    total++;
                    // Unlike the mesh loop, this uses the float overload of UpdatePercentage.
                    ExportForm.UpdatePercentage(2.5f * total / max + 95f);
                    welmetor.AddViewport(new Format.Resources.Viewport()
                    {
                        Name = NamedView.Name,
                        WorldPosition = CreateVector3FromRhino(NamedView.Viewport.CameraLocation),
                        ForwardDirection = CreateVector3FromRhino(NamedView.Viewport.CameraDirection),
                        UpDirection = CreateVector3FromRhino(NamedView.Viewport.CameraUp)
                    });
                    LogWriter(NamedView.Name, 2);
                }

                // Layers take the progress bar from 97.5 to 100 percent.
                max = _layerList.Count;
                if (max == 0)
                {
                    max = 1;
                }
                // Layer adding to WelmeTor
                for (int i = 0; i < _layerList.Count; i++)
                {
                    if(IsCancelled) { break; }
                    ExportForm.UpdatePercentage(2.5f * i / max + 97.5f);

                    // Layers that have been deleted in the document are not exported.
                    if (!doc.Layers[i].IsDeleted)
                    {
                        // A layer that fails to be added is logged and the export continues.
                        Format.Error error1 = welmetor.AddLayer(_layerList[i]);
                        if (error1 != null)
                        {
                            LogWriter("Layer [" + _layerList[i].Name + "] has problem " + error1?.ToString() + ": " + error1.Message);
                        }
                        else
                        {
                            LogWriter("Layer [" + _layerList[i].Name + "]'s has " + _layerList[i].MeshInstances.Count + " mesh instances");
                        }
                    }
                }
                ExportForm.UpdatePercentage(100);
                // On cancel the package is closed without Commit and the geometry is never
                // written.
                if (IsCancelled)
                {
                    welmetor.Close();
                }
                else
                {
                    // A geometry error is only logged: Commit still runs and the export still ends
                    // with Success.
                    Format.Error error2 = welmetor.AddGeometry(json);
                    if (error2 != null)
                    {
                        LogWriter("WelmeTor has problem writing Geometry. " + error2?.ToString() + ": " + error2.Message);
                    }
                    else
                    {
                        LogWriter("Successfully written Geometry to WelmeTor");
                    }

                    welmetor.Commit();
                    // Measured after Commit so the size includes everything that was written.
                    _size = welmetor.SizeOnDiskMB();
                    LogWriter("Size: " + _size);
                    welmetor.Close();
                }
                ClearAllData();
                // Only cancellation makes this method return Failure at this point.
                if (IsCancelled)
                {
                    return WriteFileResult.Failure;
                }
                return WriteFileResult.Success;
            }
        }

        /// <summary>
        /// Chooses the output folder and the project name. Work-dir mode writes next to the
        /// document in a folder named after the project. Library mode writes to a new, randomly
        /// named folder inside the library.
        /// </summary>
        public void GetProjectData(RhinoDoc doc, bool useWorkDir, out string directory, out string name)
        {
            directory = string.Empty;
            if (useWorkDir)
            {
                // Tries the folder of the active document's path, then Rhino's working folder,
                // then the process's current directory. It reads RhinoDoc.ActiveDoc rather than
                // the doc argument.
                directory = !string.IsNullOrWhiteSpace(RhinoDoc.ActiveDoc.Path) ? RhinoDoc.ActiveDoc.Path.Substring(0, RhinoDoc.ActiveDoc.Path.LastIndexOfAny(new char[] { '\\', '/' })) : !string.IsNullOrWhiteSpace(ApplicationSettings.FileSettings.WorkingFolder) ? ApplicationSettings.FileSettings.WorkingFolder : Environment.CurrentDirectory;
            }
            else
            {
                // An existing LibraryToUse takes priority over the standard library folder.
                if (LibraryToUse != null && LibraryToUse.Exists)
                {
                    directory = LibraryToUse.FullName;
                }
                else
                {
                    directory = Format.WelmeTor.LibraryDirectoryInfo.FullName;
                }
            }

            name = doc.Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Removes the extension, so "Tower.3dm" becomes "Tower". This expects the name to
                // contain a dot.
                name = name.Substring(0, name.LastIndexOf('.'));
            }
            else
            {
                // An unnamed document falls back to the last file reported as read in the command
                // history.
                name = GetLastFileSuccessfullyRead();
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Only when the folder fell back to the current directory is it replaced by
                    // the folder of that file.
                    if (directory.Equals(Environment.CurrentDirectory))
                    {
                        directory = name.Substring(0, name.LastIndexOfAny(new char[] { '\\', '/' }));
                    }
                    // Keeps the file name without folder or extension, so "D:\m\a.3dm" becomes
                    // "a".
                    name = name.Substring(0, name.LastIndexOf('.')).Substring(name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                }
                else
                {
                    name = "Untitled";
                }
            }

            // Adds a numeric suffix until the folder is free: if "Tower" exists, "Tower0" is
            // tried, then "Tower1". The project name gets the same suffix as the folder.
            if (useWorkDir)
            {
                directory = Path.Combine(directory, name);
                string originalDirectory = directory;
                string originalName = name;
                int counter = 0;
                while (Directory.Exists(directory))
                {
                    directory = originalDirectory + counter;
                    name = originalName + counter;
                    counter++;
                }
            }
            else
            {
                // Folder names are hashes of new Guids, drawn again until one is unused.
                string workingDirectory = directory;
                do
                {
                    directory = Path.Combine(workingDirectory, Format.Util.Sha1Short.Encode(Guid.NewGuid().ToString()));
                } while (Directory.Exists(directory));
            }
        }

        /// <summary>
        /// Wraps the whole export so that any exception is reported through Format.Util.Exceptions
        /// and returns Failure. On success it also records the duration and output size.
        /// </summary>
        public Result RunCommandAndCatchException(RhinoDoc doc, RunMode mode, bool useWorkDir, bool useLog = true)
        {
            // Fixes the culture for this thread, so numbers turned into text here, such as in log
            // lines, use "." as the decimal separator whatever the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                GetProjectData(doc, useWorkDir, out string directory, out string name);
                Result r = RunCommand(doc, name, directory, mode, useWorkDir, useLog);
                // Size in kilobytes, computed as bytes / 1000. A cancelled export has already
                // deleted its folder, and GetDirectorySize then returns 0.
                int size = (int)(GetDirectorySize(new DirectoryInfo(directory)) / 1000.0);

                // Duration is recorded in whole seconds.
                Format.Util.Utilizations.Write(Format.Util.Utilizations.SourceType.PLUGIN_RHINO, (int)(timer.ElapsedMilliseconds / 1000), "[Rhino] " + name, size);

                return r;
            }
            catch (Exception e)
            {
                var currentMethod = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod();
                Format.Util.Exceptions.Write(Format.Util.Exceptions.SourceType.PLUGIN_RHINO, $"Revit [Export/{currentMethod}]", e.Message, e.StackTrace);
            }

            return Result.Failure;
        }

        /// <summary>
        /// Shows progress, opens the log, rescales the model to meters, runs ExportFile, reports
        /// the outcome and restores the units. On cancel it also deletes the output folder. Export
        /// exceptions are caught here, so unit restore and cleanup still run.
        /// </summary>
        public Result RunCommand(RhinoDoc doc, string name, string directory, RunMode mode, bool useWorkDir, bool useLog = true)
        {
            Result r = Result.Success;

            // The form is shown modally on its own thread, so its message loop keeps running while
            // the export works on this thread. ExportFile polls its cancel state through
            // IsCancelled.
            ExportForm = new UI.Exporting(doc.Name);
            System.Threading.Thread thread = new System.Threading.Thread(
                () =>
                {
                    ExportForm.ShowDialog();
                });
            // Windows Forms dialogs need a single-threaded apartment thread.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();

            StreamWriter logger = null;
            if (useLog)
            {
                string libraryDir = Format.WelmeTor.LocalLowDirectoryInfo.FullName;
                if (!Directory.Exists(libraryDir))
                {
                    Directory.CreateDirectory(libraryDir);
                }
                // The log is opened in the LocalLow folder, which is created first if needed.
                // StreamWriter replaces any earlier log file of the same name.
                logger = new StreamWriter(Path.Combine(libraryDir, "rhino_export_log.txt"));
                LogWriter("Exporting the project [" + name + "] to [" + directory + "] library", 0);
            }

            // Adjust scale to meter
            UnitSystem us = doc.ModelUnitSystem;
            // With scaling on, AdjustModelUnitSystem also scales the geometry, so a 2500 mm length
            // becomes 2.5 m. That keeps coordinates in line with TOLERANCE, which is given in
            // meters.
            bool scale = true;
            if (us != UnitSystem.Meters)
            {
                string str = "Setting scale to from '" + us + "' to 'Meters'...";
                LogWriter(str, 0);
                RhinoApp.CommandLineOut.WriteLine(str);
                doc.AdjustModelUnitSystem(UnitSystem.Meters, scale);
            }
            else
            {
                LogWriter("No scaling modification necessary", 0);
            }

            if (useWorkDir)
            {
                RhinoApp.CommandLineOut.WriteLine("WelmeTor has begun exporting to the folder \"" + directory + "\"");
            }
            else
            {
                RhinoApp.CommandLineOut.WriteLine("WelmeTor has begun exporting to WelmeTor library...");
            }

            WriteFileResult wfr = WriteFileResult.Failure;
            
            try
            {
                System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                // The project name is also passed as the file name argument.
                wfr = Instance.ExportFile(directory, name, doc, new FileWriteOptions(), name, logger);
                timer.Stop();

                if (wfr == WriteFileResult.Success)
                {
                    // Analytics are sent only when the export succeeds.
                    Format.Util.Analytics.Write("import", new Dictionary<string, string>()
                        {
                            { "source", "rhino" },
                            { "client_type", "plugin" }
                        },
                        new Dictionary<string, object>() {
                            { "size", _size },
                            { "duration", timer.ElapsedMilliseconds / 1000f },
                            { "file_name", name}
                        });
                }
            }
            catch (Exception e)
            {
                // A thrown exception leaves wfr at Failure, and the code below still restores
                // units and cleans up.
                LogWriter("ERROR: " + e?.ToString() + ". " + e.Message, 0);
                RhinoApp.CommandLineOut.WriteLine("ERROR: " + e?.ToString() + ". " + e.Message);
            }

            // Both modes print the result to the command line, but only work-dir mode also shows a
            // message box with the folder.
            if (wfr == WriteFileResult.Success)
            {
                string msg = useWorkDir ? "WelmeTor has successfully exported project to \"" + directory + "\"" : "WelmeTor has successfully exported project.";
                RhinoApp.CommandLineOut.WriteLine(msg);
                if (useWorkDir)
                {
                    Rhino.UI.Dialogs.ShowMessage(msg, "Success!");
                }
            }
            else if (IsCancelled)
            {
                RhinoApp.CommandLineOut.WriteLine("WelmeTor export has been cancelled");
                r = Result.Failure;
            }
            else
            {
                RhinoApp.CommandLineOut.WriteLine("WelmeTor has failed to export project");
                r = Result.Failure;
            }

            // Runs on success, failure and cancel alike, so the document always gets its original
            // unit system back.
            if (us != UnitSystem.Meters)
            {
                string str = "Returning scale to original '" + us + "'...";
                LogWriter(str, 0);
                RhinoApp.CommandLineOut.WriteLine(str);
                doc.AdjustModelUnitSystem(us, scale);
            }
            // The log is closed here because ClearAllData only drops its reference.
            if (logger != null)
            {
                logger.Close();
            }
            // A cancelled export removes the partly written folder: its files first, then its
            // subfolders, then the folder itself. Any failure here is swallowed.
            if (IsCancelled)
            {
                try
                {
                    if (Directory.Exists(directory))
                    {
                        DirectoryInfo d = new DirectoryInfo(directory);

                        foreach (FileInfo file in d.EnumerateFiles())
                        {
                            file.Delete();
                        }
                        foreach (DirectoryInfo dir in d.EnumerateDirectories())
                        {
                            dir.Delete(true);
                        }
                        d.Delete(true);
                    }
                }
                catch
                {
                    // Some files may still be in use, which will cause the upload folder to not be immediately deleted.
                }
            }
            // Closing the form ends the ShowDialog call on the progress thread.
            if (ExportForm != null)
            {
                ExportForm.Close();
            }

            return r;
        }
    }
}
