/*
 * Lets .NET serialization formatters store a UnityEngine.Quaternion as four float entries named x,
 * y, z and w, and rebuild it from them. Both methods must use the same keys.
 */
using System.Runtime.Serialization;
using UnityEngine;


namespace WelmeTor.UnityApp
{
	public class QuaternionSerializationSurrogate : ISerializationSurrogate
	{
		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			var q = (Quaternion)obj;
			info.AddValue("x", q.x);
			info.AddValue("y", q.y);
			info.AddValue("z", q.z);
			info.AddValue("w", q.w);
		}

		public object SetObjectData(object obj,
			SerializationInfo info,
			StreamingContext context,
			ISurrogateSelector selector)
		{
			var q = (Quaternion)obj;
			q.x = (float)info.GetValue("x", typeof(float));
			q.y = (float)info.GetValue("y", typeof(float));
			q.z = (float)info.GetValue("z", typeof(float));
			q.w = (float)info.GetValue("w", typeof(float));
			// Quaternion is a struct, so q is an unboxed copy and must be boxed again and
			// returned; editing q alone would leave obj unchanged.
			obj = q;
			return obj;
		}
	}
}
