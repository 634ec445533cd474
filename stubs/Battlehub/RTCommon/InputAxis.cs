// Stand-in for Battlehub's InputAxis.
namespace Battlehub.RTCommon
{
    public enum InputAxis
    {
        X,
        Y,
        Z,
        Horizontal,
        Vertical,
    }
}
