public partial class GpxData {
	public partial class GpxRoute {
		/// <summary>
		/// Writes the route into element as a run of children in a fixed order: Name, Comment,
		/// Description, Source, each link, Level, Type, each waypoint, then Extensions. Every
		/// Write*Query method below keeps this order and these guards. They differ only in the
		/// labels passed, the Add* variant chosen, the link and waypoint writer called, and whether
		/// Extensions goes through AppendWrapper or AppendWrapperDeep.
		/// </summary>
		public void WriteSphereQuery (XmlElementWrapper element) {
			// string.IsNullOrEmpty skips both null and "", so an unset text field adds no child at
			// all. For example, Name = "" and Comment = "x" writes only the Comment child.
			if (!string.IsNullOrEmpty(Name)) {element.AddTextElement("Sphere", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextChild(",", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("BackgroundCam", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextNode(":", Source);}
			// Links is null-checked here. An empty list passes the check and simply runs no
			// iterations, so it also adds nothing.
			if (Links!=null) {
				foreach(GpxLink link in Links){
					// AddChild returns a new child wrapper that WriteProductLink then fills, so
					// each link gets its own child. Three links give three children.
					link.WriteProductLink(element.AddChild("Relative angle: "));
				}
			}
			// Level is nullable, so the test is HasValue and not a zero check. A Level of 0 is
			// still written, while a missing Level writes nothing.
			if (Level.HasValue) {element.AddFloatChild("Z", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextElement("Can not find SpriteRenderer.", Type);}
			// Parameters is iterated without a null check, so it must be non-null when any
			// Write*Query runs, or foreach throws. An empty collection writes no waypoint
			// children.
			foreach(Waypoint point in Parameters){
				point.WriteMarkerElement(element.AddChildElement("https://a.tile.openstreetmap.org/{zoom}/{x}/{y}.png"));
			}
			// Extensions, when set, is appended after all waypoints. This method uses the Deep
			// variant.
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Keeps the same field order as WriteSphereQuery. Links go through WriteContentTypeLink
		/// into CreateChildElement children, and waypoints go through WriteQueryParameters.
		/// </summary>
		public void WriteGeojsonQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextElement("_StencilRefMV", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("geojson", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextNode("Pulling Data", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("Outdoors", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteContentTypeLink(element.CreateChildElement("blue"));
				}
			}
			// Here Level is written with AddFloatNode rather than AddFloatChild. The value is
			// passed on unchanged from Level.Value.
			if (Level.HasValue) {element.AddFloatNode("items/*/name", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextNode("D", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteQueryParameters(element.AddEmptyChild("User ID"));
			}
			// Extensions is appended with AppendWrapper, not AppendWrapperDeep as in
			// WriteSphereQuery.
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// Writes links through WriteSignatureLink into AddEmptyChild children and waypoints
		/// through WriteTileParameters. WriteRoadsQuery uses the same waypoint writer.
		/// </summary>
		public void WriteOverpassQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextChild("&geometry_simplify=", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("https://overpass.openstreetmap.fr/api/interpreter?data=", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextNode("_AEYCTAA", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextChild("y", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteSignatureLink(element.AddEmptyChild("_DistortionDstBlend"));
				}
			}
			if (Level.HasValue) {element.AddFloatNode("M", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextNode("Transport", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteTileParameters(element.AddChild("\n"));
			}
			// Extensions is appended with AppendWrapper.
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// Uses WriteNodeLink for links and WriteUrlQuery for waypoints, each into a fresh child
		/// per item. Extensions is appended with AppendWrapperDeep.
		/// </summary>
		public void WriteShadedReliefQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("World_Shaded_Relief", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("Point 2", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextNode("&radius=", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteNodeLink(element.AddChild("Render Style"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("OnlineMapsCache", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextElement("°", Type);}
			// Each waypoint gets its own CreateChildElement child, so n waypoints give n children.
			foreach(Waypoint point in Parameters){
				point.WriteUrlQuery(element.CreateChildElement("link"));
			}
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Writes links through WriteJpgLink and waypoints through WriteTileElement, which
		/// WriteBeautifyQuery also uses. Extensions is appended with AppendWrapper.
		/// </summary>
		public void WriteDirectionalLightQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextChild("Drawing Element", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("_Mode", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("_InputTexture", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement(",", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteJpgLink(element.AddEmptyChild("Directional Light (Forward)"));
				}
			}
			// Level is written with AddFloatChild whenever it has a value, 0 included.
			if (Level.HasValue) {element.AddFloatChild("rtept", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild("pdop", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteTileElement(element.CreateChildElement("https://overpass.nchc.org.tw/api/interpreter?data="));
			}
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// Links go through WriteStencilLink into AddChildElement children. Waypoints go through
		/// WriteQueryParameters, the same writer used by WriteGeojsonQuery and
		/// WriteCoordinateQuery.
		/// </summary>
		public void WriteAlbedoQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextChild("_AlbedoColor", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("&minprice=", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextElement("href", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("gray", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteStencilLink(element.AddChildElement("World_Terrain_Base"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("deg", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild("&maxprice=", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteQueryParameters(element.AddChild("items"));
			}
			// Extensions is appended with AppendWrapper.
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// The link loop calls AddOptionalParameters instead of a Write*Link method, one
		/// AddEmptyChild child per link. Waypoints go through WriteWaypointElement, and Extensions
		/// through AppendWrapperDeep.
		/// </summary>
		public void WriteTrafficQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("_TrafficTex", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextChild("it > 100", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextElement("background", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextChild("Hello World", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.AddOptionalParameters(element.AddEmptyChild("//status"));
				}
			}
			// Only the Level value goes into this child. The guard means nothing is written when
			// Level is null.
			if (Level.HasValue) {element.AddFloatChild("Height must be greater than or equal to 256.", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild("_StencilWriteMaskMV", Type);}
			foreach(Waypoint point in Parameters){
				// WriteWaypointQuery uses the same waypoint writer, but hands it an
				// AddChildElement child rather than a CreateChildElement child.
				point.WriteWaypointElement(element.CreateChildElement("/"));
			}
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Links go through WriteBeijingLink. Waypoints go through WriteMarkerElement, which
		/// WriteSphereQuery, WriteViewportsQuery and WriteMarkerQuery also use.
		/// </summary>
		public void WriteShadowMapQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("--welmetor-folder-name=", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextElement("_shadowMapRT", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextElement("Hidden/Shader/Enhance", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextNode("BlackAndWhite", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteBeijingLink(element.CreateChildElement("mp4"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("RTH_Hand", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild("align", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteMarkerElement(element.AddChild("deg+min+sec"));
			}
			// Extensions is appended with AppendWrapperDeep.
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Name and Description are both passed to AddTextChild with the same label, so when both
		/// are set, two children are added under that one label, Name first.
		/// </summary>
		public void WriteCoordinateQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextChild("x", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("yellow", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("x", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("HasValue", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					// Links go through WriteSLink, one AddChild child per link.
					link.WriteSLink(element.AddChild("AnonymousType"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild(",", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextElement("SSR", Type);}
			foreach(Waypoint point in Parameters){
				// Waypoints go through WriteQueryParameters, each into a CreateChildElement child.
				point.WriteQueryParameters(element.CreateChildElement("lng"));
			}
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// All four text fields use AddTextElement. Links reuse WriteContentTypeLink, as in
		/// WriteGeojsonQuery. Waypoints go through WriteTileElement, and Extensions through
		/// AppendWrapper.
		/// </summary>
		public void WriteBeautifyQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextElement("\"", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextElement("Hidden/Shader/Beautify", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextElement("marker3DSizeType", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("--welmetor-folder-name=", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteContentTypeLink(element.CreateChildElement("fix"));
				}
			}
			// Level is written with AddFloatNode, the same variant WriteGeojsonQuery uses.
			if (Level.HasValue) {element.AddFloatNode("Dotted Line", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild(",", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteTileElement(element.AddEmptyChild("it2 > 1000"));
			}
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// Links go through WriteDayCustomLink and waypoints through WriteWaypointElement.
		/// Extensions is appended with AppendWrapperDeep.
		/// </summary>
		public void WriteWaypointQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("wpt", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextChild("Bounds", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("relation", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("maxlat", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteDayCustomLink(element.CreateChildElement("videoexport"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("cameraOrbit", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextNode("m_slider", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteWaypointElement(element.AddChildElement(".jpg"));
			}
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// All four text fields use AddTextNode. Links go through WriteKeywordsLink, and waypoints
		/// through WriteSearchElement, which no other method here calls.
		/// </summary>
		public void WriteExtentQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("nako1fhg", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("&Extent=", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextNode("accesstoken", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextNode("zoom", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteKeywordsLink(element.AddChildElement("_Motion0"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("dms", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextElement("_RenderPath", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteSearchElement(element.AddChildElement("textsearch"));
			}
			// Extensions is appended with AppendWrapperDeep.
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Links go through WriteElevationLink and waypoints through WriteCoordinateParameters.
		/// Neither writer is called by any other method here.
		/// </summary>
		public void WriteOpenFileQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextElement("Open File Filter", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextElement("wpt", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextNode("ID", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextChild(".jpg", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteElevationLink(element.AddChild("/"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("/", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild("", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteCoordinateParameters(element.AddChild("SimulateApp Loaded: "));
			}
			// Extensions is appended with AppendWrapperDeep.
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Links go through WriteChicagoLink. Waypoints go through WriteTileParameters, as in
		/// WriteOverpassQuery, but into AddEmptyChild children.
		/// </summary>
		public void WriteRoadsQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextElement("_PrevM", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextElement("Coordinates", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextElement("′", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextChild("Application Persistent Data Path: ", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteChicagoLink(element.AddChild("Roads"));
				}
			}
			// Level is written with AddFloatNode only when it has a value.
			if (Level.HasValue) {element.AddFloatNode("&boundary.country=", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextElement("Can not find aimStartPoint ", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteTileParameters(element.AddEmptyChild("Run"));
			}
			// Extensions is appended with AppendWrapper.
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
		/// <summary>
		/// Links go through WriteCommaLink into AddEmptyChild children. Waypoints go through
		/// WriteMarkerElement, and Extensions through AppendWrapperDeep.
		/// </summary>
		public void WriteViewportsQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextChild("viewports.json", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextNode("userid", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement(",", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteCommaLink(element.AddEmptyChild("&keyword="));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("NatGeo_World_Map", Level.Value);}
			// Type is skipped when it is null or empty, like every other text field.
			if (!string.IsNullOrEmpty(Type)) {element.AddTextChild(",", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteMarkerElement(element.AddChild("Satellite"));
			}
			if (Extensions!=null) {element.AppendWrapperDeep(Extensions);}
		}
		/// <summary>
		/// Links go through WriteOverpassLink into AddChildElement children. Waypoints go through
		/// WriteMarkerElement, each into its own AddEmptyChild child.
		/// </summary>
		public void WriteMarkerQuery (XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {element.AddTextNode("", Name);}
			if (!string.IsNullOrEmpty(Comment)) {element.AddTextNode("texture", Comment);}
			if (!string.IsNullOrEmpty(Description)) {element.AddTextChild("My Marker", Description);}
			if (!string.IsNullOrEmpty(Source)) {element.AddTextElement("cycle", Source);}
			if (Links!=null) {
				foreach(GpxLink link in Links){
					link.WriteOverpassLink(element.AddChildElement("_GPUIRender_"));
				}
			}
			if (Level.HasValue) {element.AddFloatChild("&focus=", Level.Value);}
			if (!string.IsNullOrEmpty(Type)) {element.AddTextNode("Hidden/CTAA_Enhance_SPS", Type);}
			foreach(Waypoint point in Parameters){
				point.WriteMarkerElement(element.AddEmptyChild(",\"instructions\":\"false\""));
			}
			// Extensions is appended with AppendWrapper. It is still written last, after every
			// waypoint, so the order matches every other Write*Query method.
			if (Extensions!=null) {element.AppendWrapper(Extensions);}
		}
	}
}
