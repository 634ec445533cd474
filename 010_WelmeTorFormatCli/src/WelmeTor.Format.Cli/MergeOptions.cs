/*
 * Implements a command-line "merge" verb that combines two or more project directories into one
 * new project written to an output directory. Consume checks and opens each input, and then Merge
 * builds the combined project inside one transaction. For each input in turn, Merge copies
 * manifests, backend tables, assets, materials, properties, geometry, prefabs, layers, viewports,
 * grid lines, levels and metadata. Ids that must stay unique are renumbered with counters shared
 * across all inputs, and references to them in meshes, layers and viewports are rewritten through
 * per-project old-to-new maps. The first input with a non-empty GUID is the base: its transform
 * metadata and optional site information set the coordinate frame, and the nested Matrix4 helper
 * maps every other project's geometry into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using CommandLine;
using Newtonsoft.Json;

namespace WelmeTor.Format.Cli
{
    /// <summary>
    /// Options bound by the CommandLine parser for the merge verb; Consume runs the command and
    /// returns 0 on success and 1 on any failure.
    /// </summary>
    [Verb("merge", HelpText = "Optimize WelmeTor project.")]
    class MergeOptions : IVerbOptions
    {
        #region Helper Class

        /// <summary>
        /// A 4x4 matrix of doubles indexed [row, column] and used with column vectors. A point is
        /// transformed as m * v, so in a product A * B the right-hand matrix is applied first. The
        /// translation sits in the last column at [0,3], [1,3] and [2,3].
        /// </summary>
        internal class Matrix4
        {
            /// <summary>
            /// Starts as all zeros; the multiplication operators rely on this because they
            /// accumulate with += into a fresh instance.
            /// </summary>
            private readonly double[,] _matrix = new double[4, 4];

            /// <summary>
            /// Each access builds a new instance, so callers can change the result without
            /// affecting any other identity matrix.
            /// </summary>
            public static Matrix4 Identity => new Matrix4
            {
                [0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1
            };

            /// <summary>
            /// Indices must be 0..3; anything else throws IndexOutOfRangeException from the backing
            /// array.
            /// </summary>
            public double this[int x, int y]
            {
                get => this._matrix[x, y];
                set => this._matrix[x, y] = value;
            }

            /// <summary>
            /// Deep copy: the new matrix has its own array, so later writes to either matrix do not
            /// affect the other.
            /// </summary>
            public Matrix4 Copy()
            {
                Matrix4 copy = new Matrix4();

                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        copy[i, j] = this[i, j];
                    }
                }

                return copy;
            }

            /// <summary>
            /// Cofactor expansion along the bottom row, written out in full; a result of zero means
            /// the matrix has no inverse.
            /// </summary>
            public double Determinant()
            {
                var m00 = this[0, 0];
                var m01 = this[0, 1];
                var m02 = this[0, 2];
                var m03 = this[0, 3];
                var m10 = this[1, 0];
                var m11 = this[1, 1];
                var m12 = this[1, 2];
                var m13 = this[1, 3];
                var m20 = this[2, 0];
                var m21 = this[2, 1];
                var m22 = this[2, 2];
                var m23 = this[2, 3];
                var m30 = this[3, 0];
                var m31 = this[3, 1];
                var m32 = this[3, 2];
                var m33 = this[3, 3];

                return m30 * (m03 * m12 * m21 - m02 * m13 * m21 - m03 * m11 * m22 + m01 * m13 * m22 + m02 * m11 * m23 - m01 * m12 * m23)
                       + m31 * (m00 * m12 * m23 - m00 * m13 * m22 + m03 * m10 * m22 - m02 * m10 * m23 + m02 * m13 * m20 - m03 * m12 * m20)
                       + m32 * (m00 * m13 * m21 - m00 * m11 * m23 - m03 * m10 * m21 + m01 * m10 * m23 + m03 * m11 * m20 - m01 * m13 * m20)
                       + m33 * (-m02 * m11 * m20 - m00 * m12 * m21 + m00 * m11 * m22 + m02 * m10 * m21 - m01 * m10 * m22 + m01 * m12 * m20);
            }

            /// <summary>
            /// Row-by-column product: result[i,j] is the sum over k of m1[i,k] * m2[k,j]. The
            /// product is not commutative, so operand order decides which transform reaches a
            /// vector first.
            /// </summary>
            public static Matrix4 operator *(Matrix4 m1, Matrix4 m2)
            {
                var result = new Matrix4();

                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        for (int k = 0; k < 4; ++k)
                        {
                            result[i, j] += m1[i, k] * m2[k, j];
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Scales all sixteen entries, including the bottom row and the translation column.
            /// </summary>
            public static Matrix4 operator *(Matrix4 m1, double scale)
            {
                var result = new Matrix4();

                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        result[i, j] += m1[i, j] * scale;
                    }
                }

                return result;
            }

            /// <summary>
            /// Treats v as the homogeneous point (x, y, z, 1), multiplies, then divides x, y and z
            /// by the resulting fourth component. For a matrix whose bottom row is 0 0 0 1 that
            /// component is 1, so the result equals GetTransformedPosition with the offset applied.
            /// Each term is narrowed to float before it is summed.
            /// </summary>
            public static Vector3 operator *(Matrix4 m, Vector3 v)
            {
                var a = new float[4, 1];
                var b = new[,] {{v.X}, {v.Y}, {v.Z}, {1}};

                for (var i = 0; i < 4; ++i)
                {
                    for (var j = 0; j < 1; ++j)
                    {
                        for (var k = 0; k < 4; ++k)
                        {
                            a[i, j] += (float) (m[i, k] * b[k, j]);
                        }
                    }
                }

                // If the fourth component comes out zero, float division yields infinity or NaN
                // here rather than throwing.
                return new Vector3(a[0, 0] / a[3, 0], a[1, 0] / a[3, 0], a[2, 0] / a[3, 0]);
            }

            /// <summary>
            /// Inverts the matrix as an affine transform: only the upper 3x3 block and the
            /// translation column are read, and the bottom row of the result is fixed to 0 0 0 1.
            /// Returns null when the 3x3 determinant is near zero or when any step throws.
            /// </summary>
            public Matrix4 Inverse()
            {
                try
                {
                    var inverse = new Matrix4();

                    // 2x2 minors of rows 1 and 2, reused both for the 3x3 determinant and for the
                    // first column of the inverse.
                    var A2323 = _matrix[1, 1] * _matrix[2, 2] - _matrix[2, 1] * _matrix[1, 2];
                    var A1323 = _matrix[1, 0] * _matrix[2, 2] - _matrix[1, 2] * _matrix[2, 0];
                    var A1223 = _matrix[1, 0] * _matrix[2, 1] - _matrix[1, 1] * _matrix[2, 0];
                    // Determinant of the upper-left 3x3 block, expanded along row 0.
                    var det = _matrix[0, 0] * A2323 - _matrix[0, 1] * A1323 + _matrix[0, 2] * A1223;

                    // A singular rotation and scale block has no inverse, and null signals this to
                    // the caller.
                    if (Math.Abs(det) < float.Epsilon)
                    {
                        return null;
                    }

                    // Each 3x3 entry below is a cofactor times 1/det, which is the adjugate scaled
                    // by the reciprocal of the determinant.
                    var detInv = 1 / det;
                    inverse[0, 0] = detInv * A2323;
                    inverse[0, 1] = detInv * (_matrix[0, 2] * _matrix[2, 1] - _matrix[0, 1] * _matrix[2, 2]);
                    inverse[0, 2] = detInv * (_matrix[0, 1] * _matrix[1, 2] - _matrix[0, 2] * _matrix[1, 1]);
                    // The inverse translation is minus the inverted 3x3 block applied to the
                    // original translation. For a pure translation of (5, 0, 0) this gives (-5, 0,
                    // 0).
                    inverse[0, 3] = -1 * (inverse[0, 0] * _matrix[0, 3] + inverse[0, 1] * _matrix[1, 3] + inverse[0, 2] * _matrix[2, 3]);

                    inverse[1, 0] = detInv * -1 * A1323;
                    inverse[1, 1] = detInv * (_matrix[0, 0] * _matrix[2, 2] - _matrix[0, 2] * _matrix[2, 0]);
                    inverse[1, 2] = detInv * (_matrix[1, 0] * _matrix[0, 2] - _matrix[0, 0] * _matrix[1, 2]);
                    inverse[1, 3] = -1 * (inverse[1, 0] * _matrix[0, 3] + inverse[1, 1] * _matrix[1, 3] + inverse[1, 2] * _matrix[2, 3]);

                    inverse[2, 0] = detInv * A1223;
                    inverse[2, 1] = detInv * (_matrix[2, 0] * _matrix[0, 1] - _matrix[0, 0] * _matrix[2, 1]);
                    inverse[2, 2] = detInv * (_matrix[0, 0] * _matrix[1, 1] - _matrix[1, 0] * _matrix[0, 1]);
                    inverse[2, 3] = -1 * (inverse[2, 0] * _matrix[0, 3] + inverse[2, 1] * _matrix[1, 3] + inverse[2, 2] * _matrix[2, 3]);

                    // The bottom row is forced to 0 0 0 1 whatever the source holds, so no
                    // projective terms survive in the inverse.
                    inverse[3, 0] = 0.0;
                    inverse[3, 1] = 0.0;
                    inverse[3, 2] = 0.0;
                    inverse[3, 3] = 1.0;

                    return inverse;
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Copies all sixteen entries into a Transform with the same [row, column] indexing and
            /// narrows each one from double to float.
            /// </summary>
            public Transform AsTransform()
            {
                var transform = Transform.Identity;
                
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        transform[i, j] = (float) this[i, j];
                    }
                }
                
                return transform;
            }

            /// <summary>
            /// Get the transformed position from a matrix. The transformed position is the dot product of the
            /// original point and all but the last column of the matrix
            /// </summary>
            /// <param name="original">Original coordinates</param>
            /// <param name="applyOffset">Should this apply the offset/translation included in the last column?</param>
            public Vector3 GetTransformedPosition(Vector3 original, bool applyOffset = true)
            {
                /* --------------------------------
                 *  | x' |   | 1    | x^j ... |      |
                 *  | y' | = | y^j dot    Xmat    |
                 *  | z' |   | z^j ... |      |      | 
                 *  | 1  |             
                 *  --------------------------------
                 *  x' = (x^j * Xmat[0,0] + y^j * Xmat[0,1] + z^j * Xmat[0,2]) + Xmat[0,3](offset)
                 *  y' = (x^j * Xmat[1,0] + y^j * Xmat[1,1] + z^j * Xmat[1,2]) + Xmat[1,3](ofsset)
                 *  z' = (x^j * Xmat[2,0] + y^j * Xmat[2,1] + z^j * Xmat[2,2]) + Xmat[2,3](offset)
                 */
                var origCoords = new double[] {original.X, original.Y, original.Z};
                // Example: with [0,3] = 5 and an otherwise identity matrix, (1, 2, 3) becomes (6,
                // 2, 3), or stays (1, 2, 3) when applyOffset is false. Unlike the Vector3
                // operator, this method never divides by a fourth component.
                var transformedCoords = new double[3];

                for (int i = 0; i < 3; i++)
                {
                    // Each coordinate starts from its translation term, or from zero, and then
                    // adds the row's dot product with the original point.
                    transformedCoords[i] = applyOffset ? this[i, 3] : 0.0;

                    for (int j = 0; j < 3; j++)
                    {
                        transformedCoords[i] = transformedCoords[i] + origCoords[j] * this[i, j];
                    }
                }

                return new Vector3((float) transformedCoords[0], (float) transformedCoords[1],
                    (float) transformedCoords[2]);
            }

            /// <summary>
            /// Json.NET writes the double[,] as a nested array of four rows of four numbers. This
            /// is the same shape that Merge reads back with DeserializeObject&lt;double[,]&gt;.
            /// </summary>
            public string Serialize()
            {
                return JsonConvert.SerializeObject(_matrix);
            }

            /// <summary>
            /// Reads a Transform with the same [row, column] indexing into a fresh matrix and
            /// widens each float to double.
            /// </summary>
            public static Matrix4 GetMatrixFromTransform(Transform transform)
            {
                var m = Identity;
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        m[i, j] = transform[i, j];
                    }
                }

                return m;
            }

            /// <summary>
            /// Length is the total element count of the 2D array, so an array with fewer than four
            /// elements yields the identity instead of being read.
            /// </summary>
            public static Matrix4 GetMatrixFromTwoDArray(double[,] array)
            {
                if (array.Length < 4)
                {
                    return Identity;
                }
                
                var m = Identity;
                for (var i = 0; i < 4; ++i)
                {
                    for (var j = 0; j < 4; ++j)
                    {
                        m[i, j] = array[i, j];
                    }
                }

                return m;
            }

            /// <summary>
            /// Writes one line of the form "header [[a,b,c,d] ,[...] ,[...] ,[...]]", using
            /// "Matrix" as the header when none is given.
            /// </summary>
            public void PrintMatrix(string header = null)
            {
                string print = string.IsNullOrEmpty(header) ? "Matrix" : header;
                print += " [";
                for (var i = 0; i < 4; i++)
                {
                    print += "[";
                    for (var j = 0; j < 4; j++)
                    {
                        print += this[i, j] + (j != 3 ? "," : "");
                    }

                    print += "]" + (i != 3 ? " ," : "");
                }

                print += "]";
                Console.WriteLine(print);
            }
        }

        #endregion

        /// <summary>
        /// Positional arguments; the parser requires at least two paths, one for each project
        /// directory.
        /// </summary>
        [Value(0, Required = true, Min = 2, HelpText = "Input WelmeTor Projects.")]
        public IEnumerable<string> InputProjects { get; set; }

        /// <summary>
        /// Falls back to the current directory when omitted (see Consume), and the directory is
        /// created if it is missing.
        /// </summary>
        [Option('o', "output", HelpText = "Output directory.")]
        public string OutputDir { get; set; }

        /// <summary>
        /// When set, Merge reads north angle and offset metadata from each project and folds the
        /// resulting site matrix into the geometry transforms.
        /// </summary>
        [Option('s', "site", HelpText = "Embeds site information from Revit into the geometry.")]
        public bool EmbedSiteInfo { get; set; }

        /// <summary>
        /// Every input is checked and opened before the merged project is created. A missing
        /// directory or a project that cannot be opened therefore stops the run with 1 before Merge
        /// is reached. After Merge returns, the opened projects are closed without saving. Any
        /// exception is logged to the console and to Util.Exceptions and also yields 1.
        /// </summary>
        public int Consume()
        {
            try
            {
                var welmetors = new List<WelmeTor>();

                foreach (var input in InputProjects)
                {
                    // An empty entry is reported with the same message as a directory that does
                    // not exist.
                    if (string.IsNullOrEmpty(input))
                    {
                        Console.Error.WriteLine($"Input project {input} does not exist.");
                        return 1;
                    }

                    // Path.GetFullPath resolves relative paths against the current working
                    // directory.
                    var directory = Path.GetFullPath(input);

                    if (!Directory.Exists(directory))
                    {
                        Console.Error.WriteLine($"Input project {input} does not exist.");
                        return 1;
                    }

                    // Try to make texture smaller if possible
                    try
                    {
                        // Resizing is best effort: any exception is swallowed, so an input whose
                        // textures cannot be resized is still merged.
                        TextureResizer.TryToResizeTextureIfNecessary(directory);
                    }
                    catch
                    {
                    }

                    // A non-null error from Open aborts the whole run with 1.
                    var error = WelmeTor.Open(new DirectoryInfo(directory), out var welmetor);

                    if (error != null)
                    {
                        Console.Error.WriteLine($"Unable to open WelmeTor object for '{directory}'. {error}");
                        return 1;
                    }

                    welmetors.Add(welmetor);
                }

                if (string.IsNullOrEmpty(OutputDir))
                {
                    OutputDir = ".";
                }

                // Made absolute because Merge builds the new project and its assets folder from
                // this path.
                OutputDir = Path.GetFullPath(OutputDir);

                if (!Directory.Exists(OutputDir))
                {
                    Directory.CreateDirectory(OutputDir);
                }

                // Merge returns 0 on success or 1 on its first fatal error, and that value is what
                // Consume returns.
                var code = Merge(welmetors);

                foreach (var welmetor in welmetors)
                {
                    // The inputs are only read from; save: false keeps their directories as they
                    // were.
                    welmetor.Close(save: false);
                }

                return code;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error occurred: {ex}");
                Util.Exceptions.Write(Util.Exceptions.SourceType.ManagedDll, "Format [Merge]", ex.Message, ex.StackTrace);
            }

            return 1;
        }

        /// <summary>
        /// Transforms the origin of the coordinate system of a project based off of the site information from Revit.
        /// </summary>
        /// <param name="metaMap">Metadata of this project</param>
        /// <param name="scale">The unit conversion to meters</param>
        /// <param name="siteMatrix">The transform needed to transform from the site info</param>
        public void GetSiteMatrix(Dictionary<string, string> metaMap, double scale, out Matrix4 siteMatrix)
        {
            // Identity is kept whenever the metadata is incomplete or fails to parse, so the
            // caller always receives a usable matrix.
            siteMatrix = Matrix4.Identity;

            // If neither of these keys exists, return identity.
            var getProjNorthParamSuccess = metaMap.TryGetValue("ProjectNorth", out var projNorth);
            // TrueNorth wins when both keys are present; ProjectNorth is used only as a fallback.
            var getTrueNorthSuccess = metaMap.TryGetValue("TrueNorth", out var trueNorth);

            // No information about TrueNorth from Revit?
            if (!getProjNorthParamSuccess && !getTrueNorthSuccess)
            {
                return;
            }

            double trueNorthRad;

            if (!getTrueNorthSuccess)
            {
                // Calculating transformed True North is mirrored based off the Project North parameter value of the
                // project
                if (!double.TryParse(projNorth, out var projNorthRad))
                {
                    return;
                }

                // Example: a ProjectNorth of 0 gives a true north of π/2, and a ProjectNorth of
                // π/2 gives 0; the angle is mirrored about π/2.
                trueNorthRad = (projNorthRad - Math.PI / 2) * -1.0;
                Console.WriteLine($"[Metadata] ProjectNorth: '{projNorthRad}'");
            }
            else if (!double.TryParse(trueNorth, out trueNorthRad))
            {
                 return;
            }

            // Try to get the other site information
            var getEWSuccess = metaMap.TryGetValue("EWOffset", out var ewStr);
            var getNSSuccess = metaMap.TryGetValue("NSOffset", out var nsStr);
            var getElevSuccess = metaMap.TryGetValue("Elevation", out var elevStr);

            // All three offsets are required. If any one is missing, the angle found above is
            // discarded as well and identity is returned.
            if (!getEWSuccess || !getNSSuccess || !getElevSuccess)
            {
                return;
            }

            // double.TryParse uses the current culture, so a value written with a different
            // decimal separator fails here and identity is returned.
            var parseEwSucess = double.TryParse(ewStr, out var ew);
            var parseNsSuccess = double.TryParse(nsStr, out var ns);
            var parseElevSuccess = double.TryParse(elevStr, out var elev);

            if (!parseEwSucess || !parseNsSuccess || !parseElevSuccess)
            {
                return;
            }
            
            Console.WriteLine($"[Metadata] TrueNorth: '{trueNorthRad}'");
            Console.WriteLine($"[Metadata] EWOffset: '{ew}'");
            Console.WriteLine($"[Metadata] NSOffset: '{ns}'");
            Console.WriteLine($"[Metadata] Elevation: '{elev}'");

            // Example: a true north of π/2 gives a cos of 0 and a sin of 1. So [0,2] = 1 and [2,0]
            // = -1, a quarter turn about the Y axis.
            var cosAngle = Math.Cos(trueNorthRad);
            var sinAngle = Math.Sin(trueNorthRad);

            // Only rotations on the Y axis is mirrored for these site stuffs.
            siteMatrix[0, 0] = cosAngle;
            siteMatrix[0, 2] = sinAngle;
            siteMatrix[2, 0] = -1 * sinAngle;
            siteMatrix[2, 2] = cosAngle;

            // Translations on X and Z axis are swapped in comparison to glTF standards
            siteMatrix[0, 3] = ew;
            siteMatrix[1, 3] = elev;
            siteMatrix[2, 3] = ns;
        }

        /// <summary>
        /// Removes only the unprefixed site keys. The copies stored under "{guid} key" stay in the
        /// map, so the merged metadata keeps only the per-project prefixed site values.
        /// </summary>
        public void RemoveSiteInfoFromMap(Dictionary<string, string> metaMap)
        {
            metaMap.Remove("TrueNorth");
            metaMap.Remove("ProjectNorth");
            metaMap.Remove("EWOffset");
            metaMap.Remove("NSOffset");
            metaMap.Remove("Elevation");
        }

        /// <summary>
        /// Builds the new project in one transaction and processes the inputs in list order. The
        /// base is the first input with a non-empty GUID (count == 1); its metadata becomes the
        /// merged top-level metadata and its transform t sets the target frame. Failures in matrix,
        /// material, property, mesh, layer or viewport handling are logged and processing
        /// continues. Errors returned by the project getters or by AddLayer end the run with 1
        /// before Commit.
        /// </summary>
        public int Merge(List<WelmeTor> welmetors)
        {
            Error error;
            List<Manifest> manifests = null;
            List<BackendTable> backends = null;
            List<Material> materialTables = null;
            List<Property> properties = null;
            List<Viewport> viewports = null;
            List<GridLine> gridLines = null;
            List<Level> levels = null;
            Dictionary<string, string> metaMap = null;

            const string MergedAtPrefix = "Merged at ";
            // The name records the local time of the merge, formatted as yyyy-MM-ddTHH:mm:ss.
            string mergedName = $"{MergedAtPrefix}{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}";
            error = WelmeTor.NewGeneric(mergedName, new DirectoryInfo(Path.GetFullPath(OutputDir)), out var welmeTor);

            if (error != null)
            {
                Console.Error.WriteLine(error);
                return 1;
            }

            // Opens the transaction that the Commit call after the loop closes.
            welmeTor.BeginTransaction();

            // Assets from all inputs are copied into this single folder. Files from inputs without
            // inner manifests get their project GUID as a prefix so that names from different
            // projects stay apart.
            var assetsDir = Path.Combine(OutputDir, "assets");

            if (!Directory.Exists(assetsDir))
            {
                Directory.CreateDirectory(assetsDir);
            }

            var mergedDoc = new Resources.Geometry.Document();
            // Keyed by layer Guid, not by name. It collects layers from all inputs so that each
            // one is added exactly once after the loop.
            var mergedLayersByName = new Dictionary<Guid, Layer>();
            // Number of meshes already in mergedDoc before the current project's meshes were
            // added; it shifts the mesh indices stored in layers.
            var prevMeshesCount = 0;
            // These counters run across all inputs, which keeps material and property ids unique
            // in the merged tables.
            int newMaterialId = 0;
            int newProjectId = 0;
            int count = 0;
            
            int nextGridlineIndex = 0;
            int nextLevelIndex = 0;

            // Base transform and its inverse, set only while the base project is processed. They
            // stay null if the base has neither transform metadata nor a Revit source.
            Matrix4 t = null;
            Matrix4 tInv = null;
            // Inverse of the base project's site matrix; it stays identity unless EmbedSiteInfo is
            // set.
            Matrix4 baseInverseSiteMatrix = Matrix4.Identity;
            // Metadata for the merged project: the base project's keys without a prefix, plus
            // every project's keys prefixed with "{guid} ".
            var baseMetaMap = new Dictionary<string, string>();
            
            foreach (var v in welmetors)
            {
                var projGuid = new Guid(v.Manifest.GUID);

                // Projects with an empty manifest GUID are skipped entirely and do not advance
                // count, so the base is the first project with a real GUID.
                if (projGuid == Guid.Empty)
                {
                    continue;
                }

                count++;
                // Per-project matrices default to identity, so any metadata that is missing or
                // fails to parse makes that part of the mapping a no-op.
                var newMatrix = Matrix4.Identity;
                var newInverseMatrix = Matrix4.Identity;
                var siteMatrix = Matrix4.Identity;
                var applyToDoc = Matrix4.Identity;
                var scale = 1.0;

                try
                {
                    v.GetMetas(out metaMap);

                    // Dictionary.Add throws on a key that is already present, for example a
                    // project GUID seen before. The catch below then logs it, and applyToDoc stays
                    // identity for this project.
                    foreach (var pair in metaMap)
                    {
                        if (count == 1)
                        {
                            baseMetaMap.Add(pair.Key, pair.Value);
                        }

                        baseMetaMap.Add($"{projGuid} {pair.Key}", pair.Value);
                    }

                    if (metaMap.ContainsKey("ModelUnit"))
                    {
                        scale = Convert.ToDouble(metaMap["ModelUnit"]);
                        Console.WriteLine($"[Metadata] Current Unit: '{scale}'");
                    }
                    else if (v.Manifest.Source.Type == Source.Types.Revit)
                    {
                        // Revit projects without a ModelUnit entry fall back to this fixed scale.
                        // For the base project, the scale is also recorded in the merged metadata.
                        scale = 0.30480370641307;
                        Console.WriteLine($"[Metadata][Revit] Current Unit: '{scale}'");
                        if (count == 1)
                        {
                            baseMetaMap.Add("ModelUnit", scale.ToString());
                        }
                    }

                    if (metaMap.ContainsKey("TransformMatrix") && metaMap.ContainsKey("InverseMatrix"))
                    {
                        var transformMatrixArray = JsonConvert.DeserializeObject<double[,]>(metaMap["TransformMatrix"]);
                        var invertMatrixArray = JsonConvert.DeserializeObject<double[,]>(metaMap["InverseMatrix"]);

                        var transformMatrix = Matrix4.GetMatrixFromTwoDArray(transformMatrixArray);
                        var inverseMatrix = Matrix4.GetMatrixFromTwoDArray(invertMatrixArray);

                        // Only the translation column is multiplied by scale; the 3x3 block is
                        // left as stored. Example: an offset of 10 with a scale of 0.5 becomes 5.
                        transformMatrix[0, 3] *= scale;
                        transformMatrix[1, 3] *= scale;
                        transformMatrix[2, 3] *= scale;

                        inverseMatrix[0, 3] *= scale;
                        inverseMatrix[1, 3] *= scale;
                        inverseMatrix[2, 3] *= scale;

                        newMatrix = transformMatrix;
                        newInverseMatrix = inverseMatrix;

                        // The base project's matrices become the target frame; later projects only
                        // contribute newMatrix and newInverseMatrix.
                        if (count == 1)
                        {
                            t = transformMatrix;
                            tInv = inverseMatrix;
                        }
                    }
                    else if (v.Manifest.Source.Type == Source.Types.Revit)
                    {
                        // Swaps the Y and Z axes, so (x, y, z) becomes (x, z, y). The swap is its
                        // own inverse, so the same matrix serves as both transform and inverse.
                        var revitCalibrationMatrix = Matrix4.Identity;
                        revitCalibrationMatrix[1, 1] = 0;
                        revitCalibrationMatrix[1, 2] = 1;
                        revitCalibrationMatrix[2, 2] = 0;
                        revitCalibrationMatrix[2, 1] = 1;
                        
                        newMatrix = revitCalibrationMatrix;
                        newInverseMatrix = revitCalibrationMatrix;

                        if (count == 1)
                        {
                            t = revitCalibrationMatrix;
                            tInv = revitCalibrationMatrix;
                            var matrixString = revitCalibrationMatrix.Serialize();
                            // Stores the swap as the base frame in the merged metadata, serialized
                            // as a nested 4x4 JSON array.
                            baseMetaMap.Add("TransformMatrix", matrixString);
                            baseMetaMap.Add("InverseMatrix", matrixString);
                        }
                    }

                    Console.WriteLine($"SiteInfo: {EmbedSiteInfo}");

                    if (EmbedSiteInfo)
                    {
                        GetSiteMatrix(metaMap, scale, out siteMatrix);
                        if (count == 1)
                        {
                            // For the base project, site * baseInverseSite is identity, so its own
                            // site offset cancels out. Every other project is then placed relative
                            // to the base site.
                            baseInverseSiteMatrix = siteMatrix.Inverse();
                            RemoveSiteInfoFromMap(baseMetaMap);
                            // The merged metadata stores the inverse site matrix as
                            // TransformMatrix and the site matrix as InverseMatrix. These replace
                            // any base transform entries written earlier.
                            baseMetaMap["TransformMatrix"] = baseInverseSiteMatrix.Serialize();
                            baseMetaMap["InverseMatrix"] = siteMatrix.Serialize();
                        }

                        Console.WriteLine("SiteMatrix: " + siteMatrix.Serialize());
                        Console.WriteLine("baseInverseSiteMatrix: " + baseInverseSiteMatrix.Serialize());
                        Console.WriteLine("SiteMatrix * baseSiteInverseMatrix: " + (siteMatrix * baseInverseSiteMatrix).Serialize());
                    }

                    // For a point, read right to left: apply this project's site matrix, undo the
                    // base site, undo this project's own transform with newInverseMatrix, then
                    // apply the base transform t. For the base project both pairs cancel when the
                    // stored inverse matches, giving identity. If t is null the product throws,
                    // the catch logs it, and applyToDoc stays identity.
                    applyToDoc = t * newInverseMatrix * baseInverseSiteMatrix * siteMatrix;
                    applyToDoc.PrintMatrix($"Project Num {count}'s matrix");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[Error] Unable to get matrix. {e}");
                }
                
                // A project whose GUID is already in the merged manifest map, or whose manifest
                // cannot be added, is skipped entirely. Its metadata has already been copied into
                // baseMetaMap above.
                if (welmeTor._ManifestGuidToProjectDateMap.ContainsKey(v.Manifest.GUID) ||
                    welmeTor.AddManifest(v.Manifest) != null)
                {
                    continue;
                }

                // The input's inner manifests are added too, and GUIDs already present are
                // reported and skipped. Their count also decides below how assets are named and
                // whether material texture names are rewritten.
                v.GetManifests(out manifests);

                if (manifests.Count > 0)
                {
                    foreach (var m in manifests)
                    {
                        if (welmeTor._ManifestGuidToProjectDateMap.ContainsKey(m.GUID))
                        {
                            Console.Error.WriteLine("Merged File contains duplicate project. " + m.FileName);
                            continue;
                        }

                        welmeTor.AddManifest(m);
                    }
                }

                // backend.dat file
                var backendFile = new FileInfo(Path.Combine(v.VersionSubDirectory.FullName, "backend.dat"));

                // A backend.dat file in the version folder is stored as a table under the
                // project's own GUID. Tables read next are skipped when their GUID is already
                // present, so this file takes precedence for that GUID.
                if (backendFile.Exists)
                {
                    var backendData = System.IO.File.ReadAllText(backendFile.FullName);
                    welmeTor.AddBackendTable(new BackendTable
                    {
                        GUID = v.Manifest.GUID,
                        BackendData = backendData
                    });
                }

                v.GetBackendTables(out backends);

                if (backends.Count > 0)
                {
                    foreach (var b in backends)
                    {
                        if (welmeTor._ProjectGuidToBackendTable.ContainsKey(b.GUID))
                        {
                            continue;
                        }

                        welmeTor.AddBackendTable(b);
                    }
                }

                var assetsSubDir = Path.Combine(v.VersionSubDirectory.FullName, "assets");

                if (Directory.Exists(assetsSubDir))
                {
                    foreach (var originalFile in Directory.GetFiles(assetsSubDir))
                    {
                        var fileName = Path.GetFileName(originalFile);
                        // Inputs with inner manifests keep their file names unchanged. Others get
                        // a "{guid}-" prefix, matching the rename applied to material texture
                        // references below. Existing files with the same name are overwritten.
                        var destFile = manifests.Count > 0
                            ? Path.Combine(assetsDir, fileName)
                            : Path.Combine(assetsDir, $"{projGuid.ToString()}-{fileName}");

                        try
                        {
                            File.Copy(originalFile, destFile, overwrite: true);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine($"Unable to copy file from '{fileName}' to '{destFile}'. {e}");
                        }
                    }
                }

                error = v.GetMaterials(out materialTables);

                if (error != null)
                {
                    Console.Error.WriteLine(error);
                    return 1;
                }

                // Populate current matId to new mat table index
                var materialDbOfProjectToCombinedAsset = new Dictionary<int, int>();

                try
                {
                    Console.WriteLine("Adding materials");
                    foreach (var m in materialTables)
                    {
                        // Ids are assigned from 1 upward across all projects. Example: a first
                        // project with material ids 5 and 9 gets 1 and 2, and a second project
                        // with ids 1 and 2 then gets 3 and 4.
                        newMaterialId++;

                        materialDbOfProjectToCombinedAsset[m.Id] = newMaterialId;
                        m.Id = newMaterialId;

                        // If multiple material tables, we need to change the texture file name

                        if (Directory.Exists(assetsSubDir) && manifests.Count == 0)
                        {
                            var assetFiles = Directory.GetFiles(assetsSubDir);

                            if (assetFiles.Length > 0)
                            {
                                // StandardData is cleared before serializing; after the rename it
                                // is rebuilt by GetStandardData with the new id.
                                m.StandardData = null;
                                var table = m.ToMaterialTable();

                                // replace texture file name if necessary
                                foreach (var f in assetFiles)
                                {
                                    var fileName = Path.GetFileName(f);

                                    // Only names that appear right after a double quote count as
                                    // references, but Replace then rewrites every occurrence of
                                    // the name in the data. Example: "wood.png" becomes
                                    // "{guid}-wood.png", matching the name of the copied asset.
                                    if (table.Data.IndexOf($"\"{fileName}") >= 0)
                                    {
                                        var newFileName = $"{projGuid.ToString()}-{fileName}";
                                        
                                        Console.WriteLine($"Material '{m.Name}', File '{fileName}'");
                                        
                                        table.Data = table.Data.Replace(fileName, newFileName);
                                    }
                                }

                                // overwrite material with new image path
                                var newMaterial = Material.Deserialize(table.Data);

                                m.Data = newMaterial.Data;
                                m.GetStandardData(m.Id);
                                table = null;
                            }
                        }
                    }

                    Console.WriteLine($"[{v.Manifest.FileName}] Adding materials done");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Material error. " + e);
                }

                // Added after renumbering; the meshes below are re-keyed with
                // materialDbOfProjectToCombinedAsset to match these ids.
                welmeTor.AddMaterials(materialTables);
                // Selection Data Model
                error = v.GetProperties(out properties);

                if (error != null)
                {
                    Console.Error.WriteLine(error);
                    return 1;
                }

                // Populate current propId to new prop table index
                var propIdOldToNew = new Dictionary<int, int>();

                try
                {
                    foreach (var p in properties)
                    {
                        // Property ids come from the same running counter across all projects, and
                        // an empty ProjectId is filled with this project's GUID.
                        newProjectId++;

                        p.ProjectId = (p.ProjectId == Guid.Empty ? projGuid : p.ProjectId);
                        // The GroupId of each mesh instance is rewritten through this map further
                        // below.
                        propIdOldToNew[p.Id] = newProjectId;
                        p.Id = newProjectId;
                    }

                    Console.WriteLine($"[{v.Manifest.FileName}] Adding properties done");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Property error" + e);
                }

                welmeTor.AddProperties(properties);
                error = v.GetGeometry(out var doc);

                if (error != null)
                {
                    Console.Error.WriteLine(error);
                    return 1;
                }

                try
                {
                    // Meshes are moved into mergedDoc, so their indices in the merged list follow
                    // the order in which projects are processed.
                    foreach (var mesh in doc.Meshes)
                    {
                        // Creating a new faces by material dictionary
                        var newFaceByMaterial = new Dictionary<int, List<Face>>();
                        foreach (var oldFaceByMaterial in mesh.FacesByMaterial)
                        {
                            // A face group whose material id is not in the map is dropped from the
                            // mesh.
                            if (!materialDbOfProjectToCombinedAsset.TryGetValue(oldFaceByMaterial.Key, out var mappedDbMatId))
                            {
                                Console.WriteLine($"Unable to map Instance's material ({oldFaceByMaterial.Key})");
                                continue;
                            }

                            // add face list
                            newFaceByMaterial.Add(mappedDbMatId, oldFaceByMaterial.Value);
                        }

                        mesh.FacesByMaterial = newFaceByMaterial;

                        foreach (var instance in mesh.Instances)
                        {
                            // An instance whose GroupId is not in the map keeps both its old
                            // GroupId and its old transform.
                            if (!propIdOldToNew.TryGetValue(instance.GroupId, out var mappedDbGroupId))
                            {
                                Console.WriteLine($"Unable to map Instance's GroupId ({instance.GroupId})");
                                continue;
                            }

                            instance.GroupId = mappedDbGroupId;

                            // Instance transforms are rewritten only when the base project defined
                            // t. The new transform applies the instance's own transform first and
                            // then applyToDoc.
                            if (t != null && tInv != null)
                            {
                                // get new matrix of instance mesh
                                var instanceMatrix = Matrix4.GetMatrixFromTransform(instance.Transform);
                                var instanceNewMatrix = applyToDoc * instanceMatrix;

                                instance.Transform = instanceNewMatrix.AsTransform();
                            }
                        }

                        mergedDoc.Meshes.Add(mesh);
                    }
                    
                    Console.WriteLine($"[{v.Manifest.FileName}] Adding geometry done");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Mesh error. " + e);
                }

                foreach (var prefab in doc.Prefabs)
                {
                    // Uses the homogeneous Vector3 operator, which divides by the fourth
                    // component; for an affine applyToDoc that component is 1.
                    prefab.Position = applyToDoc * prefab.Position;
                }

                mergedDoc.Prefabs.AddRange(doc.Prefabs);
                Console.WriteLine($"[{v.Manifest.FileName}] Adding prefabs done");
                error = v.GetLayers(out var layers);

                if (error != null)
                {
                    Console.Error.WriteLine($"ERROR Unable to get Layers. {error}");
                    return 1;
                }
                
                // Maps each layer name to that layer's original Id, which is used to re-key
                // viewport visibility. A later layer with the same name replaces the earlier
                // entry.
                var layerNameOldGuidMap = new Dictionary<string, Guid>();

                try
                {
                    foreach (var l in layers)
                    {
                        var name = l.Name;
                        // ProjectId falls back to this project's GUID. The new Layer gets its Id
                        // from its constructor, which is replaced by the original Id when that Id
                        // is non-empty and not yet used.
                        var newLayer = new Layer(l.ProjectId == Guid.Empty ? projGuid : l.ProjectId, name, l.Visibility);

                        if (l.Id != Guid.Empty && !mergedLayersByName.ContainsKey(l.Id))
                        {
                            newLayer.Id = l.Id;
                        }

                        // When the Id already exists, mesh instances are merged into the existing
                        // layer instead of a second layer being added.
                        if (!mergedLayersByName.ContainsKey(newLayer.Id))
                        {
                            mergedLayersByName.Add(newLayer.Id, newLayer);
                        }

                        layerNameOldGuidMap[name] = l.Id;

                        foreach (var meshes in l.MeshInstances)
                        {
                            // Mesh indices are shifted past the meshes of earlier projects.
                            // Example: if earlier projects added 3 meshes, this project's mesh 0
                            // becomes 3.
                            var newMeshes = meshes.Key + prevMeshesCount;

                            mergedLayersByName[newLayer.Id].MeshInstances[newMeshes] = meshes.Value;
                        }
                    }

                    Console.WriteLine($"[{v.Manifest.FileName}] Adding layers done");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Layer error. " + e);
                }

                // Taken after this project's meshes were added, so the next project's layer
                // indices start after them.
                prevMeshesCount = mergedDoc.Meshes.Count();
                error = v.GetViewports(out viewports);

                if (error != null)
                {
                    Console.Error.WriteLine(error);
                    return 1;
                }

                try
                {
                    foreach (var vp in viewports)
                    {
                        var adjustedVp = new Dictionary<string, bool>();

                        // LayerVisibility keys are layer names and become "{guid} {name}". A name
                        // with no layer in this project maps to Guid.Empty, the TryGetValue
                        // default, and is dropped.
                        foreach (var key in vp.LayerVisibility.Keys)
                        {
                            layerNameOldGuidMap.TryGetValue(key, out var newGuid);

                            if (newGuid == Guid.Empty)
                            {
                                continue;
                            }

                            adjustedVp[newGuid.ToString() + " " + key] = vp.LayerVisibility[key];
                        }

                        vp.LayerVisibility = adjustedVp;
                        // Uses the affine position transform including translation, so viewpoints
                        // move with the geometry of their project.
                        vp.WorldPosition = applyToDoc.GetTransformedPosition(vp.WorldPosition);
                        vp.ProjectId = (vp.ProjectId == Guid.Empty ? projGuid : vp.ProjectId);

                        welmeTor.AddViewport(vp);
                    }

                    Console.WriteLine($"[{v.Manifest.FileName}] Adding viewports done");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Viewport error. " + e);
                }

                // A failing getter here only skips this project's grid lines (and its levels
                // below); it does not end the run.
                error = v.GetGridLines(out gridLines);

                if (null == error)
                {
                    foreach (var gridLine in gridLines)
                    {
                        // Grid line ids are renumbered from 0 upward across all projects, and so
                        // are level ids below.
                        gridLine.Id = nextGridlineIndex;
                        gridLine.ProjectId = (gridLine.ProjectId == Guid.Empty ? projGuid : gridLine.ProjectId);
                        welmeTor.AddGridLine(gridLine);
                        nextGridlineIndex++;
                    }
                }

                error = v.GetLevels(out levels);
                
                if (null == error)
                {
                    foreach (var level in levels)
                    {
                        level.Id = nextLevelIndex;
                        level.ProjectId = (level.ProjectId == Guid.Empty ? projGuid : level.ProjectId);
                        welmeTor.AddLevel(level);
                        nextLevelIndex++;
                    }
                }
            }

            // Layers are added only after all inputs are processed, so each merged layer holds
            // mesh instances from every project that shared its Id.
            foreach (var layer in mergedLayersByName.Values)
            {
                error = welmeTor.AddLayer(layer);
                
                if (error != null)
                {
                    Console.Error.WriteLine($"Unable to add layer. {error.Message}");
                    return 1;
                }
            }

            // Writes both the base project's unprefixed keys and every project's prefixed keys.
            foreach (var pair in baseMetaMap)
            {
                welmeTor.AddMeta(pair.Key, pair.Value);
            }

            // All meshes and prefabs go in as one geometry document before the transaction is
            // committed and the project is closed.
            welmeTor.AddGeometry(mergedDoc);
            welmeTor.Commit();
            welmeTor.Close();

            return 0;
        }
    }
}
