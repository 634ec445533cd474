namespace WelmeTorCommon
{
    /// <summary>
    /// The add-on's environment: the ArchiCAD version it runs in and the 3D file format WelmeTor takes from it
    /// (mode 1: .3ds up to ArchiCAD 21, mode 2: .3mf from ArchiCAD 22 on, -1: a version the add-on doesn't support).
    /// </summary>
    public static class EnvironmentUpdater
    {
        private static int mode = -1;

        /// <summary>The running ArchiCAD's version; null outside ArchiCAD.</summary>
        public static string getVersion()
        {
            return ArchiCAD.Registry.GetApplication().Version;
        }

        /// <summary>Reads the version again and picks the mode for it.</summary>
        public static void update()
        {
            int version;
            if (!int.TryParse(getVersion(), out version) || version < 18)
                mode = -1;
            else
                mode = version < 22 ? 1 : 2;
        }

        public static int getMode()
        {
            return mode;
        }
    }
}
