/*
 * Holds the data shapes for section cuts: a material record read from an array, a plane stored as
 * a unit normal plus a distance, an oriented box that derives six planes, and a container that
 * groups planes with a box. OrientedBoundingBox.AsPlanes reads Rotation as Euler angles in degrees
 * and turns them into a matrix through the Navisworks API. It then rotates the box corners about
 * the box center and builds one plane per face. The planes are built on the first read and cached,
 * so later edits to Box or Rotation do not change what it returns.
 */
using System.Collections.Generic;
using Autodesk.Navisworks.Api;

using WelmeTor.Format.Resources.Geometry;

using Matrix3 = Autodesk.Navisworks.Api.Matrix3;
using Rotation3D = Autodesk.Navisworks.Api.Rotation3D;
using Transform3D = Autodesk.Navisworks.Api.Transform3D;

namespace WelmeTor.Integration.Navisworks
{
    // ReSharper disable once InconsistentNaming
    public struct MatWrapper : System.IEquatable<MatWrapper>
    {
        public float AmbientR;
        public float AmbientG;
        public float AmbientB;
        public float DiffuseR;
        public float DiffuseG;
        public float DiffuseB;
        public float SpecularR;
        public float SpecularG;
        public float SpecularB;
        public float EmissiveR;
        public float EmissiveG;
        public float EmissiveB;
        public float Shininess;
        public float Transparency;

        public bool Equals(MatWrapper other)
        {
            return other.AmbientR.Equals(AmbientR) &&
                other.AmbientG.Equals(AmbientG) &&
                other.AmbientB.Equals(AmbientB) &&
                other.DiffuseR.Equals(DiffuseR) &&
                other.DiffuseG.Equals(DiffuseG) &&
                other.DiffuseB.Equals(DiffuseB) &&
                other.SpecularR.Equals(SpecularR) &&
                other.SpecularG.Equals(SpecularG) &&
                other.SpecularB.Equals(SpecularB) &&
                other.EmissiveR.Equals(EmissiveR) &&
                other.EmissiveG.Equals(EmissiveG) &&
                other.EmissiveB.Equals(EmissiveB) &&
                other.Shininess.Equals(Shininess) &&
                other.Transparency.Equals(Transparency);
        }


        /// <summary>
        /// Reads indexes 1 through 14 and never index 0, so the array must reach index 14 and hold
        /// boxed floats there, or the casts throw.
        /// </summary>
        public MatWrapper(System.Array mat)
        {
            AmbientR = (float)mat.GetValue(1);
            AmbientG = (float)mat.GetValue(2);
            AmbientB = (float)mat.GetValue(3);

            DiffuseR = (float)mat.GetValue(4);
            DiffuseG = (float)mat.GetValue(5);
            DiffuseB = (float)mat.GetValue(6);

            SpecularR = (float)mat.GetValue(7);
            SpecularG = (float)mat.GetValue(8);
            SpecularB = (float)mat.GetValue(9);

            EmissiveR = (float)mat.GetValue(10);
            EmissiveG = (float)mat.GetValue(11);
            EmissiveB = (float)mat.GetValue(12);

            Shininess = (float)mat.GetValue(13);
            Transparency = (float)mat.GetValue(14);
        }
    }

    public class Plane
    {
        public string Type;
        public int Version;

        public bool Enabled;
        public List<double> Normal;
        public double Distance;

        public Plane()
        {
        }

        /// <summary>
        /// Both values are divided by the normal's magnitude, so Distance is measured along the
        /// unit normal; normal (0,0,2) and point (1,1,3) give dot 6, Normal (0,0,1) and Distance 3.
        /// A zero normal divides by zero.
        /// </summary>
        public Plane(Vector3 normal, Vector3 pOnPlane)
        {
            var dist = Vector3.Dot(normal, pOnPlane);

            Normal = new List<double>
            {
                normal.X / normal.Magnitude,
                normal.Y / normal.Magnitude,
                normal.Z / normal.Magnitude
            };
            Distance = dist / normal.Magnitude;
        }
    }

    public class OrientedBoundingBox
    {
        public string Type;
        public int Version;

        public bool Enabled;

        public List<List<double>> Box;
        public List<double> Rotation;

        private List<Plane> _planes;

        /// <summary>
        /// The planes are built once and cached in _planes; Rotation needs three angles and Box
        /// needs two corners of three values each.
        /// </summary>
        public List<Plane> AsPlanes
        {
            get
            {
                if (_planes == null)
                {
                    _planes = new List<Plane>();
                    
                    // Starts as identity, and only its upper 3x3 block is overwritten below.
                    WelmeTor.Format.Resources.Geometry.Transform orth = WelmeTor.Format.Resources.Geometry.Transform.Identity;

                    // IMPORTANT NOTE: Need to pass it through a apiTransform to get flipped properly
                    using (Rotation3D cr = Rotation3D.CreateFromEulerAngles(-Rotation[0] * 0.017453292,
                               -Rotation[1] * 0.017453292, -Rotation[2] * 0.017453292))
                    using (var tr = new Transform3D(cr))
                    {
                        // Copies just the linear part of the API transform, element by element,
                        // into orth.
                        Matrix3 m = tr.Linear;
                        for (int x = 0; x < 3; x++)
                        {
                            for (int y = 0; y < 3; y++)
                            {
                                orth[x, y] = (float)m.Get(x, y);
                            }
                        }
                    }

                    // Box[0] is taken as the min corner and Box[1] as the max corner.
                    var mn = new Vector3(
                        (float)Box[0][0],
                        (float)Box[0][1],
                        (float)Box[0][2]);
                    var mx = new Vector3(
                        (float)Box[1][0],
                        (float)Box[1][1],
                        (float)Box[1][2]);

                    // The original plane definition applied the rotation at the corners
                    // Whereas second iterations of this plugin applied the throughout the center
                    // This is an adjustment to account for that    

                    // Calculate Center
                    var sum = mn + mx;
                    // For mn (0,0,0) and mx (2,4,6), the center is (1,2,3), which the rotation
                    // below pivots around.
                    var center = new Vector3(sum.X / 2, sum.Y / 2, sum.Z / 2);

                    // Adjust max and min
                    mn = (orth * (mn - center)) + center; // Since we are working with local coordinates
                    mx = (orth * (mx - center)) + center; // But need them as global coordinates




                    // The first three entries are the negative axes and the last three the
                    // positive axes, in the same y, x, z order, so entry i and entry i+3 point in
                    // opposite directions.
                    Vector3[] directions =
                    {
                        new Vector3(0, -1, 0),
                        new Vector3(-1, 0, 0),
                        new Vector3(0, 0, -1),
                        new Vector3(0, 1, 0),
                        new Vector3(1, 0, 0),
                        new Vector3(0, 0, 1),
                    };
                    for (int i = 0; i < 6; i++)
                    {
                        // The negative-axis normals take their point from mx and the positive-axis
                        // normals from mn; with no rotation and mx (2,4,6), i = 0 gives Normal
                        // (0,-1,0) and Distance -4.
                        _planes.Add(new Plane(orth * directions[i], i < 3 ? mx : mn));
                        // Only Enabled is set; Type and Version on these planes keep their default
                        // values.
                        _planes[i].Enabled = true;
                    }
                }

                // Later reads return this same list instance.
                return _planes;
            }
        }
    }

    public class SectionCutData
    {
        public string Type;
        public int Version;
        /// <summary>
        /// Planes and OrientedBox are separate fields; nothing here fills Planes from
        /// OrientedBox.AsPlanes.
        /// </summary>
        public List<Plane> Planes;
        public OrientedBoundingBox OrientedBox;
        public bool Linked;
        public bool Enabled;
    }
}
