/*
 * Row shapes for two older SQLite tables, both marked [Obsolete]. UGCRow is keyed by the string
 * _id, and PropertyTable is keyed by the int Id; PropertyTable's attribute names Property as its
 * replacement.
 */
using System;
using System.Runtime.InteropServices;

using Newtonsoft.Json;

using WelmeTor.Json;
using WelmeTor.SQLite;

namespace WelmeTor.BIM
{
	[Obsolete("This is deprecated.")]
	public class UGCRow
	{
		[PrimaryKey]
		public string _id { get; set; }
		public string uid { get; set; }
		public string type { get; set; }
		public string parameters { get; set; }
		public string updateTime { get; set; }
		public int disabled { get; set; }
	}

	[Obsolete("This is deprecated. Use Property.")]
	public class PropertyTable
	{
		[PrimaryKey]
		public int Id { get; set; }
		public Guid Guid { get; set; }
		public int FamilyId { get; set; }
		public string Name { get; set; }
		public string SourceType { get; set; }
		public string ResourceId { get; set; }
		public string Category { get; set; }
		public int LevelId { get; set; }
		public Guid ProjectId { get; set; }
		/// <summary>
		/// Parameters are held here as a single string column.
		/// </summary>
		public string Parameters { get; set; }
	}
}
