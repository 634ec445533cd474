/*
 * Serializable container pairing one quality preset and one colour variant with two integer type
 * selectors.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	[Serializable]
	public class GraphicSettings
	{
		public int graphicType;

		public int qualityType;

		public GraphicQuality graphicQuality;

		public GraphicData graphicData;
	}
}
