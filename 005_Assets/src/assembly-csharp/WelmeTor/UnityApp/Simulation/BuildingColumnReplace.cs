/*
 * Rebuilds a column as a stack of standardColumn copies tall enough for a target height, then
 * scales only width and depth.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation;

public class BuildingColumnReplace : MonoBehaviour
{
	public Vector3 size;

	public GameObject standardColumn;

	public void SetSize(Vector3 targetSize)
	{
		// Keeps child 0; DestroyImmediate lowers childCount at once, which this loop needs to end.
		while (base.transform.childCount > 1)
		{
			Object.DestroyImmediate(base.transform.GetChild(1).gameObject);
		}
		// Rounds up: a height of 7 with 3-high pieces gives 3 pieces at 0, 3 and 6.
		int columnCount = Mathf.CeilToInt(targetSize.y / size.y);
		float height = 0f;
		for (int i = 0; i < columnCount; i++)
		{
			GameObject column = Object.Instantiate(standardColumn);
			column.transform.parent = base.transform;
			column.transform.localPosition = new Vector3(0f, height, 0f);
			height += size.y;
		}
		// Y stays 1 because stacking supplies the height.
		Vector3 scale = new Vector3(targetSize.x / size.x, 1f, targetSize.z / size.z);
		base.transform.localScale = scale;
	}
}
