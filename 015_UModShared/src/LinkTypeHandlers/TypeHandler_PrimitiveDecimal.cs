using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
		/// <summary> System.Double [f64] </summary>
		[Serializable]
		[LinkTypeHandler(typeof(float))]
		[LinkTypeHandler(typeof(double))]
		internal sealed class TypeHandler_PrimitiveDecimal : LinkHandler<double>
		{
			/// <summary>
			/// float values widen to double on Serialize and narrow back on Deserialize; a stored
			/// 0.0 deserializes as null.
			/// </summary>
			[SerializeField]
			private double value = 0.0D;

			// Methods below are implementation details, else code style is akward
			// primitives in .Net use inheritance and are harder to work with
			// if you are learning by reading this code
			protected override double PersistentValue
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
