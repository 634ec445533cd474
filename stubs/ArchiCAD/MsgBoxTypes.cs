// Stand-in for the message box option enums of the ArchiCAD .NET wrapper.
namespace ArchiCAD
{
    public enum MsgBoxDefButtonTypes { DefButton1, DefButton2 }

    public enum MsgBoxIconTypes { IconNoIcon, Alert, Information }

    public enum MsgBoxButtonsTypes { OkOnly, TwoOkCancel }
}
