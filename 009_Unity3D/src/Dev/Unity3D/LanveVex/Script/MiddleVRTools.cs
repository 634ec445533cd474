/*
 * Wraps MVRTools conversion and logging calls in MiddleVRTools methods with the same signatures,
 * each forwarding its arguments and returning the callee's result unchanged. It also defines small
 * serializable classes that hold the components of Unity's Vector2, Vector3, Vector4, Quaternion
 * and Rect in public float fields. Implicit operators convert each one to and from its Unity
 * struct, so either side can be assigned where the other is expected.
 */
using System;
using UnityEngine;

namespace LanveVex
{
    // MiddleVR vector conversion.
    public class MiddleVRTools
    {
        public static Vector3 ToUnity(vrVec3 iVec)
        {
            return MVRTools.ToUnity(iVec);
        }

        /// <summary>
        /// The ref overloads pass the caller's output variable straight through, and whatever
        /// MVRTools writes into it and returns reaches the caller unaltered.
        /// </summary>
        public static Vector3 ToUnity(vrVec3 iVec, ref Vector3 oVec)
        {
            return MVRTools.ToUnity(iVec, ref oVec);
        }

        public static vrVec3 FromUnity(Vector3 iVec)
        {
            return MVRTools.FromUnity(iVec);
        }

        public static vrVec3 FromUnity(Vector3 iVec, ref vrVec3 oVec)
        {
            return MVRTools.FromUnity(iVec, ref oVec);
        }

        public static Quaternion ToUnity(vrQuat iQuat)
        {
            return MVRTools.ToUnity(iQuat);
        }

        public static Quaternion ToUnity(vrQuat iQuat, ref Quaternion oQuat)
        {
            return MVRTools.ToUnity(iQuat, ref oQuat);
        }

        public static vrQuat FromUnity(Quaternion iQuat)
        {
            return MVRTools.FromUnity(iQuat);
        }

        public static vrQuat FromUnity(Quaternion iQuat, ref vrQuat oQuat)
        {
            return MVRTools.FromUnity(iQuat, ref oQuat);
        }

        /// <summary>
        /// No layout handling happens here, so the element order of the result is whatever
        /// MVRTools.RawToUnity produces.
        /// </summary>
        public static Matrix4x4 RawToUnity(vrMatrix iM)
        {
            return MVRTools.RawToUnity(iM);
        }

        public static Matrix4x4 RawToUnity(vrMatrix iM, ref Matrix4x4 oM)
        {
            return MVRTools.RawToUnity(iM, ref oM);
        }

        /// <summary>
        /// Both Log overloads forward directly, and the level value is passed through without range
        /// checks.
        /// </summary>
        public static void Log(int iLogLevel, string iMsg)
        {
            MVRTools.Log(iLogLevel, iMsg);
        }

        public static void Log(string iMsg)
        {
            MVRTools.Log(iMsg);
        }
    }

    [System.Serializable]
    public class SerializableVector2
    {
        public float x;
        public float y;
        /// <summary>
        /// Builds a new Vector2 from the fields on every read, so changing the returned value does
        /// not update x or y.
        /// </summary>
        public Vector2 Vector2
        {
            get { return new Vector2(x, y); }
        }

        /// <summary>
        /// The parameterless constructor leaves both fields at 0, giving a zero vector.
        /// </summary>
        public SerializableVector2() { }

        public SerializableVector2(Vector2 vector)
        {
            x = vector.x;
            y = vector.y;
        }

        /// <summary>
        /// Reads vector.Vector2, so converting a null SerializableVector2 throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator Vector2(SerializableVector2 vector)
        {
            return vector.Vector2;
        }

        /// <summary>
        /// Each conversion from a Vector2 allocates a new object holding copies of x and y, so
        /// later changes to either side are not shared.
        /// </summary>
        public static implicit operator SerializableVector2(Vector2 vector)
        {
            return new SerializableVector2(vector);
        }
    }

    [System.Serializable]
    public class SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3 Vector3
        {
            get { return new Vector3(x, y, z); }
        }

        public SerializableVector3() { }

        public SerializableVector3(Vector3 vector)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
        }

        /// <summary>
        /// Like the Vector2 version, this builds a fresh Vector3 and throws on a null instance.
        /// </summary>
        public static implicit operator Vector3(SerializableVector3 vector)
        {
            return vector.Vector3;
        }

        public static implicit operator SerializableVector3(Vector3 vector)
        {
            return new SerializableVector3(vector);
        }
    }

    [System.Serializable]
    public class SerializableVector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4 Vector4
        {
            get { return new Vector4(x, y, z, w); }
        }

        public SerializableVector4() { }

        public SerializableVector4(Vector4 vector)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
            w = vector.w;
        }

        /// <summary>
        /// All four components, including w, are copied as stored, with no normalization.
        /// </summary>
        public static implicit operator Vector4(SerializableVector4 vector)
        {
            return vector.Vector4;
        }

        public static implicit operator SerializableVector4(Vector4 vector)
        {
            return new SerializableVector4(vector);
        }
    }

    [System.Serializable]
    public class SerializableQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        /// <summary>
        /// No normalization is applied, so a default-constructed instance yields (0, 0, 0, 0)
        /// rather than Quaternion.identity.
        /// </summary>
        public Quaternion Quaternion
        {
            get { return new Quaternion(x, y, z, w); }
        }

        public SerializableQuaternion() { }

        public SerializableQuaternion(Quaternion quat)
        {
            x = quat.x;
            y = quat.y;
            z = quat.z;
            w = quat.w;
        }

        public static implicit operator Quaternion(SerializableQuaternion quat)
        {
            return quat.Quaternion;
        }

        public static implicit operator SerializableQuaternion(Quaternion quat)
        {
            return new SerializableQuaternion(quat);
        }
    }

    [System.Serializable]
    public class SerializableRect
    {
        /// <summary>
        /// Stores the corner and size instead of the corner pair, matching the Rect constructor's
        /// parameters, so for example Rect(1, 2, 3, 4) stores xMin 1, yMin 2, width 3, height 4 and
        /// rebuilds the same rect.
        /// </summary>
        public float xMin;
        public float yMin;
        public float width;
        public float height;

        public Rect Rect
        {
            get { return new Rect(xMin, yMin, width, height); }
        }

        public SerializableRect() { }

        public SerializableRect(Rect rect)
        {
            xMin = rect.xMin;
            yMin = rect.yMin;
            width = rect.width;
            height = rect.height;
        }

        public static implicit operator Rect(SerializableRect rect)
        {
            return rect.Rect;
        }

        /// <summary>
        /// Each conversion from a Rect allocates a new object, and converting a null
        /// SerializableRect back throws NullReferenceException.
        /// </summary>
        public static implicit operator SerializableRect(Rect rect)
        {
            return new SerializableRect(rect);
        }
    }
}
