/*
 * Immutable pair of a compression flag and a compression range, supplied as the build settings for
 * scheduled cell builds.
 */
using BrisaFen.Nature;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	public struct BuildSettings
	{
		public readonly bool Compress;
		public readonly Vector3 CompressionRange;

		public BuildSettings(bool compress, Vector3 compressionRange)
		{
			Compress = compress;
			CompressionRange = compressionRange;
		}
	}
}
