using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
		/// <summary>
		/// A stored false equals default(bool), so Deserialize returns null rather than a boxed
		/// false.
		/// </summary>
		[Serializable]
		[LinkTypeHandler(typeof(bool))]
		internal sealed class TypeHandler_PrimitiveBool : LinkHandler<bool>
		{
			[SerializeField]
			private bool value = false;

			// Methods below are implementation details, else code style is akward
			// primitives in .Net use inheritance and are harder to work with
			// if you are learning by reading this code
			protected override bool PersistentValue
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
