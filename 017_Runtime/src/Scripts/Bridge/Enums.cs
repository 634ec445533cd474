/*
 * Declares the shared enums and two plain data structs used across the bridge; RenderPipeline,
 * MaterialsAndTexturesImportMode and BridgeTextureType are byte-backed, and the rest use the
 * default int backing.
 */
namespace WelmeTor.UnityApp.Bridge
{
	public enum RenderPipeline : byte
	{
		BuildIn, HDRP, URP
	}
	public enum TaskState
	{
		Init, Running, Done, Cancelled, Error
	}

	[System.Serializable]
	public enum MaterialsAndTexturesImportMode : byte
	{
		Fallback, Embedded, External
	}

	public enum RuntimeImporterExecutionType
	{
		/// <summary>
		/// In MonoBehaviour's Awake()/
		/// </summary>
		Awake,

		/// <summary>
		/// In Start()
		/// </summary>
		Start,

		/// <summary>
		/// When enabled
		/// </summary>
		Enable,

		/// <summary>
		/// Called from code
		/// </summary>
		Demand
	}
	public enum BridgeTextureType : byte
	{
		AlbedoMap, NormalMap, BumpMap, HeightMap
	}
	public enum BridgeShaderType
	{
		DefaultShader, WaterShader
	}
	public enum AnimationType
	{
		None,
		X,
		Y,
		Z
	}
	public enum Language
	{
		Default,
		English,
		Chinese,
		Portuguese
	}
	
	/// <summary>
	/// A plain mutable value type with three string fields and no behaviour; assigning it makes an
	/// independent copy, so changing a field on the copy leaves the original untouched.
	/// </summary>
	public struct NetworkInformation
	{
		public string ipAddress;
		public string macAddress;
		public string region;
	}

	public struct WeatherInformation
	{
		public string region;
		public string weather;
		public float windStrength;
		public float rainStrength;
		public float snowStrength;
	}
}
