/*
 * Shared string constants naming the hub backends, plus the network message key used to signal
 * issue activity between peers.
 */
namespace WelmeTor.UnityApp
{
public class HubStrings
{
    public static readonly string NONE = "None";
    public static readonly string BIM360 = "BIM360";
    public static readonly string BIMTrack = "BIMTrack";
    public static readonly string FulcrumPlus = "Fulcrum";
    public static readonly string WELMETOR = "WelmeTor";
    public static readonly string ISSUE_ACTIVITY = "ISSUE_UPDATE_SIGNALS";
}
}
