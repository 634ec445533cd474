/*
 * Builds one eye's distortion mesh from the driver's per-eye arrays and draws it in immediate
 * mode. GenerateDistortionMesh does work only on its first call for an instance; later calls
 * return at once, so the mesh keeps the driver data read on that first call. It reads the index
 * list, then, per vertex, three position floats, three normal floats and two floats for each of
 * two UV sets. DrawDistortionMesh draws nothing until a mesh exists.
 */
using System;
using UnityEngine;

using MiddleVR;

[AddComponentMenu("")] // Not available in the menu

public class VRRiftDistortionMesh
{
    private vrObject m_OculusDK2Driver;
    
    private Mesh m_DistortionMesh = null;
    private Vector3[] m_Vertices = null;
    private Vector3[] m_Normals = null;
    private Vector2[] m_UVs = null;
    private Vector2[] m_UV2s = null;
    private int[] m_Triangles = null;
        
        
    public VRRiftDistortionMesh()
    {
       // The driver is looked up once, when the owning eye camera constructs this object in its
       // Start.
       m_OculusDK2Driver = QuaviTra.VRKernel.GetObject("OculusRiftDK2 Tracker Driver");
    }

    public void GenerateDistortionMesh(bool iIsRightEye)
    {
       bool lNew = true;
       if(m_DistortionMesh == null)
       {
          m_DistortionMesh = new Mesh();
          m_DistortionMesh.MarkDynamic();
       }
       else
       {
          lNew = false;
          return;
       }
       
       string lProcPropPrefix;
       if(iIsRightEye)
          lProcPropPrefix = "Right";
       else
          lProcPropPrefix = "Left";

       uint lVertexCount = m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionVertices").GetArraySize();
       uint lIndexCount = m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionIndices").GetArraySize();

       if (lNew)
       {
         m_Vertices = new Vector3[lVertexCount];
         m_Normals = new Vector3[lVertexCount];
         m_UVs = new Vector2[lVertexCount];
         m_UV2s = new Vector2[lVertexCount];
         m_Triangles = new int[lIndexCount];
       }

       
       for (UInt32 j = 0; j < lIndexCount; ++j)
       {
          m_Triangles[j] = m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionIndices").GetInt(j);
       }

       // Shifts x by half and doubles it: for the left eye, x -0.5 maps to 0 and x 0 maps to 1;
       // for the right eye, x 0.5 maps to 0 and x 0 maps to -1.
       float fLensOffset;
       if(iIsRightEye)
          fLensOffset = -0.5f;
       else
          fLensOffset = 0.5f;

       for (uint j = 0; j < lVertexCount; ++j)
       {
          // Flat-array offsets: vertex 2 reads position and normal floats 6 to 8 and UV floats 4
          // and 5.
          uint lVertArrayGetTriplet = j * 3;
          uint lArrayGetDouplet = j * 2;

          // Position
          m_Vertices[j] = new Vector3((m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionVertices").GetFloat(lVertArrayGetTriplet + 0) + fLensOffset) * 2.0f,
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionVertices").GetFloat(lVertArrayGetTriplet + 1),
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionVertices").GetFloat(lVertArrayGetTriplet + 2));

          // Normals
          m_Normals[j] = new Vector3(m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionNormals").GetFloat(lVertArrayGetTriplet + 0),
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionNormals").GetFloat(lVertArrayGetTriplet + 1),
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionNormals").GetFloat(lVertArrayGetTriplet + 2));

          // UV
          m_UVs[j].Set(m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionUVs").GetFloat(lArrayGetDouplet),
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionUVs").GetFloat(lArrayGetDouplet + 1));

          // UV2
          m_UV2s[j].Set(m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionUV1s").GetFloat(lArrayGetDouplet),
             m_OculusDK2Driver.GetProperty(lProcPropPrefix + "EyeDistortionUV1s").GetFloat(lArrayGetDouplet + 1));
       }
       m_DistortionMesh.vertices = m_Vertices;
       m_DistortionMesh.normals = m_Normals;
       m_DistortionMesh.uv = m_UVs;
       m_DistortionMesh.uv2 = m_UV2s;
       // Triangles are assigned last because Unity checks the indices against the vertex array
       // already set.
       m_DistortionMesh.triangles = m_Triangles;
       
    }

    public void DrawDistortionMesh()
    {
       if (m_DistortionMesh != null)
       {
          // Draws with whatever material pass is currently set, which the manager sets with
          // SetPass before each call.
          Graphics.DrawMeshNow(m_DistortionMesh, Matrix4x4.identity);
       }
    }
}
