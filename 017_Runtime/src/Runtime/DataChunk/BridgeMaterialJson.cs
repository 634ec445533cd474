/*
 * Holds an integer id, a name and two Newtonsoft JObject payloads, marked Serializable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
	[Serializable]
	public class BridgeMaterialJson
	{
		public int id;
		public string name;

		public Newtonsoft.Json.Linq.JObject rawJson;
		public Newtonsoft.Json.Linq.JObject standardJson;
	}
}
