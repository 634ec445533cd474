/*
 * Calls a named method on a target; each call has a blocking form that returns its result and an
 * async form that hands the same result type to a callback.
 */
using System;

public interface IRemoteCallService
{
    string[] Invoke(string target, string method, TaggedText[] arguments, bool option);
    string[] Query(string target, string method, bool option);
    string Execute(string target, string method, string command, TaggedText[] arguments);
    void InvokeAsync(string target, string method, TaggedText[] arguments, bool option, Action<string[]> callback);
    void QueryAsync(string target, string method, bool option, Action<string[]> callback);
    void ExecuteAsync(string target, string method, string command, TaggedText[] arguments, Action<string> callback);
}
