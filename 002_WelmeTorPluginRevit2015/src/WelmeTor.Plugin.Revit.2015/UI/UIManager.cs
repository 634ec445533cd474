/*
 * Builds the plugin's ribbon under a fixed tab. Panels and push buttons are looked up by name
 * first and reused, so running the setup again adds no duplicates. A stacked title label and
 * dropdown lists the document's 3D view names. The dropdown keeps a pool of members that grows on
 * demand; surplus entries are hidden rather than removed. Bitmap icons are converted to WPF images
 * for the buttons.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using WelmeTor.Plugin.Revit.Command;
using WelmeTor.Plugin.Revit.Extension;
using WelmeTor.Plugin.Revit.Properties;
using Image = System.Windows.Media.Imaging;

namespace WelmeTor.Plugin.Revit.UI
{
    internal class UIManager
    {
        /// <summary>
        /// Returns the panel with this name on the tab if present; otherwise creates it, which
        /// needs the tab to exist.
        /// </summary>
        public static RibbonPanel CreateRibbonPanel(UIControlledApplication application, string name)
        {
            try
            {
                // GetRibbonPanels throws ArgumentException when the tab doesn't exist; that case
                // falls through to creation.
                var creator = application.GetRibbonPanels(Resources.UI_TAB_NAME);
                if (creator != null && creator.Count > 0)
                {
                    foreach (var p in creator)
                    {
                        if (p.Name == name)
                        {
                            return p;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            return application.CreateRibbonPanel(Resources.UI_TAB_NAME, name);
        }

        /// <summary>
        /// Button ids are built from tab, panel and name, e.g. name Sync on panel Export gives
        /// "&lt;tab&gt;.Export.PushButtons.Sync", bound to command class
        /// WelmeTor.Plugin.Revit.Command.Sync in this assembly. An existing button is returned
        /// untouched unless forceCreate is set, in which case it is reused and its availability and
        /// icon are applied again.
        /// </summary>
        public static PushButton CreatePushButton(RibbonPanel panel, string name, Bitmap icon = null,
            string text = null, bool forceCreate = false, bool alwaysShow = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = name;
            }

            var internalName = Resources.UI_TAB_NAME + "." + panel.Name + ".PushButtons." + name;
            // Pads the label with two spaces on each side.
            var buttonText = "  " + text + "  ";
            var commandId = "WelmeTor.Plugin.Revit.Command." + name;
            var contextHelp = new ContextualHelp(ContextualHelpType.Url, Help.HelpURL);

            PushButton button = null;
            var items = panel.GetItems();
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (item.Name == internalName)
                    {
                        if (item is PushButton b)
                        {
                            if (!forceCreate)
                            {
                                return b;
                            }

                            button = b;
                            break;
                        }
                    }
                }
            }

            if (button == null)
            {
                var buttonData = new PushButtonData(internalName, buttonText, Application.AssemblyPath, commandId);

                button = panel.AddItem(buttonData) as PushButton;
                button.SetContextualHelp(contextHelp);
                if (button == null)
                {
                    return null;
                }
            }

            // ZeroDocumentAvailable reports the command as always available, so the button stays
            // enabled even with no document open.
            if (alwaysShow)
            {
                button.AvailabilityClassName = ZeroDocumentAvailable.TypeFullName;
            }

            if (icon != null)
            {
                button.LargeImage = ConvertBitmap(icon);
            }

            return button;
        }

        /// <summary>
        /// Assumes the panel is empty, since the title and dropdown are read back at item indexes 0
        /// and 1. The title button is disabled, so its placeholder command name is never run. Ten
        /// hidden members are added up front as a pool for UpdateDropdownContent.
        /// </summary>
        public static ComboBox CreateTitledDropdown(RibbonPanel panel, string title)
        {
            var titleButtonData = new PushButtonData(
                Resources.UI_TAB_NAME + "." + panel.Name + ".TitlePushButton",
                title,
                Application.AssemblyPath,
                "dummy");
            var comboBoxData =
                new ComboBoxData(Resources.UI_TAB_NAME + "." + panel.Name + ".DropdownComboBox");

            panel.AddStackedItems(titleButtonData, comboBoxData);

            var titleButton = panel.GetItems()[0];
            titleButton.Enabled = false;

            var dropdown = panel.GetItems()[1] as ComboBox;
            if (dropdown == null)
            {
                return null;
            }

            for (var i = 0; i < 10; i++)
            {
                var itemData = new ComboBoxMemberData(string.Format("{0}.{1}.DropdownComboBoxMember.{2}",
                    Resources.UI_TAB_NAME, panel.Name, i), "dummy");
                dropdown.AddItem(itemData).Visible = false;
            }

            return dropdown;
        }

        public static void UpdateDropdownContent(RibbonPanel panel, ComboBox dropdown, Document doc)
        {
            // Fills the dropdown with the 3D view names and selects the one matching the active
            // view's name, if any.
            var texts = doc.GetView3Ds().Select(view => view.ViewName).ToList();

            UpdateDropdownContent(panel, dropdown, texts);

            var viewToSelect =
                dropdown.GetItems().FirstOrDefault(item => item.ItemText == doc.ActiveView.ViewName);
            if (viewToSelect != null)
            {
                dropdown.Current = viewToSelect;
            }
        }

        /// <summary>
        /// Grows the member pool to at least texts.Count and never shrinks it; extra members are
        /// hidden and reset to "dummy". E.g. with 10 members and 3 names, members 0–2 show the
        /// names and 3–9 are hidden; with 12 names, two members are added and all 12 show.
        /// </summary>
        public static void UpdateDropdownContent(RibbonPanel panel, ComboBox dropdown, List<string> texts)
        {
            for (var i = dropdown.GetItems().Count; i < texts.Count(); i++)
            {
                var itemData = new ComboBoxMemberData(string.Format("{0}.{1}.DropdownComboBoxMember.{2}",
                    Resources.UI_TAB_NAME, panel.Name, i), "dummy");
                dropdown.AddItem(itemData).Visible = false;
            }

            for (var i = 0; i < dropdown.GetItems().Count; i++)
            {
                if (i >= texts.Count())
                {
                    dropdown.GetItems()[i].Visible = false;
                    dropdown.GetItems()[i].ItemText = "dummy";
                }
                else
                {
                    dropdown.GetItems()[i].Visible = true;
                    dropdown.GetItems()[i].ItemText = texts[i];
                }
            }
        }

        /// <summary>
        /// Encodes the bitmap as PNG in memory and decodes it with OnLoad caching, which reads the
        /// whole stream during EndInit so the stream can be disposed on return.
        /// </summary>
        private static Image.BitmapImage ConvertBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new System.ArgumentNullException(nameof(bitmap));
            }

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Rewinds so that decoding starts at the first byte.
                stream.Position = 0;

                var result = new Image.BitmapImage();
                result.BeginInit();
                result.StreamSource = stream;
                result.CacheOption = Image.BitmapCacheOption.OnLoad;
                result.EndInit();

                return result;
            }
        }
    }
}
