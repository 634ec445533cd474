// Stand-in for UMod's runtime library (UMod.Shared.Linker.LinkType): how a LinkBehaviour was linked.
namespace UMod.Shared.Linker
{
    public enum LinkType
    {
        GameScriptLink,
        CompileTimeLink
    }
}
