/*
 * Swaps this column for a replacement object made from a prefab on first use and reused after
 * that, sized to the column's renderer bounds and switched on and off in turn with the column.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation;

public class BuildingColumn : MonoBehaviour
{
	public BuildingColumnReplace replacePrefab;

	private BuildingColumnReplace replacement;

	public void Replace(bool replace)
	{
		if (!replace)
		{
			if (replacement != null)
			{
				replacement.gameObject.SetActive(false);
			}
			gameObject.SetActive(true);
		}
		else
		{
			if (replacement == null)
			{
				Bounds bounds = GetComponent<Renderer>().bounds;
				// Places the replacement at the bottom centre of the bounds. For example, a centre
				// y of 5 and an extent y of 5 give y 0.
				Vector3 position = bounds.center - new Vector3(0f, bounds.extents.y, 0f);
				// The replacement shares the column's parent, so hiding the column at the end does
				// not hide the replacement too.
				replacement = Object.Instantiate<BuildingColumnReplace>(replacePrefab, transform.parent);
				replacement.name = name + "_Replace";
				replacement.transform.position = position;
				replacement.SetSize(bounds.size);
			}
			else
			{
				replacement.gameObject.SetActive(true);
			}
			gameObject.SetActive(false);
		}
	}
}
