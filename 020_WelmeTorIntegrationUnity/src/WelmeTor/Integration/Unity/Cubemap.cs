/*
 * Stores six cube-face file paths in a fixed array, with named properties indexing it in the order
 * Left, Right, Front, Back, Top, Bottom (0 to 5).
 */
using System.IO;

namespace WelmeTor.Integration.Unity
{
	public class Cubemap {

		private enum Side { Left, Right, Front, Back, Top, Bottom }

		public string Left { get { return _array[(int)Side.Left]; } set { _array[(int)Side.Left] = value; } }

		public string Right { get { return _array[(int)Side.Right]; } set { _array[(int)Side.Right] = value; } }
		public string Front { get { return _array[(int)Side.Front]; } set { _array[(int)Side.Front] = value; } }
		public string Back { get { return _array[(int)Side.Back]; } set { _array[(int)Side.Back] = value; } }
		public string Top { get { return _array[(int)Side.Top]; } set { _array[(int)Side.Top] = value; } }
		public string Bottom { get { return _array[(int)Side.Bottom]; } set { _array[(int)Side.Bottom] = value; } }

		/// <summary>
		/// Length 6 matches the number of Side values, and the properties index it directly.
		/// </summary>
		public string[] _array = new string[6];

		/// <summary>
		/// Replaces the array rather than blanking it, so any reference to the old array still sees
		/// the old paths.
		/// </summary>
		public void Clear()
		{
			_array = new string[6];
		}

		/// <summary>
		/// True only when all six paths are non-empty and name existing files; the check stops at
		/// the first failing face.
		/// </summary>
		public bool IsValid()
		{
			var valid = true;
			foreach (var filepath in _array)
			{
				if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
				{
					valid = false;
					break;
				}
			}

			return valid;
		}
	}
}
