/*
 * Holds the map and geocoding service credentials entered in the Inspector and exposes them
 * through static members, so other code can read a key without holding a reference to the
 * component. OnEnable stores the most recently enabled instance in a static field. Every static
 * getter reads one of the ten string fields through that instance, and returns null while no
 * instance is stored or after it has been destroyed. The boolean properties and Has/Is methods
 * wrap those getters in string.IsNullOrEmpty, so an absent component and a blank field give the
 * same answer. Several getter names lead to the same field.
 */
using UnityEngine;

[BindingAttribute2("Key Manager", typeof(OnlineMapsControlBase), true)]
[AddComponentMenu("SylaRa/Online Maps/Plugins/Key Manager")]
public class OnlineMapsKeyManager : MonoBehaviour
{
    /// <summary>
    /// The last-enabled instance, shared by all static members. Inside this class the name refers
    /// to this static field, which hides the inherited Component.gameObject property, so here it
    /// never means the owning GameObject. It is set in OnEnable and not cleared on disable. The !=
    /// null tests use Unity's overloaded comparison, which also treats a destroyed component as
    /// null.
    /// </summary>
    private static OnlineMapsKeyManager gameObject;

    /// <summary>
    /// Serialized credential fields filled in through the Inspector. The static getters below read
    /// them from the stored instance, and an empty string is handled exactly like a missing
    /// component.
    /// </summary>
    public string amap;
    public string bingMaps;
    public string googleMaps;
    public string hereApiKey;
    public string hereAppCode;
    public string hereAppID;
    public string mapboxAccessToken;
    public string openRouteService;
    public string QqMapsKey;
    public string what3Words;

    /// <summary>
    /// Each ...Enabled property reports whether its service has a non-empty value on the stored
    /// instance. For example, amap = "" and no enabled instance both give false.
    /// </summary>
    public static bool AmapEnabled
    {
        get { return !string.IsNullOrEmpty(AMap()); }
    }

    public static bool BingMapsEnabled
    {
        get { return !string.IsNullOrEmpty(BingMaps()); }
    }

    public static bool GoogleMapsEnabled
    {
        get { return !string.IsNullOrEmpty(GoogleMaps()); }
    }

    /// <summary>
    /// HERE app credentials count only as a pair. Code "a" with an empty ID gives false, as does an
    /// empty code with any ID.
    /// </summary>
    public static bool HasHereAppCredentials
    {
        get { return !string.IsNullOrEmpty(HereAppCode()) && !string.IsNullOrEmpty(HereAppID()); }
    }

    /// <summary>
    /// Independent of the app code/ID pair: a HERE API key alone makes this true, whatever the pair
    /// holds.
    /// </summary>
    public static bool HereKeyEnabled
    {
        get { return !string.IsNullOrEmpty(HereApiKey()); }
    }

    public static bool MapboxEnabled
    {
        get { return !string.IsNullOrEmpty(Mapbox()); }
    }

    public static bool OpenRouteServiceEnabled
    {
        get { return !string.IsNullOrEmpty(OpenRouteService()); }
    }

    public static bool QqEnabled
    {
        get { return !string.IsNullOrEmpty(GetQq()); }
    }

    public static bool What3WordsEnabled
    {
        get { return !string.IsNullOrEmpty(What3Words()); }
    }

    /// <summary>
    /// The Has... methods repeat the Enabled tests as methods. Each calls a getter that returns the
    /// same field, so HasAmap, HasAmapKey and HasAmapKeyText give the same answer at the same
    /// moment.
    /// </summary>
    public static bool HasAmap()
    {
        return !string.IsNullOrEmpty(AMap());
    }

    public static bool HasAmapCredential()
    {
        return !string.IsNullOrEmpty(AMap());
    }

    public static bool HasAmapKey()
    {
        return !string.IsNullOrEmpty(GetAmapKeyValue());
    }

    public static bool HasAmapKeyText()
    {
        return !string.IsNullOrEmpty(GetAmapSecretKey());
    }

    public static bool HasAmapKeyValue()
    {
        return !string.IsNullOrEmpty(GetAmapKey());
    }

    public static bool HasBingMapsKey()
    {
        return !string.IsNullOrEmpty(BingMaps());
    }

    /// <summary>
    /// Same test as HasHereAppCredentials, reached through GetHereAppCodeRaw, which reads the same
    /// hereAppCode field as HereAppCode.
    /// </summary>
    public static bool HasBothHereCredentials()
    {
        return !string.IsNullOrEmpty(GetHereAppCodeRaw()) && !string.IsNullOrEmpty(HereAppID());
    }

    public static bool HasGoogleMapsApiKey()
    {
        return !string.IsNullOrEmpty(GetGoogleMapsApiKey());
    }

    public static bool HasGoogleMapsKey()
    {
        return !string.IsNullOrEmpty(GetGoogleMapsApiKey());
    }

    public static bool HasGoogleMapsRaw()
    {
        return !string.IsNullOrEmpty(GetGoogleMapsRaw());
    }

    public static bool HasHereApiKey()
    {
        return !string.IsNullOrEmpty(GetHereApiKeySecret());
    }

    public static bool HasHereApiKeyText()
    {
        return !string.IsNullOrEmpty(GetHereApiKeyText());
    }

    public static bool HasHereAppCodeAndId()
    {
        return !string.IsNullOrEmpty(HereAppCode()) && !string.IsNullOrEmpty(GetHereAppIdText());
    }

    /// <summary>
    /// True only for a half-filled pair: code set and ID null or empty. Example: code "c" with ID
    /// "" gives true, code "c" with ID "i" gives false, and an empty code gives false whatever the
    /// ID.
    /// </summary>
    public static bool HasHereAppCodeWithoutId()
    {
        return !string.IsNullOrEmpty(HereAppCode()) && string.IsNullOrEmpty(GetHereAppIdRaw());
    }

    public static bool HasHereKey()
    {
        return !string.IsNullOrEmpty(GetHereApiKeyRaw());
    }

    public static bool HasMapboxAccessToken()
    {
        return !string.IsNullOrEmpty(GetMapboxAccessToken());
    }

    public static bool HasMapboxToken()
    {
        return !string.IsNullOrEmpty(GetMapboxTokenRaw());
    }

    public static bool HasMapboxTokenValue()
    {
        return !string.IsNullOrEmpty(GetMapboxTokenRaw());
    }

    public static bool HasOpenRouteService()
    {
        return !string.IsNullOrEmpty(OpenRouteService());
    }

    public static bool HasOpenRouteServiceKey()
    {
        return !string.IsNullOrEmpty(GetOpenRouteServiceToken());
    }

    public static bool HasOpenRouteServiceToken()
    {
        return !string.IsNullOrEmpty(GetOpenRouteServiceApiKey());
    }

    public static bool HasQqKey()
    {
        return !string.IsNullOrEmpty(GetQqCredentialText());
    }

    public static bool HasQqMapsKey()
    {
        return !string.IsNullOrEmpty(GetQqMapsKey());
    }

    public static bool HasQqValue()
    {
        return !string.IsNullOrEmpty(GetQqCredentialText());
    }

    public static bool HasWhat3Words()
    {
        return !string.IsNullOrEmpty(GetWhat3WordsValue());
    }

    public static bool HasWhat3WordsValue()
    {
        return !string.IsNullOrEmpty(GetWhat3WordsSecret());
    }

    /// <summary>
    /// Logical opposite of HasHereAppCodeWithoutId. It is false only when the code is set and the
    /// ID is empty, so code "c" with ID "" gives false. Every other combination gives true,
    /// including no stored instance, where both getters return null.
    /// </summary>
    public static bool HereAppCodeBlankOrIdPresent()
    {
        return string.IsNullOrEmpty(GetHereAppCodeValue()) || !string.IsNullOrEmpty(GetHereAppIdValue());
    }

    /// <summary>
    /// Same truth table as HereAppCodeBlankOrIdPresent, reading the fields through HereAppCode and
    /// GetHereAppIdString.
    /// </summary>
    public static bool HereAppCodeMissingOrIdPresent()
    {
        return string.IsNullOrEmpty(HereAppCode()) || !string.IsNullOrEmpty(GetHereAppIdString());
    }

    /// <summary>
    /// A third form of the same test, via GetHereAppCodeRaw and GetHereAppId.
    /// </summary>
    public static bool HereCodeBlankOrIdPresent()
    {
        return string.IsNullOrEmpty(GetHereAppCodeRaw()) || !string.IsNullOrEmpty(GetHereAppId());
    }

    /// <summary>
    /// The Is...Empty, Is...Missing and Is...Blank methods negate the matching Has... checks. They
    /// return true when the field is null or empty, and also when no instance is stored, because
    /// the getter then yields null.
    /// </summary>
    public static bool IsAmapEmpty()
    {
        return string.IsNullOrEmpty(GetAmapText());
    }

    public static bool IsAmapKeyMissing()
    {
        return string.IsNullOrEmpty(GetAmapKeyString());
    }

    public static bool IsAmapMissing()
    {
        return string.IsNullOrEmpty(AMap());
    }

    public static bool IsAmapServiceKeyMissing()
    {
        return string.IsNullOrEmpty(GetAmapServiceKey());
    }

    public static bool IsBingMapsEmpty()
    {
        return string.IsNullOrEmpty(GetBingMapsValue());
    }

    public static bool IsBingMapsKeyMissing()
    {
        return string.IsNullOrEmpty(BingMaps());
    }

    /// <summary>
    /// Like the other Is...Set methods, this tests presence rather than absence.
    /// </summary>
    public static bool IsBingMapsKeySet()
    {
        return !string.IsNullOrEmpty(BingMaps());
    }

    public static bool IsGoogleMapsKeyBlank()
    {
        return string.IsNullOrEmpty(GetGoogleMapsRaw());
    }

    public static bool IsGoogleMapsKeyMissing()
    {
        return string.IsNullOrEmpty(GetGoogleMapsKey());
    }

    public static bool IsGoogleMapsMissing()
    {
        return string.IsNullOrEmpty(GetGoogleMapsApiKey());
    }

    public static bool IsGoogleMapsTokenMissing()
    {
        return string.IsNullOrEmpty(GetGoogleMapsToken());
    }

    public static bool IsHereApiKeyMissing()
    {
        return string.IsNullOrEmpty(HereApiKey());
    }

    /// <summary>
    /// True if either HERE part is blank, making it the negation of HasBothHereCredentials. Code
    /// "c" with ID "i" gives false, and every other case gives true.
    /// </summary>
    public static bool IsHereAppCodeOrIdEmpty()
    {
        return string.IsNullOrEmpty(GetHereAppCodeRaw()) || string.IsNullOrEmpty(GetHereAppIdText());
    }

    /// <summary>
    /// Same result as IsHereAppCodeOrIdEmpty, reading through HereAppCode and GetHereAppIdValue.
    /// </summary>
    public static bool IsHereCredentialIncomplete()
    {
        return string.IsNullOrEmpty(HereAppCode()) || string.IsNullOrEmpty(GetHereAppIdValue());
    }

    /// <summary>
    /// Checks only hereApiKey and ignores the app code/ID pair.
    /// </summary>
    public static bool IsHereKeySet()
    {
        return !string.IsNullOrEmpty(GetHereApiKeyBase());
    }

    public static bool IsMapboxAccessTokenMissing()
    {
        return string.IsNullOrEmpty(GetMapboxTokenRaw());
    }

    public static bool IsMapboxMissing()
    {
        return string.IsNullOrEmpty(Mapbox());
    }

    public static bool IsMapboxTokenMissing()
    {
        return string.IsNullOrEmpty(GetMapboxTokenText());
    }

    /// <summary>
    /// Presence test on mapboxAccessToken, the inverse of IsMapboxTokenMissing.
    /// </summary>
    public static bool IsMapboxTokenSet()
    {
        return !string.IsNullOrEmpty(GetMapboxAccessTokenValue());
    }

    public static bool IsOpenRouteServiceBlank()
    {
        return string.IsNullOrEmpty(OpenRouteService());
    }

    public static bool IsOpenRouteServiceEmpty()
    {
        return string.IsNullOrEmpty(OpenRouteService());
    }

    public static bool IsOpenRouteServiceMissing()
    {
        return string.IsNullOrEmpty(OpenRouteService());
    }

    /// <summary>
    /// The Qq checks all read the QqMapsKey field, whichever getter name they call.
    /// </summary>
    public static bool IsQqEmpty()
    {
        return string.IsNullOrEmpty(GetQqApiKey());
    }

    public static bool IsQqKeyMissing()
    {
        return string.IsNullOrEmpty(GetQqCredential());
    }

    public static bool IsQqMissing()
    {
        return string.IsNullOrEmpty(GetQqKey());
    }

    public static bool IsQqValueMissing()
    {
        return string.IsNullOrEmpty(GetQqKey());
    }

    /// <summary>
    /// All What3Words checks read the what3Words field. IsWhat3WordsKeySet and IsWhat3WordsSet test
    /// presence, and the rest test absence.
    /// </summary>
    public static bool IsWhat3WordsBlank()
    {
        return string.IsNullOrEmpty(What3Words());
    }

    public static bool IsWhat3WordsEmpty()
    {
        return string.IsNullOrEmpty(What3Words());
    }

    public static bool IsWhat3WordsKeyMissing()
    {
        return string.IsNullOrEmpty(GetWhat3WordsToken());
    }

    public static bool IsWhat3WordsKeySet()
    {
        return !string.IsNullOrEmpty(What3Words());
    }

    public static bool IsWhat3WordsMissing()
    {
        return string.IsNullOrEmpty(GetWhat3WordsValue());
    }

    public static bool IsWhat3WordsSet()
    {
        return !string.IsNullOrEmpty(GetWhat3WordsValue());
    }

    public static bool IsWhat3WordsValueMissing()
    {
        return string.IsNullOrEmpty(GetWhat3WordsValue());
    }

    /// <summary>
    /// The getters return the stored instance's field or null. They neither fall back to another
    /// instance nor trim the value, so whitespace-only text such as " " counts as present in the
    /// IsNullOrEmpty checks.
    /// </summary>
    public static string AMap()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string BingMaps()
    {
        return gameObject != null ? gameObject.bingMaps : null;
    }

    /// <summary>
    /// Each Amap getter from here through GetAmapToken returns the amap field; the differing names
    /// select nothing else.
    /// </summary>
    public static string GetAmapApiKey()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapApiKeyValue()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapKey()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapKeyString()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapKeyValue()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapSecretKey()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapServiceKey()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapText()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetAmapToken()
    {
        return gameObject != null ? gameObject.amap : null;
    }

    public static string GetBingMapsValue()
    {
        return gameObject != null ? gameObject.bingMaps : null;
    }

    /// <summary>
    /// These getters all return googleMaps, as does GoogleMaps further down.
    /// </summary>
    public static string GetGoogleMapsApiKey()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string GetGoogleMapsKey()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string GetGoogleMapsRaw()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string GetGoogleMapsSecret()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string GetGoogleMapsToken()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string GetGoogleMapsValue()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    /// <summary>
    /// These HereApiKey getters, plus GetHereKey and HereApiKey below, return hereApiKey, which is
    /// kept apart from the app code and ID fields.
    /// </summary>
    public static string GetHereApiKeyBase()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string GetHereApiKeyRaw()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string GetHereApiKeySecret()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string GetHereApiKeyString()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string GetHereApiKeyText()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string GetHereApiKeyToken()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    /// <summary>
    /// These three return hereAppCode.
    /// </summary>
    public static string GetHereAppCode()
    {
        return gameObject != null ? gameObject.hereAppCode : null;
    }

    public static string GetHereAppCodeRaw()
    {
        return gameObject != null ? gameObject.hereAppCode : null;
    }

    public static string GetHereAppCodeValue()
    {
        return gameObject != null ? gameObject.hereAppCode : null;
    }

    /// <summary>
    /// These five return hereAppID. The HERE pair checks combine them with the app-code getters.
    /// </summary>
    public static string GetHereAppId()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    public static string GetHereAppIdRaw()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    public static string GetHereAppIdString()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    public static string GetHereAppIdText()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    public static string GetHereAppIdValue()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    public static string GetHereKey()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    /// <summary>
    /// The Mapbox getters here through GetMapboxTokenValue, and Mapbox below, return
    /// mapboxAccessToken.
    /// </summary>
    public static string GetMapboxAccessToken()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxAccessTokenValue()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxApiToken()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxKey()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxTokenRaw()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxTokenString()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxTokenText()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string GetMapboxTokenValue()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    /// <summary>
    /// Three names for openRouteService, plus OpenRouteService further down.
    /// </summary>
    public static string GetOpenRouteServiceApiKey()
    {
        return gameObject != null ? gameObject.openRouteService : null;
    }

    public static string GetOpenRouteServiceBase()
    {
        return gameObject != null ? gameObject.openRouteService : null;
    }

    public static string GetOpenRouteServiceToken()
    {
        return gameObject != null ? gameObject.openRouteService : null;
    }

    /// <summary>
    /// GetQq through GetQqText all return the QqMapsKey field.
    /// </summary>
    public static string GetQq()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqApiKey()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqCredential()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqCredentialText()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqKey()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqMapsKey()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqMapsToken()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqRaw()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqSecretText()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqServiceKey()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    public static string GetQqText()
    {
        return gameObject != null ? gameObject.QqMapsKey : null;
    }

    /// <summary>
    /// These four return what3Words.
    /// </summary>
    public static string GetWhat3WordsKey()
    {
        return gameObject != null ? gameObject.what3Words : null;
    }

    public static string GetWhat3WordsSecret()
    {
        return gameObject != null ? gameObject.what3Words : null;
    }

    public static string GetWhat3WordsToken()
    {
        return gameObject != null ? gameObject.what3Words : null;
    }

    public static string GetWhat3WordsValue()
    {
        return gameObject != null ? gameObject.what3Words : null;
    }

    /// <summary>
    /// Short-named getters used by the ...Enabled properties. Each reads the same field as its
    /// longer-named counterparts above.
    /// </summary>
    public static string GoogleMaps()
    {
        return gameObject != null ? gameObject.googleMaps : null;
    }

    public static string HereApiKey()
    {
        return gameObject != null ? gameObject.hereApiKey : null;
    }

    public static string HereAppCode()
    {
        return gameObject != null ? gameObject.hereAppCode : null;
    }

    public static string HereAppID()
    {
        return gameObject != null ? gameObject.hereAppID : null;
    }

    /// <summary>
    /// Returns mapboxAccessToken, the only Mapbox credential this component stores.
    /// </summary>
    public static string Mapbox()
    {
        return gameObject != null ? gameObject.mapboxAccessToken : null;
    }

    public static string OpenRouteService()
    {
        return gameObject != null ? gameObject.openRouteService : null;
    }

    public static string What3Words()
    {
        return gameObject != null ? gameObject.what3Words : null;
    }

    /// <summary>
    /// Registers this instance as the shared one each time it is enabled, so with several Key
    /// Manager components the one enabled last wins. Until one has been enabled, every getter
    /// returns null and every presence check is false; reads made before this runs, for example
    /// from another component's Awake, see no keys. Disabling does not clear the reference, so a
    /// disabled but existing component still supplies keys.
    /// </summary>
    private void OnEnable()
    {
        gameObject = this;
    }
}
