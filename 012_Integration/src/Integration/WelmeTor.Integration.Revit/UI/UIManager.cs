/*
 * Creates or reuses ribbon panels, push buttons and a titled combo box on the tab named by
 * Resources.UI_TAB_NAME. Item ids are built from the tab name, the panel name and the item name,
 * so a repeated call finds the earlier item instead of adding a second one. CreateTitledDropdown
 * stacks a disabled title button over a combo box seeded with ten hidden placeholder members.
 * UpdateDropdownContent then appends, relabels and hides members to match a list of 3D view names;
 * it never removes a member. ConvertBitmap turns resource bitmaps into WPF images for button
 * icons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

using ImageSource = System.Windows.Media.ImageSource;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using Document = Autodesk.Revit.DB.Document;
using WelmeTor.Integration.Revit.Command;
using WelmeTor.Integration.Revit.Extension;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor;
using WelmeTor.Integration.Revit.Properties;


namespace WelmeTor.Integration.Revit.UI
{
    internal class UIManager
    {
        #region Public functions
        /// <summary>
        /// Returns the first panel on the tab whose name matches, or else creates one. An
        /// ArgumentException from the lookup is swallowed, so the method falls through to creation.
        /// </summary>
        public static RibbonPanel CreateRibbonPanel(UIControlledApplication application, string name)
        {
            // Try to find existing ribbon panel
            try
            {
                var panels = application.GetRibbonPanels(Resources.UI_TAB_NAME);
                if (panels != null && panels.Count > 0)
                {
                    foreach (var panel in panels)
                    {
                        if (panel.Name == name)
                            return panel;
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Do nothing
            }

            // Otherwise create it!
            return application.CreateRibbonPanel(Resources.UI_TAB_NAME, name);
        }

        /// <summary>
        /// Create push button in the ribbon panel.
        /// </summary>
        public static PushButton CreatePushButton(RibbonPanel panel, string name, Bitmap icon = null, string text = null, bool forceCreate = false, bool alwaysShow = false)
        {
            // If text is not specified, use name instead of that
            if (string.IsNullOrEmpty(text))
                text = name;

            // Build push button id and text
            var id = Resources.UI_TAB_NAME + "." + panel.Name + ".PushButtons." + name;
            // The label is padded with two spaces on each side, so "About" shows as "  About  ".
            var buttonText = "  " + text + "  ";

            // Build push button command action
            var action = "WelmeTor.Integration.Revit.Command." + name;

            // Build push button contextual help
            var contextualHelp = new ContextualHelp(ContextualHelpType.Url, Help.HelpURL);

            // Find existing one
            PushButton pushButton = null;

            // Items are matched on the full id. A matching PushButton is returned at once unless
            // forceCreate is set; in that case it is kept, and its availability and icon are
            // applied again below. An item with that id that is not a PushButton is ignored.
            var items = panel.GetItems();
            if (items != null && items.Count > 0)
                foreach (var item in items)
                {
                    if (item.Name == id)
                    {
                        if (item is PushButton button)
                        {
                            if (!forceCreate)
                                return button;
                            else
                                pushButton = button;
                            break;
                        }
                    }
                }

            // Create new one!
            if (pushButton is null)
            {
                // The command class is the Command namespace plus the button name, so "About" runs
                // WelmeTor.Integration.Revit.Command.About from the assembly at AssemblyPath.
                var pushButtonData = new PushButtonData(id, buttonText, Application.AssemblyPath, action);
                pushButton = panel.AddItem(pushButtonData) as PushButton;
                pushButton.SetContextualHelp(contextualHelp);
                if (pushButton is null)
                    return pushButton;
            }

            // Revit asks the named class whether the button is enabled, instead of using its
            // default rule.
            if (alwaysShow)
                pushButton.AvailabilityClassName = ZeroDocumentAvailable.TypeFullName;

            // Set icon bitmap
            if (icon != null)
                pushButton.LargeImage = ConvertBitmap(icon);

            return pushButton;
        }

        public static ComboBox CreateTitledDropdown(RibbonPanel panel, string title)
        {
            // The ids are fixed per panel, so each panel can hold one titled dropdown. The title
            // button's "dummy" command never runs because the button is disabled below.
            var titleButtonData = new PushButtonData(Resources.UI_TAB_NAME + "." + panel.Name + ".TitlePushButton", title, Application.AssemblyPath, "dummy");

            var id = Resources.UI_TAB_NAME + "." + panel.Name + ".DropdownComboBox";

            panel.AddStackedItems(titleButtonData, new ComboBoxData(id));

            // Indexes 0 and 1 reach the title and the combo box only when the panel held no items
            // before this call.
            panel.GetItems()[0].Enabled = false;
            var dropdown = panel.GetItems()[1] as ComboBox;

            if (dropdown is null)
                return null;

            // Add dummy data
            for (int i = 0; i < 10; i++)
            {
                // Placeholder ids end in 0 to 9; UpdateDropdownContent continues from the current
                // member count, so the ids stay unique.
                var member = new ComboBoxMemberData(
                    $"{Resources.UI_TAB_NAME}.{panel.Name}.DropdownComboBoxMember.{i}",
                    "dummy"
                );
                dropdown.AddItem(member).Visible = false;
            }

            return dropdown;
        }

        /// <summary>
        /// Fills the dropdown with the document's printable, non-template 3D views sorted by name,
        /// then selects the member whose text equals the active view's name. If the active view is
        /// not among them, Current stays as it was.
        /// </summary>
        public static void UpdateDropdownContent(RibbonPanel panel, ComboBox dropdown, Document doc)
        {
            UpdateDropdownContent(panel, dropdown, doc.GetView3Ds().Select((view) => { return view.Name; }).ToList());
            var item = dropdown.GetItems().FirstOrDefault(member => member.ItemText == doc.ActiveView.Name);
            if (item != null)
                dropdown.Current = item;
        }

        /// <summary>
        /// Example: with 10 members and 3 texts, members 0 to 2 are shown with those texts, and 3
        /// to 9 are hidden and reset to "dummy". With 12 texts, members 10 and 11 are appended
        /// first, then all 12 are shown.
        /// </summary>
        public static void UpdateDropdownContent(RibbonPanel panel, ComboBox dropdown, List<string> texts)
        {
            // Add empty items
            for (int i = dropdown.GetItems().Count; i < texts.Count(); i++)
            {
                var member = new ComboBoxMemberData(
                    $"{Resources.UI_TAB_NAME}.{panel.Name}.DropdownComboBoxMember.{i}",
                    "dummy"
                );
                dropdown.AddItem(member).Visible = false;
            }

            // Set dropdown text using provided list of texts
            for (int i = 0; i < dropdown.GetItems().Count; i++)
            {
                if (i >= texts.Count())
                {
                    // Hide it since there isn't any text for it
                    dropdown.GetItems()[i].Visible = false;
                    dropdown.GetItems()[i].ItemText = "dummy";
                }
                else
                {
                    // Show it and set text
                    dropdown.GetItems()[i].Visible = true;
                    dropdown.GetItems()[i].ItemText = texts[i];
                }
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// The bitmap is written to memory as PNG. OnLoad caching makes EndInit decode it fully, so
        /// the returned image is still usable after the using block disposes the stream.
        /// </summary>
        private static BitmapImage ConvertBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
                throw new System.ArgumentNullException(nameof(bitmap));

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.EndInit();

                return image;
            }
        }
        #endregion
    }
}
