/*
 * Looks up Map's elevation manager once, only when its control is a dynamic mesh, caches it, and
 * tells subclasses whether it exists and is enabled. Map must be set before the first access;
 * Reset clears everything for reuse.
 */
using UnityEngine;
	public abstract class ElevationManagerBinding
	{
		protected OnlineMaps Map;
		
		private bool elevationManagerResolved;
		
		protected OnlineMapsElevationManagerBase CachedElevationManager;
		
		protected OnlineMapsElevationManagerBase ElevationManager
		{
			get
			{
				if (!elevationManagerResolved)
				{
					// The flag is set before the lookup, so a null result is cached too and is not
					// retried until Reset.
					elevationManagerResolved = true;
					OnlineMapsControlBaseDynamicMesh onlineMapsControlBaseDynamicMesh = Map.control as OnlineMapsControlBaseDynamicMesh;
					if (onlineMapsControlBaseDynamicMesh != null)
					{
						CachedElevationManager = onlineMapsControlBaseDynamicMesh.elevationManager;
					}
				}
				return CachedElevationManager;
			}
		}
		
		protected bool HasActiveElevationManager
		{
			get
			{
				return ElevationManager != null && ElevationManager.enabled;
			}
		}
		
		public virtual void Reset()
		{
			Map = null;
			CachedElevationManager = null;
			elevationManagerResolved = false;
		}
	}
