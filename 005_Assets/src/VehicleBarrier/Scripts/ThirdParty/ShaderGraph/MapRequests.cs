public class MapRequests
{
    private static IRemoteCallService client;

    public static void SendRequestAsync(string target, string method, TaggedText[] options, bool flag, System.Action<string[]> callback)
    {
        client.InvokeAsync(target, method, options, flag, callback);
    }

    public static string GetTextResponseSingle(string target, string method, string text, string option)
    {
        TaggedText[] buildFilter = (string.IsNullOrEmpty(option) ? null : new TaggedText[1] { new TaggedText("", new string[1] { option }) });
        return GetTextResponseAlt(target, method, text, buildFilter);
    }

    public static string GetTextResponseAlt(string target, string method, string text, TaggedText[] options)
    {
        return client.Execute(target, method, text, options);
    }

    public static void SendSingleTextAsync(string target, string method, string text, string option, System.Action<string> callback)
    {
        TaggedText[] buildFilter = (string.IsNullOrEmpty(option) ? null : new TaggedText[1] { new TaggedText("", new string[1] { option }) });
        SendTextCallbackE(target, method, text, buildFilter, callback);
    }

    static MapRequests()
    {
        client = new MapRequestClient();
    }

    public static void SendSingleOptionAsync(string target, string method, string option, bool flag, System.Action<string[]> callback)
    {
        TaggedText[] buildFilter = (string.IsNullOrEmpty(option) ? null : new TaggedText[1] { new TaggedText("", new string[1] { option }) });
        SendRequestAsync(target, method, buildFilter, flag, callback);
    }

    public static string[] SendArrayRequestD(string target, string method, TaggedText[] options, bool flag)
    {
        return client.Invoke(target, method, options, flag);
    }

    public static void RequestPollD(string target, string method, bool flag, System.Action<string[]> callback)
    {
        client.QueryAsync(target, method, flag, callback);
    }

    public static string[] GetResponseRaw(string target, string method, bool flag)
    {
        return client.Query(target, method, flag);
    }

    public static string[] GetSingleOptionResponse(string target, string method, string option, bool flag)
    {
        TaggedText[] buildFilter = (string.IsNullOrEmpty(option) ? null : new TaggedText[1] { new TaggedText("", new string[1] { option }) });
        return SendArrayRequestD(target, method, buildFilter, flag);
    }

    public static void SendTextCallbackE(string target, string method, string text, TaggedText[] options, System.Action<string> callback)
    {
        client.ExecuteAsync(target, method, text, options, callback);
    }
}
