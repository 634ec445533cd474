/*
 * Turns a material JSON record into a BridgeMaterial by offering its appearance block to a fixed
 * list of schema parsers in order. The first parser that finds a root token names and fills the
 * material, and any failure yields null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
	public class RevitSchemaParser
	{
		readonly List<MaterialSchemaParserBase> _parsers = new List<MaterialSchemaParserBase>();

		public RevitSchemaParser()
		{
			//Order matters!!! Cannot mess with it
			_parsers.Add(new GenericSchemaParser());
			_parsers.Add(new HardwoodSchemaParser());
			_parsers.Add(new PrismOpaqueSchemaParser());
			_parsers.Add(new PrismMetalSchemaParser());
			_parsers.Add(new MasonryCMUSchemaParser());
			_parsers.Add(new ConcreteSchemaParser());
			_parsers.Add(new MetalSchemaParser());
			_parsers.Add(new PlasticVinylSchemaParser());
			_parsers.Add(new CeramicSchemaParser());
			
			_parsers.Add(new StoneSchemaParser());
			_parsers.Add(new MetallicPaintSchemaParser());
			_parsers.Add(new PrismTransparentSchemaParser());
			_parsers.Add(new GlazingSchemaParser());
			_parsers.Add(new WallPaintSchemaParser());
			_parsers.Add(new WaterSchemaParser());
			_parsers.Add(new PrismLayeredSchemaParser());
			_parsers.Add(new SolidGlassSchemaParser());
			_parsers.Add(new MirrorSchemaParser());
		}

		public BridgeMaterial Parse(BridgeMaterialJson materialJson)
		{
			try
			{
				var sourceType = JsonUtility.GetJToken(materialJson.rawJson, "Source", "Type");
				// A missing Source.Type makes ToString throw, and the catch below turns that into
				// a null result.
				if (sourceType.ToString().ToLower() != "revit") return null;

				var appearance = JsonUtility.GetJToken(materialJson.rawJson, "Data", "Appearance");
				string baseSchema = JsonUtility.GetValue<string>(appearance, null, "BaseSchema", "Value");


				var material = new BridgeMaterial(materialJson.id, $"{materialJson.name}_{materialJson.id}");

				foreach (var schemaParser in _parsers)
				{
					var parsingRootToken = schemaParser.GetParsingRootToken(appearance);
					if (parsingRootToken != null)
					{
						// With name "Oak", id 5, parser schema "S" and BaseSchema "B", the name
						// becomes "Oak_5_S_(B)"; if BaseSchema equals "S" it becomes "Oak_5_S".
						if (baseSchema == schemaParser.GetSchemaName()){material.Name=material.Name+"_"+ schemaParser.GetSchemaName();}
						else{material.Name=material.Name+"_"+ schemaParser.GetSchemaName() +"_("+baseSchema+")";}
						
						schemaParser.Parse(parsingRootToken, material);
						return material;
					}
				}

				Debug.LogWarning(materialJson.name+",Schema not parsed, which may create unexpected material errors. Maybe "+baseSchema);
				return null;
			}
			catch
			{
				return null;
			}
		}
	}
}
