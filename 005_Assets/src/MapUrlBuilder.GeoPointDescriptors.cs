/*
 * Parses routing XML into a RoutingResponse and writes point and bounds descriptors as text into a
 * StringBuilder that the caller supplies. ParseShape catches every exception, so callers get
 * either a response or null and never an exception from it. GeoPoint fills a Bounds2 from two
 * corner child elements of an XML element. PointDescriptor and BoundsDescriptor hold public fields
 * that callers set before calling one of their Append methods. Each Append method only reads those
 * fields and the inherited StopKind and only appends, leaving the builder's earlier content and
 * the descriptor unchanged, so several descriptors can be written into one builder in turn.
 */
using System;

public partial class MapUrlBuilder : LoadOperation
{
    /// <summary>Parses an XML string and returns the routing response.</summary>
    /// <param name="xml">The XML to parse.</param>
    /// <returns>The routing response, or null if there is no element.</returns>
    public static RoutingResponse ParseShape(string xml)
    {
        // Any exception from parsing or from the RoutingResponse constructor is caught below.
        // Malformed XML therefore ends in a logged message and a null return rather than reaching
        // the caller.
        try
        {
            // XmlElementWrapper.ParseXmlFallback parses the raw text, and GetChildOrEmpty then
            // selects the child used as the response root. Everything after this line works on
            // that wrapper only.
            XmlElementWrapper document = XmlElementWrapper.ParseXmlFallback(xml).GetChildOrEmpty("");
            // A parse that yields no element is reported as null. This is the same result the
            // caller gets after an exception, so null alone does not tell the two cases apart.
            if (document.HasDocumentNoElement())
            {
                return null;
            }

            // Only a wrapper that holds an element reaches the RoutingResponse constructor, which
            // builds the response from it.
            return new RoutingResponse(document);
        }
        catch (System.Exception ex)
        {
            // The exception message, a fixed literal and the stack trace are joined into one
            // Debug.Log entry in Unity's console. The exception is not rethrown.
            UnityEngine.Debug.Log(ex.Message + "Hidden/Shader/CTAAHDRP" + ex.StackTrace);
        }

        // Reached only after a caught exception, because both paths inside the try return.
        return null;
    }

    /// <summary>
    /// Bounding box read from XML and stored in the inherited Bounds2 members X, Y, Width and
    /// Height.
    /// </summary>
    public class GeoPoint : Bounds2
    {
        /// <summary>
        /// Expects the element to have TopLeft and BottomRight children. Each is parsed into a
        /// RoutingResponse.Route.GeoPoint, and that point's Longitude and Latitude feed the box.
        /// </summary>
        public GeoPoint(XmlElementWrapper element)
        {
            // Get the north west coordinate.
            RoutingResponse.Route.GeoPoint lucCoordinate = new RoutingResponse.Route.GeoPoint(element["TopLeft"]);
            // The opposite corner is read the same way as the first, from the BottomRight child.
            RoutingResponse.Route.GeoPoint brcCoordinate = new RoutingResponse.Route.GeoPoint(element["BottomRight"]);

            // X and Y take the top-left corner's longitude and latitude. For example, TopLeft at
            // longitude 10, latitude 50 gives X=10 and Y=50.
            X = lucCoordinate.Longitude;
            // Width and Height take the bottom-right longitude and latitude as they stand, not a
            // difference from X and Y. With BottomRight at longitude 12, latitude 48, this gives
            // Width=12 and Height=48.
            Width = brcCoordinate.Longitude;
            Y = lucCoordinate.Latitude;
            Height = brcCoordinate.Latitude;
        }
    }

    /// <summary>
    /// A point with a required Y and X and an optional Z, Index and Label, written as text by
    /// AppendRouteText or one of the virtual Append variants. Every variant writes the parts in the
    /// same order: StopKind prefix, Y, X, Z, Index, Label. The variants differ only in the literal
    /// placed before each part.
    /// </summary>
    public class PointDescriptor : FormattableBase
    {
        /// <summary>
        /// Written first, before X, by every Append method, even though the constructor takes x
        /// before y.
        /// </summary>
        public double Y;
        public double X;
        /// <summary>
        /// Null means no third value is written. It is set by the constructor's optional z or by
        /// direct assignment.
        /// </summary>
        public double? Z;
                
        /// <summary>
        /// Null means no index part is written. Whether Index is present also decides if the label
        /// gets an extra separator before it.
        /// </summary>
        public int? Index;
        /// <summary>
        /// Written only when it is neither null nor empty.
        /// </summary>
        public string Label;

        /// <summary>
        /// FormattableBase override that writes the compact form: an optional "StopKind!", then
        /// "Y,X", then ",Z", ";Index" and ";Label" when each is present. Examples with Y=52.5,
        /// X=13.4 and label "A": no index gives "52.5,13.4;;A". Index=3 gives "52.5,13.4;3;A".
        /// Adding Z=100 gives "52.5,13.4,100;3;A".
        /// </summary>
        public override void AppendRouteText(System.Text.StringBuilder builder) 
        {
           
            // StopKind comes from FormattableBase. It is written, followed by "!", only when it
            // has a value, and always ahead of the coordinates.
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("!");
            }
           
            // Every number in this file goes through MapGeometry.InvariantNumberFormat, so all
            // coordinates are written in one shared format.
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append(",");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            
           
            // Z sits between X and the index, so a point without Z has the index directly after X.
            if (Z.HasValue)
            {
                builder.Append(",");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            
           
            if (Index.HasValue)
            {
                builder.Append(";");
                builder.Append(Index);
            }
            
            
            if (!string.IsNullOrEmpty(Label))
            {
                // Without this extra ";" a label would land in the slot the index normally takes.
                // A reader splitting on ";" could then not tell a label from an index.
                if (!Index.HasValue)
                {
                    builder.Append(";");
                }
                builder.Append(";");
                builder.Append(Label);
              
            }
        }
    
        /// <summary>
        /// x goes to X and y goes to Y. Index and Label stay null until the caller sets them.
        /// </summary>
        public PointDescriptor(double x, double y, double? z = null)
        {
            this.Y = y;
            this.X = x;
            // Z already defaults to null, so this check only skips an assignment that would leave
            // the same value.
            if (z != null)
            {
                this.Z = z;
            }
        }

       
        /// <summary>
        /// Same layout as AppendRouteText with different literals between the parts. Like the other
        /// virtual variants, it can be overridden by a subclass, and it writes Y before X.
        /// </summary>
        public virtual void AppendTransportPoint(System.Text.StringBuilder builder)
        {
          
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("TransportDark");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("normalNightGrey");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("X");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("USGSHydroCached");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append(",");
                }
                builder.Append("Download error");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. Here a newline precedes Z, so the output spans two lines whenever Z is set.
        /// </summary>
        public virtual void AppendCustomPoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("_PrevM");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Custom");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("\n");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("Save File Default Name");
                builder.Append(Index);
            }
           
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("Low Quality");
                }
                builder.Append("]");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same structure. Z, Index and Label each get their own literal prefix, and an extra
        /// literal before Label appears only when Index is null.
        /// </summary>
        public virtual void AppendFilePoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("X2");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Open File");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            
            if (Z.HasValue)
            {
                builder.Append("toner");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("Marker");
                }
                builder.Append(".mp4");
                builder.Append(Label);
            }
        }
        
       
        /// <summary>
        /// Same layout. The label is preceded by ",", with a further literal ahead of that when
        /// there is no index.
        /// </summary>
        public virtual void AppendHorizontalPoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("Horizontal");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append(";tollroad:");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
      
            if (Z.HasValue)
            {
                builder.Append("BEAUTIFY_FROZEN");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("X");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("//result");
                }
                builder.Append(",");
                builder.Append(Label);
            }
        }
        
       
        /// <summary>
        /// Same layout. The literal between Y and X contains composite-format placeholders, but
        /// Append writes it as plain text, so the placeholders appear as they are and are not
        /// filled in.
        /// </summary>
        public virtual void AppendSettingsPoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("_");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Name = {0}, Version = {1}, Core Version = {2}, Author = {3}, Description = {4}");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("accesstoken");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("base");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("&radius=");
                }
                builder.Append("settings");
                builder.Append(Label);
            }
        }
        
        /// <summary>
        /// Same layout, with "X" written between the Y and X values. Only Z, Index and Label vary
        /// in whether they appear.
        /// </summary>
        public virtual void AppendBuildingPoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("buildings");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("X");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("normalNight");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
         
            if (Index.HasValue)
            {
                builder.Append("_PrevVP");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append(": ");
                }
                builder.Append("by");
                builder.Append(Label);
            }
        }
        
        /// <summary>
        /// Same layout with its own literals. StopKind, Z, Index and Label are each guarded by a
        /// separate check.
        /// </summary>
        public virtual void AppendSavedPoint(System.Text.StringBuilder builder)
        {
           
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("graphicSettings.json");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("0");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("Save Video");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append(": ");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("On");
                }
                builder.Append("&address=");
                builder.Append(Label);
            }
        }
        
        /// <summary>
        /// Same layout. Each optional part is guarded on its own, so any combination of Z, Index
        /// and Label can appear.
        /// </summary>
        public virtual void AppendFoodPoint(System.Text.StringBuilder builder)
        {
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("food");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Saturate");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
           
            if (Z.HasValue)
            {
                builder.Append("lat");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
           
            if (Index.HasValue)
            {
                builder.Append("&minprice=");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("*.");
                }
                builder.Append("geoidheight");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. The label is preceded by ",", plus another literal first when Index is
        /// null.
        /// </summary>
        public virtual void AppendLowQualityPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("Low Quality");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("text");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("x");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("_DistortionBlurDstBlend");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("time");
                }
                builder.Append(",");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout, with "Y" written between the Y and X values.
        /// </summary>
        public virtual void AppendZTestPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("_ZTestGBuffer");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Y");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("mp4");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("https://api.what3words.com/v2/");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("hdop");
                }
                builder.Append("Saturate");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. "|" precedes the index, so Index=3 adds "|3" after X or Z.
        /// </summary>
        public virtual void AppendWalkRadiusPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("&walkRadius=");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Custom");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("/CustomCache");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("|");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("&elevation=");
                }
                builder.Append("_GPUIRender_");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. "," precedes the label, with another literal before it when Index is null.
        /// </summary>
        public virtual void AppendSourceBlendPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("[]");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("_DistortionBlurSrcBlend");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append(",\"skip_segments\":[");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("Hidden/CTAA_Stereo");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("Open Folder");
                }
                builder.Append(",");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. Newlines separate Y from X and precede Index, so Y=1, X=2, Index=3 with no
        /// StopKind or Z gives three lines: "1", "2" and "3".
        /// </summary>
        public virtual void AppendParsedPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("_Sharpness");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("\n");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("\\r");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("\n");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append(",");
                }
                builder.Append("Parse");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. "x" precedes the index and its own literal precedes the label.
        /// </summary>
        public virtual void AppendShadowPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("s");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Shadow Distance");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("&bounds=");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("x");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("_StencilWriteMask");
                }
                builder.Append("&keywords=");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. The Z, Index and Label literals differ from the other variants, but the
        /// checks are identical.
        /// </summary>
        public virtual void AppendParkPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("\"data\":[");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append(";park:");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("The marker does not contain XML.");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("Nokia Maps (here.com)");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("&opennow");
                }
                builder.Append("node");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. ";" precedes Z and "," precedes the label, with a further literal before it
        /// when Index is null.
        /// </summary>
        public virtual void AppendTerrainPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("}");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("Terrain");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append(";");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("_PrevVP");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("x");
                }
                builder.Append(",");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout. "/" separates Y from X and also precedes Index, so Y=52.5, X=13.4, Index=3
        /// gives "52.5/13.4/3" when StopKind and Z are absent.
        /// </summary>
        public virtual void AppendSlashPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("normalNight");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("/");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            if (Z.HasValue)
            {
                builder.Append("vdop");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Index.HasValue)
            {
                builder.Append("/");
                builder.Append(Index);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("Cant load Beautify settings");
                }
                builder.Append("_DistortionBlurDstBlend");
                builder.Append(Label);
            }
        }

        /// <summary>
        /// Same layout with its own literals. Index, and the label written without an index, each
        /// get a long fixed prefix.
        /// </summary>
        public virtual void AppendAerialPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("Point 1");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("aerial");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            
            if (Z.HasValue)
            {
                builder.Append("MaterialAsset");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
          
            if (Index.HasValue)
            {
                builder.Append("https://t{rnd0-4}.ssl.ak.dynamic.tiles.virtualearth.net/comp/ch/{quad}?mkt={lng}&it=G,VE,BX,L,LA&og=30&n=z");
                builder.Append(Index);
            }
           
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("https://api.openrouteservice.org/");
                }
                builder.Append("_CascadedPCFShadowMat");
                builder.Append(Label);
            }
        }
        
        /// <summary>
        /// Same layout. "x" precedes the index, and a separate literal is added before the label
        /// when Index is null.
        /// </summary>
        public virtual void AppendTonerPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("minlon");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("toner-lite");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
          
            if (Z.HasValue)
            {
                builder.Append("Open File");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
         
            if (Index.HasValue)
            {
                builder.Append("x");
                builder.Append(Index);
            }
            
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("Point i:");
                }
                builder.Append("turist_aquatic-m");
                builder.Append(Label);
            }
        }
        
        /// <summary>
        /// Same layout. "," precedes the index, and Z and Label each get their own literal prefix.
        /// </summary>
        public virtual void AppendPullingPoint(System.Text.StringBuilder builder)
        {
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("BEAUTIFY_VIGNETTING_MASK");
            }
            builder.Append(Y.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("");
            builder.Append(X.ToString(MapGeometry.InvariantNumberFormat));
            
            if (Z.HasValue)
            {
                builder.Append("href");
                builder.Append(Z.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
         
            if (Index.HasValue)
            {
                builder.Append(",");
                builder.Append(Index);
            }
         
            if (!string.IsNullOrEmpty(Label))
            {
                if (!Index.HasValue)
                {
                    builder.Append("videopath");
                }
                builder.Append("Pulling Data");
                builder.Append(Label);
            }
        }
    }

    public partial class BoundsDescriptor : FormattableBase
    {
        /// <summary>
        /// Written only when Height is also set; the two together form the descriptor's coordinate
        /// part.
        /// </summary>
        public double? OriginX;
        /// <summary>
        /// Paired with OriginX. If either is null, neither is written, and OriginZ is not written
        /// either.
        /// </summary>
        public double? Height;
        /// <summary>
        /// Optional third coordinate, written only inside the OriginX/Height block. It is dropped
        /// when either of those is null.
        /// </summary>
        public double? OriginZ;
        /// <summary>
        /// Optional; written only when it is non-empty.
        /// </summary>
        public string Caption;
        /// <summary>
        /// Unlike the other text fields, Destination is written without a check. A null or empty
        /// value adds nothing itself, but its separator still appears.
        /// </summary>
        public string Destination;
        /// <summary>
        /// Optional trailing part, written only when it is non-empty.
        /// </summary>
        public string Extra;

        /// <summary>
        /// Writes the same parts in the same order as AppendRouteText, but opens with a fixed
        /// literal and uses different separators. Like AppendRouteText, it never checks
        /// Destination.
        /// </summary>
        public virtual void AppendBounds(System.Text.StringBuilder builder)
        {
            builder.Append("Bounds");
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("\"");
            }
            // Both values must be present. A descriptor with only one of them writes no
            // coordinates at all.
            if (OriginX != null && Height != null)
            {
                builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat));
                builder.Append("speedLimits");
                builder.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
                if (OriginZ != null)
                {
                    builder.Append("BEAUTIFY_LUT");
                    builder.Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
                }
            }
           
            // The caption comes after the coordinates, or straight after the StopKind part when
            // the coordinates are skipped.
            if (!string.IsNullOrEmpty(Caption))
            {
                builder.Append("Run");
                builder.Append(Caption);
            }
            // Destination's separator is written unconditionally, so it is in every output even
            // when Destination is null or empty.
            builder.Append(",");
            builder.Append(Destination);
            if (!string.IsNullOrEmpty(Extra))
            {
                builder.Append("_NORMALMAP");
                builder.Append(Extra);
            }
        }
        
        /// <summary>
        /// FormattableBase override that writes "link!", then an optional "StopKind!",
        /// "OriginX,Height[,OriginZ]", ";Caption", "!Destination" and ",Extra". Example:
        /// OriginX=52.5, Height=13.4, Caption "Home", Destination "d1" and nothing else gives
        /// "link!52.5,13.4;Home!d1". With no coordinates and no caption, the result is "link!!d1".
        /// </summary>
        public override void AppendRouteText(System.Text.StringBuilder builder)
        {
            builder.Append("link!");
            
            if (StopKind.HasValue)
            {
                builder.Append(StopKind).Append("!");
            }
            
            // OriginZ is nested inside this block, so it is only ever written after both other
            // coordinates.
            if (OriginX != null && Height != null)
            {
                builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
                if (OriginZ != null)
                {
                    builder.Append(",").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
                }
            }
           
            if (!string.IsNullOrEmpty(Caption))
            {
                builder.Append(";").Append(Caption);
            }
            // The "!" before Destination is always written, so the destination part is present in
            // every output. Extra, when set, follows it after a ",".
            builder.Append("!").Append(Destination);
            if (!string.IsNullOrEmpty(Extra))
            {
                builder.Append(",").Append(Extra);
            }
        }
        
    }


}
