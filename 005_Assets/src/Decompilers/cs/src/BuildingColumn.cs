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
				((Component)replacement).gameObject.SetActive(false);
			}
			((Component)this).gameObject.SetActive(true);
		}
		else
		{
			if (replacement == null)
			{
				Bounds bounds = ((Component)this).GetComponent<Renderer>().bounds;
				Vector3 position = bounds.center - new Vector3(0f, bounds.extents.y, 0f);
				replacement = Object.Instantiate<BuildingColumnReplace>(replacePrefab, ((Component)this).transform.parent);
				((Object)replacement).name = ((Object)this).name + "_Replace";
				((Component)replacement).transform.position = position;
				replacement.SetSize(bounds.size);
			}
			else
			{
				((Component)replacement).gameObject.SetActive(true);
			}
			((Component)this).gameObject.SetActive(false);
		}
	}
}
