namespace WelmeTor.Integration.Revit.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("WelmeTor.Integration.Revit.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap AboutIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("AboutIcon", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap ExportIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExportIcon", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap FeedbackIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("FeedbackIcon", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap HeaderImage
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("HeaderImage", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap Logo
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Logo", resourceCulture); }
        }

        internal static string UI_TAB_NAME
        {
            get { return ResourceManager.GetString("UI_TAB_NAME", resourceCulture); }
        }
    }
}
