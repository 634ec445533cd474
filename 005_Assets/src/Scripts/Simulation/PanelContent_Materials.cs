/*
 * Materials asset panel; it adds no behavior beyond PanelContent_Asset.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	public class PanelContent_Materials : PanelContent_Asset
	{
		public PanelContent_Materials()
		{
		}
	}
}
