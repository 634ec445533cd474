using System;

namespace WelmeTor.Viewer
{
    // The launcher's signed-in account, as the launcher stores it in the registry (_Launcher.UserAccount).
    [Serializable]
    public struct UserAccountData
    {
    }
}
