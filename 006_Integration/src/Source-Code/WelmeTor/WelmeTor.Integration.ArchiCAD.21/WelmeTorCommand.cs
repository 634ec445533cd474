/*
 * Adds WelmeTor export and license commands to ArchiCAD. When the assembly is registered for COM,
 * it registers the two commands and their root menu, and unregistering removes the same three
 * entries. The export handler first checks the environment and gets an export mode, where -1 means
 * do nothing. It then picks a target file, beside the saved project or as a uniquely named
 * temporary .3ds file, and shows ViewPicker. CollaborationFileExportService writes the file only
 * if the user pressed Export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using WelmeTorCommon;
using ArchiCAD;
using System.IO;
using System.Runtime.InteropServices;
using ArchiCADUI;
using VerifyActivationUI;

namespace ArchiCAD
{
    [System.Runtime.InteropServices.Guid("c3d357a7-b10d-4d90-88e7-afbe89e5fd7c")]
    public static class WelmeTorCommand
    {
        #region COMServerRegistration

        [ComRegisterFunction()]
        [ComVisible(false)]
        public static void RegisterFunction(Type type)
        {
            Registry.RegisterAddOnCommand((int)OnlyVisibleGeometryTo3DS.MenuCommands.WelmeTor, new AddOnCommandInfo("WelmeTor", WelmeTorCommandHandler));
            Registry.RegisterAddOnCommand((int)OnlyVisibleGeometryTo3DS.MenuCommands.License, new AddOnCommandInfo("License Information", LicenseCommandHandler));

            Registry.RegisterAddOnMenu((int)OnlyVisibleGeometryTo3DS.MenuCommands.Root, new AddOnMenuInfoItem("WelmeTor", "WelmeTor Information", false));
        
        }

        [ComUnregisterFunctionAttribute()]
        [ComVisible(false)]
        public static void UnregisterFunction(Type type)
        {
            Registry.UnregisterAddOnCommand((int)OnlyVisibleGeometryTo3DS.MenuCommands.WelmeTor);
            Registry.UnregisterAddOnCommand((int)OnlyVisibleGeometryTo3DS.MenuCommands.License);
            Registry.RemoveAddOnMenu((int) OnlyVisibleGeometryTo3DS.MenuCommands.Root);
        }

        #endregion

        /// <summary>
        /// Hides every item in the empty-selection context menu whose default command is the
        /// WelmeTor command.
        /// </summary>
        internal static void SyncContextMenus()
        {
            foreach (var item in MenuItemCollection.GetStandardMenu(MenuItemCollection.StandardMenuTypeID.ContextMenuForEmpty).MenuItems)
                if (item.DefaultCommandID == (short)OnlyVisibleGeometryTo3DS.MenuCommands.WelmeTor)
                    item.IsHidden = true;
        }

        public static void WelmeTorCommandHandler(bool bIsInvokedFromMenu, double NotUsedParam1, int NotUsedParam2)
        {
            // With no version reported, the command returns silently without updating anything.
            if (EnvironmentUpdater.getVersion() == null) return;

            EnvironmentUpdater.update();

            int mode = EnvironmentUpdater.getMode();

            // Mode -1 ends the command with no dialog. Every other value is passed unchanged to
            // GetFileName and CreateFile.
            if (mode != -1)
            {
                // A null or empty project path marks an unsaved model, so there is no folder or
                // base name to build a path from.
                if (ArchiCAD.Registry.GetApplication().OpenedProjectPath == null || ArchiCAD.Registry.GetApplication().OpenedProjectPath == "")
                {
                    MsgBox.Defbutton = MsgBoxDefButtonTypes.DefButton1;
                    MsgBox.Icon = MsgBoxIconTypes.IconNoIcon;
                    MsgBox.Buttons = MsgBoxButtonsTypes.TwoOkCancel;
                    MsgBox.AddString("WelmeTor will try to export a temporary .3ds file because the current model has not been saved yet.");
                    MsgBox.AddString("");
                    MsgBox.AddString("If it has any textures they will need to be manually copied to the same directory WelmeTor uses.");
                    MsgBox.AddString("");
                    MsgBox.AddString("Would you like to continue?");

                    // Only a return value of 1 continues. Any other choice ends the command
                    // without exporting.
                    if (MsgBox.ShowModal() == 1)
                    {
                        try
                        {
                            String path = Path.GetTempPath();
                            // The name always ends in ".3ds" here, whatever the mode, and a new
                            // GUID keeps it from clashing with earlier exports.
                            String fileName = path + Guid.NewGuid().ToString() + ".3ds";
                            
                            ViewPicker viewPicker = new ViewPicker(fileName);
                            // Wrapping ArchiCAD's main window handle makes it the owner of the
                            // modal dialog.
                            if (viewPicker.ShowDialog(new WinWrapper(ArchiCAD.Registry.GetApplication().MainWindow.Hwnd)) != DialogResult.OK)
                                return;

                            CollaborationFileExportService.CreateFile(mode, fileName);
                        }
                        catch (Exception ex)
                        {
                            MsgBox.Defbutton = MsgBoxDefButtonTypes.DefButton1;
                            MsgBox.Icon = MsgBoxIconTypes.Alert;
                            MsgBox.Buttons = MsgBoxButtonsTypes.OkOnly;
                            MsgBox.AddString("An error occured while exporting.");
                            MsgBox.AddString("");
                            MsgBox.AddString("Exception: " + ex.Message);
                            MsgBox.AddString("Stack Trace: " + ex.StackTrace);
                            MsgBox.ShowModal();

                            return;
                        }

                        return;
                    }
                    return;
                }

                // GetFileName is evaluated again for CreateFile, and both calls read the same
                // opened project path.
                ViewPicker vp = new ViewPicker(GetFileName(mode));
                if (vp.ShowDialog(new WinWrapper(ArchiCAD.Registry.GetApplication().MainWindow.Hwnd)) != DialogResult.OK)
                    return;
                CollaborationFileExportService.CreateFile(mode, GetFileName(mode));
            }
        }

        private static String GetFileName(int mode)
        {
            // The extension comes from the mode. For "C:\Projects\House.pln", mode 2 gives
            // "C:\Projects\House.3mf", and any other mode gives "C:\Projects\House.3ds".
            if (mode != 2) 
            {
                return Path.Combine(Path.GetDirectoryName( ArchiCAD.Registry.GetApplication().OpenedProjectPath), Path.GetFileNameWithoutExtension(ArchiCAD.Registry.GetApplication().OpenedProjectPath) + ".3ds");
            }
            else
            {
                return Path.Combine(Path.GetDirectoryName(ArchiCAD.Registry.GetApplication().OpenedProjectPath), Path.GetFileNameWithoutExtension(ArchiCAD.Registry.GetApplication().OpenedProjectPath) + ".3mf");
            }
        }

        public static void LicenseCommandHandler(bool bIsInvokedFromMenu, double NotUsedParam1, int NotUsedParam2)
        {
            // The activation form opens modally over ArchiCAD's main window, and its result is
            // ignored.
            VerifyActivationForm f = new VerifyActivationForm();
            f.ShowDialog(new WinWrapper(ArchiCAD.Registry.GetApplication().MainWindow.Hwnd));
        }
    }
}
