/*
 * Builds a place record from one parsed XML element and exposes its photos and plus code as nested
 * records built the same way. The XML constructor walks the element's direct children once and
 * dispatches on each child's name. Single-value children set a field, and a later duplicate
 * overwrites an earlier one. Repeated children (type, photo, weekday_text under opening_hours) are
 * gathered into lists in document order and turned into arrays at the end. Each PlacePhoto URL
 * method fills its missing size limits from the photo's own Width and Height and then hands off to
 * a static method on PlacePhotoRequest2.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data holder with public fields. Nothing is validated, and fields whose XML child is absent
/// keep their initial values.
/// </summary>
public class PlaceResult2
{
    /// <summary>
    /// Filled only from the first child of a geometry element through
    /// XmlElementWrapper.ReadLngLatVector, so the component order is whatever that helper produces.
    /// It stays Vector2.zero when there is no geometry child.
    /// </summary>
    public Vector2 Location;

    public string IconUrl;

    public string Id;

    public string FormattedAddress;

    public string Name;

    public string PlaceId;

    public string Reference;

    /// <summary>
    /// After the XML constructor this is never null: with no type children it is an empty array.
    /// The parameterless constructor leaves it null.
    /// </summary>
    public string[] Types;

    public string Vicinity;

    /// <summary>
    /// Starts at -1 because the XML constructor only assigns it when a price_level child exists. A
    /// caller can therefore tell "no price level" apart from a real level of 0.
    /// </summary>
    public int PriceLevel = -1;

    /// <summary>
    /// Unlike PriceLevel, this has no sentinel, so a missing rating and a rating of 0 both read as
    /// 0.
    /// </summary>
    public float Rating;

    /// <summary>
    /// Only set inside the opening_hours branch, so it is false whenever that child is missing.
    /// </summary>
    public bool IsOpenNow;

    public string Scope;

    /// <summary>
    /// Gathers weekday_text values from every opening_hours child. If two such children appear,
    /// their texts are concatenated in document order rather than replaced.
    /// </summary>
    public string[] WeekdayText;

    /// <summary>
    /// Non-null (possibly empty) after the XML constructor, with one entry per photo child in
    /// document order.
    /// </summary>
    public PlacePhoto[] Photos;

    /// <summary>
    /// Stays null unless a plus_code child is present. Callers must check it before reading
    /// GlobalCode or CompoundCode.
    /// </summary>
    public PlusCode PlusCodeInfo;

    /// <summary>
    /// Leaves every array field null, PriceLevel at -1 and all other fields at their defaults.
    /// Callers filling fields by hand must set the arrays themselves.
    /// </summary>
    public PlaceResult2()
    {
    }

    /// <summary>
    /// Reads only direct children of element, one pass in document order. Each scalar branch
    /// overwrites its field, so with two name children the last one wins. Example: children name
    /// "A", type "x", type "y", name "B" give Name "B" and Types ["x","y"].
    /// </summary>
    public PlaceResult2(XmlElementWrapper element)
    {
        // Three accumulators for the repeated children: list holds photos, list2 holds types and
        // list3 holds weekday texts. They are only copied into fields after the loop finishes.
        List<PlacePhoto> list = new List<PlacePhoto>();
        List<string> list2 = new List<string>();
        List<string> list3 = new List<string>();
        // Any exception from an item reader here is not caught. Unlike the nested classes, a bad
        // child aborts the whole constructor.
        foreach (XmlElementWrapper item in element)
        {
            if (item.ElementName == "name")
            {
                Name = item.ReadSelfValue();
            }
            else if (item.ElementName == "id")
            {
                Id = item.ReadSelfValue();
            }
            else if (item.ElementName == "vicinity")
            {
                Vicinity = item.ReadSelfValue();
            }
            else if (item.ElementName == "type")
            {
                // Each type child adds one entry rather than replacing, because a place can carry
                // several types.
                list2.Add(item.ReadSelfValue());
            }
            else if (item.ElementName == "geometry")
            {
                // Assumes the location is the geometry element's first child. Any later children
                // of geometry, if present, are not read.
                Location = XmlElementWrapper.ReadLngLatVector(item[0]);
            }
            else if (item.ElementName == "rating")
            {
                // ReadSelfValue<float> converts the element text. How non-numeric text is handled
                // depends on XmlElementWrapper.
                Rating = item.ReadSelfValue<float>();
            }
            else if (item.ElementName == "icon")
            {
                IconUrl = item.ReadSelfValue();
            }
            else if (item.ElementName == "reference")
            {
                Reference = item.ReadSelfValue();
            }
            else if (item.ElementName == "place_id")
            {
                PlaceId = item.ReadSelfValue();
            }
            else if (item.ElementName == "scope")
            {
                Scope = item.ReadSelfValue();
            }
            else if (item.ElementName == "price_level")
            {
                // Overwrites the -1 sentinel only when the child exists, so the sentinel survives
                // for places without a price level.
                PriceLevel = item.ReadSelfValue<int>();
            }
            else if (item.ElementName == "formatted_address")
            {
                FormattedAddress = item.ReadSelfValue();
            }
            else if (item.ElementName == "opening_hours")
            {
                // An exact, case-sensitive string comparison: only the text "true" sets the flag.
                // "True", "1" or any other value leaves it false.
                IsOpenNow = item.ReadValueOrDefault<string>("open_now") == "true";
                // Searches within this opening_hours element with FindNodes. Every match is
                // appended to list3, so the order of WeekdayText follows the order FindNodes
                // returns.
                XmlElementWrapper[] array = item.FindNodes("weekday_text", null);
                foreach (XmlElementWrapper node in array)
                {
                    list3.Add(node.ReadSelfValue());
                }
            }
            else if (item.ElementName == "photo")
            {
                // PlacePhoto swallows its own parse errors, so a malformed photo still adds an
                // entry here, possibly with default fields.
                list.Add(new PlacePhoto(item));
            }
            else if (item.ElementName == "plus_code")
            {
                // A second plus_code child replaces the first.
                PlusCodeInfo = new PlusCode(item);
            }
            else
            {
                // Unrecognised child names are only logged to the Unity console and otherwise
                // ignored, so new element kinds never fail the parse.
                Debug.Log(item.ElementName);
            }
        }
        // Converting after the loop guarantees non-null arrays even when no matching children
        // appeared.
        Photos = list.ToArray();
        Types = list2.ToArray();
        WeekdayText = list3.ToArray();
    }

    /// <summary>
    /// One photo entry. Width and Height are the defaults used by every PhotoUrlVariant method when
    /// the caller leaves a size limit unset.
    /// </summary>
    public class PlacePhoto
    {
        public int Width;

        public int Height;

        /// <summary>
        /// Passed unchanged to every PlacePhotoRequest2 call. It stays null when the parameterless
        /// constructor is used, or when reading it failed in the XML constructor.
        /// </summary>
        public string PhotoReference;

        /// <summary>
        /// May be null if the XML constructor threw before assigning it, and always null after the
        /// parameterless constructor.
        /// </summary>
        public string[] HtmlAttributions;

        public PlacePhoto()
        {
        }

        /// <summary>
        /// Each null limit is replaced by the stored size, while an explicit value, even 0, is
        /// kept. Example: for a 1600×1200 photo, PhotoUrlVariant01(key, 400) passes maxWidth 400
        /// and maxHeight 1200, with no aspect-ratio scaling. The call then goes to
        /// PlacePhotoRequest2.PhotoUrlVariant35.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant01(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            // This is a static method on PlacePhotoRequest2 and not this instance method, so
            // matching names between the two classes do not cause recursion.
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Same defaulting as PhotoUrlVariant01, but it forwards to
        /// PlacePhotoRequest2.PhotoUrlVariant06.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant02(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Same defaulting; the target is PlacePhotoRequest2.PhotoUrlVariant22.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant03(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant22(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Same defaulting; the target is PlacePhotoRequest2.PhotoUrlVariant26.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant04(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant26(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant05(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant22(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// The whole body sits in one try block, so a failure stops parsing at that point. Fields
        /// read before the failure keep their values and the rest stay at their defaults.
        /// </summary>
        public PlacePhoto(XmlElementWrapper element)
        {
            try
            {
                // Width and Height are read with defaults, so a missing size falls back to
                // whatever ReadValueOrDefault yields. That value is what the URL methods will use
                // as the default limit.
                Width = element.ReadValueOrDefault<int>("width");
                Height = element.ReadValueOrDefault<int>("height");
                // This indexes the child directly instead of using a default. If the lookup or
                // read throws, the catch below ends parsing, leaving PhotoReference and
                // HtmlAttributions null.
                PhotoReference = element["photo_reference"].ReadSelfValue();
                List<string> list = new List<string>();
                // Collects every html_attributions node found under this photo, in the order
                // FindNodes returns them.
                XmlElementWrapper[] array = element.FindNodes("html_attributions", null);
                foreach (XmlElementWrapper node in array)
                {
                    list.Add(node.ReadSelfValue());
                }
                // Assigned only after all attributions are read, so a failure partway through
                // leaves the field null rather than partly filled.
                HtmlAttributions = list.ToArray();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same defaulting as the other variants; the target is
        /// PlacePhotoRequest2.PhotoUrlVariant41.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant06(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant07(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant08(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant26(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant09(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant10(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant11(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant12(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant13(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant14(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Same defaulting; the target is PlacePhotoRequest2.PhotoUrlVariant20.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant15(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant20(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant16(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant17(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant18(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant19(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant20(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant26(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant21(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// The instance method and its target share a name, but the call goes to the static
        /// PlacePhotoRequest2.PhotoUrlVariant22.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant22(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant22(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant23(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant24(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant25(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant26(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant26(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant27(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant26(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant28(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant29(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant30(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant31(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant32(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant20(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant33(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant41(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant34(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant22(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Forwards to the same-named static PlacePhotoRequest2.PhotoUrlVariant35 after filling in
        /// the defaults.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant35(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant36(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant37(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant20(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant38(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant20(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant39(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant20(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        public PlacePhotoRequest2 PhotoUrlVariant40(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant35(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// Of the 42 variants, this is the only one that forwards to
        /// PlacePhotoRequest2.PhotoUrlVariant03.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant41(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant03(apiKey, PhotoReference, maxWidth, maxHeight);
        }

        /// <summary>
        /// The last variant; same defaulting, and the target is
        /// PlacePhotoRequest2.PhotoUrlVariant06.
        /// </summary>
        public PlacePhotoRequest2 PhotoUrlVariant42(string apiKey, int? maxWidth = default(int?), int? maxHeight = default(int?))
        {
            if (!maxWidth.HasValue)
            {
                maxWidth = Width;
            }
            if (!maxHeight.HasValue)
            {
                maxHeight = Height;
            }
            return PlacePhotoRequest2.PhotoUrlVariant06(apiKey, PhotoReference, maxWidth, maxHeight);
        }
    }

    /// <summary>
    /// Holds the two codes read from a plus_code child. Either code may be null or default when it
    /// is missing or when reading failed.
    /// </summary>
    public class PlusCode
    {
        public string GlobalCode;

        public string CompoundCode;

        /// <summary>
        /// Both reads are wrapped in one try block. If the first read throws, CompoundCode is never
        /// attempted and both fields stay unset.
        /// </summary>
        public PlusCode(XmlElementWrapper element)
        {
            try
            {
                GlobalCode = element.ReadValueOrDefault<string>("global_code");
                CompoundCode = element.ReadValueOrDefault<string>("compound_code");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaves both codes null, for callers that build the record by hand.
        /// </summary>
        public PlusCode()
        {
        }
    }
}
