using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
		/// <summary> This handler also serializes 64-bit signed and unsigned integers System.Int64, System.UInt64 <br /> But the member variable cannot contain a true bit resolution value of the member unless it fits in to [s32] or [f64] </summary>
		[Serializable]
		[LinkTypeHandler(typeof(byte))]
		[LinkTypeHandler(typeof(short))]
		[LinkTypeHandler(typeof(int))]
		[LinkTypeHandler(typeof(long))]
		[LinkTypeHandler(typeof(sbyte))]
		[LinkTypeHandler(typeof(ushort))]
		[LinkTypeHandler(typeof(uint))]
		[LinkTypeHandler(typeof(ulong))]
		[LinkTypeHandler(typeof(char))]
		internal sealed class TypeHandler_PrimitiveInt : LinkHandler<long>
		{
			/// <summary>
			/// Every listed integer type and char widens to long. Deserialize narrows with
			/// Convert.ChangeType, so 300 requested as byte throws inside the try and yields null;
			/// a stored 0 also yields null.
			/// </summary>
			[SerializeField]
			private long value = 0L;

			protected override long PersistentValue
			{
				get
				{
					return value;
				}

				set
				{
					this.value = value;
				}
			}
		}
}
