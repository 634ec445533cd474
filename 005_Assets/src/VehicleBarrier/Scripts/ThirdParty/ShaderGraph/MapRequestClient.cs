using System;
using System.IO;
using System.Linq;

/// <summary>
/// The client that MapRequests sends its requests to: the host's file dialogs. Execute(title, folder, name, filters)
/// answers a save dialog accepted as offered: the folder (DefaultFolder when none is given), the name and the first
/// filter's extension; with no filter it answers the folder itself. The other requests have no host here: they
/// answer nothing.
/// </summary>
public class MapRequestClient : IRemoteCallService
{
    /// <summary>The folder a dialog opens in when the request names none.</summary>
    public static string DefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    public string Execute(string target, string method, string command, TaggedText[] arguments)
    {
        string folder = string.IsNullOrEmpty(method) ? DefaultFolder : method;
        string extension = arguments?.Where(a => a.Tags != null).SelectMany(a => a.Tags).FirstOrDefault();
        if (string.IsNullOrEmpty(command) && extension == null) return folder;
        return Path.Combine(folder, (command ?? "") + (extension == null ? "" : "." + extension.TrimStart('.')));
    }

    public string[] Invoke(string target, string method, TaggedText[] arguments, bool option) => new string[0];

    public string[] Query(string target, string method, bool option) => new string[0];

    public void InvokeAsync(string target, string method, TaggedText[] arguments, bool option, Action<string[]> callback) => callback?.Invoke(Invoke(target, method, arguments, option));

    public void QueryAsync(string target, string method, bool option, Action<string[]> callback) => callback?.Invoke(Query(target, method, option));

    public void ExecuteAsync(string target, string method, string command, TaggedText[] arguments, Action<string> callback) => callback?.Invoke(Execute(target, method, command, arguments));
}
