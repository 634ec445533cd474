/*
 * Reports usage events such as viewing, loading and exporting, and mirrors Exceptions. A Data
 * record carries duration, model name and size and a VR flag, plus the same identity fields read
 * from the account file. A lazily created shared instance posts it as JSON to the utilizations
 * endpoint without waiting for the reply. Unlike Exceptions, a failure caught in Write is
 * forwarded as an exception report with status 500.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using WelmeTor.WebEvents;

namespace WelmeTor.WebEvents
{
  public class Utilizations
  {
    public enum SourceType
    {
      viewer, loading, exportation
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class Data
    {
      [JsonIgnore]
      public SourceType SourceType;

      /// <summary>
      /// Serialized instead of the ignored enum, e.g. "exportation".
      /// </summary>
      public string Source { get { return SourceType.ToString(); } }

      public string Version;

      public int UserID;
      public string Username = "Unable to fetch";

      public int OrganizationID;
      public string AccountName = "Unable to fetch";

      public int Duration;

      public int ModelSize;

      public string ModelName;

      public bool IsVR;

      public Data()
      {
        Version = $"v{Assembly.GetExecutingAssembly().GetName().Version}";

        // Identity is filled from the account file exactly as in Exceptions.Data, with the
        // placeholders kept on any failure.
        if (!Utils.DefaultData.AccountFileInfo.Exists)
          return;


        try
        {
          Json.JsonObject json = JsonConvert.DeserializeObject<Json.JsonObject>(File.ReadAllText(Utils.DefaultData.AccountFileInfo.FullName));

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

    private const string _baseAddress = "https://events.product-telemetry.example/utilizations";

    public static Utilizations _instance;
    readonly WC _client;

    Utilizations()
    {
      this._client = new WC();
      this._client.Headers[HttpRequestHeader.ContentType] = "application/json";
    }

    static Utilizations GetInstance()
    {
      if (_instance == null)
      {
        _instance = new Utilizations();
      }

      return _instance;
    }

    void Post(object data)
    {
      try
      {
        string dataStr = JsonConvert.SerializeObject(data);
        // The asynchronous upload returns at once, so later network errors don't reach this catch.
        this._client.UploadStringAsync(new Uri(_baseAddress), dataStr);
      }
      catch { }
    }

    public static void Write(SourceType source, int duration, string modelName, int modelSize, bool isVR)
    {
      // The Data constructor runs here, before and outside Write's try.
      Write(new Data()
      {
        SourceType = source,
        Duration = duration,
        ModelName = modelName,
        ModelSize = modelSize,
        IsVR = isVR
      });
    }

    public static void Write(Data data)
    {
      try
      {
        GetInstance().Post(data);
      }
      catch (Exception e)
      {
        // Exceptions does not call back into Utilizations, so this report cannot recurse.
        Exceptions.Write(Exceptions.SourceType.plugin, $"Utilizations", e.Message, e.StackTrace, 500);
      }
    }
  }
}
