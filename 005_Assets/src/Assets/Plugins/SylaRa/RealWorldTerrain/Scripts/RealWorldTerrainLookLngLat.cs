/*
 * Converts a longitude/latitude into a world position by finding a terrain container in the scene
 * that contains it, then moves or turns the main camera toward that spot. GetRealWorldPoint does
 * the lookup and logs and returns false when no container holds the point, so MoveTo and LookTo
 * change the camera only on success.
 */
using System.Linq;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
	public class RealWorldTerrainLookLngLat : MonoBehaviour
	{
		public float lat;

		public float lng;

		public float distance = 10f;

		public float height = 5f;

		public static bool GetRealWorldPoint(out Vector3 point, double lng, double lat)
		{
			PointQuery query = new PointQuery();
			query.lng = lng;
			query.lat = lat;
			point = default(Vector3);
			// Takes the first container, in FindObjectsOfType order, whose Contains accepts the
			// coordinate.
			RealWorldTerrainContainer container = Enumerable.FirstOrDefault(Object.FindObjectsOfType<RealWorldTerrainContainer>(), query.ContainsPoint);
			if (container == null)
			{
				Debug.Log("Target not found");
				return false;
			}
			return container.GetWorldPosition(query.lng, query.lat, out point);
		}

		public static void MoveTo(float lng, float lat, float distance, float height)
		{
			if (GetRealWorldPoint(out var point, lng, lat))
			{
				Vector3 a = Camera.main.transform.position - point;
				// Flattening keeps the camera's horizontal bearing: camera (10,8,0), point
				// (0,0,0), distance 5, height 2 gives (5,2,0); directly above, the zero vector
				// places it at point plus height.
				a.y = 0f;
				Vector3 normalized = a.normalized;
				Vector3 position = point + normalized * distance;
				position.y += height;
				Camera.main.transform.position = position;
				Camera.main.transform.LookAt(point);
			}
		}

		public static void LookTo(float lng, float lat)
		{
			if (GetRealWorldPoint(out var point, lng, lat))
			{
				Camera.main.transform.LookAt(point);
			}
		}

		/// <summary>
		/// Holds the coordinate so the predicate can test each container.
		/// </summary>
		private sealed class PointQuery
		{
			public double lng;

			public double lat;

			internal bool ContainsPoint(RealWorldTerrainContainer t)
			{
				return t.Contains(lng, lat);
			}
		}
	}
}
