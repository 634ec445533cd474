/*
 * Sends exception reports as JSON to a remote events endpoint. Callers use a static Write. One
 * overload builds a Data record, whose constructor fills the assembly version and the user and
 * organization identity from the account file. Write then lazily creates one shared instance,
 * whose web client posts the serialized record without waiting for the reply. Errors from reading
 * the account file, creating the client or starting the post are caught and dropped.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using WelmeTor.Json;

namespace WelmeTor.WebEvents
{
  public class Exceptions
  {
    public enum SourceType
    {
      launcher, viewer, plugin,
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class Data
    {
      [JsonIgnore]
      public SourceType SourceType;

      /// <summary>
      /// Serialized in place of the ignored enum, so the JSON carries the member name, e.g.
      /// "plugin".
      /// </summary>
      public string Source { get { return SourceType.ToString(); } }

      public string Version;

      public int UserID;
      /// <summary>
      /// This placeholder stays when the account file is absent, unreadable or lacks the key.
      /// </summary>
      public string Username = "Unable to fetch";

      public int OrganizationID;
      public string AccountName = "Unable to fetch";

      public string Name;

      public string Message;

      public int StatusCode;

      public string StackTrace;

      public Data()
      {
        Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";

        if (!Utils.DefaultData.AccountFileInfo.Exists)
          return;


        try
        {
          // Each key is read on its own, so a missing key keeps its default. A parse or conversion
          // error is caught, and fields already set before it keep their values.
          JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(Utils.DefaultData.AccountFileInfo.FullName));

          if (json.ContainsKey("UserName"))
            Username = json["UserName"].AsStringValue;
          if (json.ContainsKey("OrganizationAccountName"))
            AccountName = json["OrganizationAccountName"].AsStringValue;
          if (json.ContainsKey("UserId"))
            UserID = json["UserId"].AsIntValue;
          if (json.ContainsKey("OrganizationId"))
            OrganizationID = json["OrganizationId"].AsIntValue;
        }
        catch { }
      }
    }

    private const string _baseAddress = "https://events.product-telemetry.example/exceptions";

    public static Exceptions _instance;
    readonly WC _client;

    Exceptions()
    {
      this._client = new WC();
      this._client.Headers[HttpRequestHeader.ContentType] = "application/json";
    }

    static Exceptions GetInstance()
    {
      if (_instance == null)
      {
        _instance = new Exceptions();
      }

      return _instance;
    }

    void Post(object data)
    {
      try
      {
        string dataStr = JsonConvert.SerializeObject(data);
        // UploadStringAsync returns before the request completes, so this catch only sees errors
        // raised while starting it.
        this._client.UploadStringAsync(new Uri(_baseAddress), dataStr);
      }
      catch { }
    }

    public static void Write(SourceType source, string name, string message, string stackTrace, int statusCode)
    {
      // The Data constructor fills Version and the account fields before this initializer sets the
      // report fields.
      Write(new Data()
      {
        SourceType = source,
        Name = name,
        Message = message,
        StatusCode = statusCode,
        StackTrace = stackTrace,
      });
    }

    public static void Write(Data data)
    {
      try
      {
        GetInstance().Post(data);
      }
      catch { }
    }
  }
}
