using System.Collections.Generic;

namespace WelmeTor.Integration.Unity.CommandLine
{
    // The project's settings that GlobalData gathers once from WelmeTor.Integration.Unity.Settings: the CAVE
    // settings, splash screens, panorama skybox, company logo and cubemap of the project folder.
    public class Settings
    {
        public CaveSettings caveSettings;
        public List<string> splashList;
        public string panoramaSkybox;
        public string companyLogo;
        public Cubemap cubemap;
    }
}
