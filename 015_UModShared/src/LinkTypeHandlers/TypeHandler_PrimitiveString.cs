/*
 * Persists a string member; Serialize logs and skips any input that is not a string.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
		[Serializable]
		[LinkTypeHandler(typeof(string))]
		internal sealed class TypeHandler_PrimitiveString : LinkHandler<string>
		{
			[SerializeField]
			private string value = string.Empty;

			protected override string PersistentValue
			{
				get
				{
					return value;
				}

				set
				{
					// Storing null here makes Deserialize return null.
					this.value = value;
				}
			}
		}
}
