/*
 * Handles the download verb: Consume checks the backend and the two BIM360 identifiers, configures
 * the shared BIM360HubClient (production mode, region, tokens), reads the view through an SVF
 * reader with progress logging, and saves the resulting scene in the legacy format into the output
 * directory. It returns 1 on success and -1 on a failed check or any exception inside its try
 * block. After such an exception ClearDirectoryContents removes cache subdirectories named after
 * the same identifiers.
 */
using CommandLine;
using System;
using System.Threading.Tasks;
using WelmeTor.Common.Hub.BIM360;

namespace WelmeTor.Common.Options
{
    [Verb("download", false, HelpText = "Downloads projects from selected backends")]
    internal class DownloadOptions : IVerbOptions
    {
        /// <summary>
        /// Assembly version string passed to SaveAsLegacyFormat along with SvfVersion.
        /// </summary>
        public readonly string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        [Value(0, Required = true, HelpText = "Backend to download from")]
        public string Backend { get; set; }

        [Option('u', "svfNodeUrn", HelpText = "From Svf Manifest; the view's DerivativeChild's urn")]
        public string SvfNodeUrn { get; set; }

        [Option('d', "derivativeId", HelpText = "BIM360 item's derivative Id.")]
        public string DerivativeId { get; set; }

        [Option('o', "output", HelpText = "Output directory.")]
        public string OutputDir { get; set; }

        [Option('v', "svfVersion", HelpText = "Override for the version of the file.")]
        public string SvfVersion { get; set; }

        [Option('n', "fileName", HelpText = "Override for the name of the file.")]
        public string FileName { get; set; }

        [Option('r', "region", HelpText = "Override for the API region")]
        public string Region { get; set; }

        [Option('c', "useCached", HelpText = "Use the cached data.")]
        public bool UseCached { get; set; }
        
        [Option("developerMode", HelpText = "Using developer mode")]
        public bool IsStaging { get; set; } = false;

        public async Task<int> Consume()
        {
            if (string.IsNullOrEmpty(Backend))
            {
                Logger.LogError("[DownloadOptions] Unsupported download.");
                return -1;
            }

            // AppProdMode is static, so this setting lasts for the rest of the process; it is set
            // before Instance is used in this method.
            if (IsStaging)
            {
                BIM360HubClient.AppProdMode = false;
            }

            // The underscores around the value make an empty or padded region visible in the log.
            Logger.Log("[DownloadOptions] Region: _" + Region + "_");
            // The null-conditional call skips a null Region and upper-casing makes the match
            // case-insensitive; any value other than EU leaves the client's region unchanged.
            if (Region?.ToUpper() == "EU")
            {
                BIM360HubClient.Instance.CurrentRegion = BIM360HubClient.Region.EU;
            }

            // if an null or empty parameter was given, show error and exit
            if (string.IsNullOrEmpty(SvfNodeUrn) || string.IsNullOrEmpty(DerivativeId))
            {
                Logger.LogError("[DownloadOptions] SvfNodeUrn or DerivativeId was null");
                return -1;
            }

            // if not specified, assume download dir is current working directory
            if (string.IsNullOrEmpty(OutputDir))
                OutputDir = ".";

            // get absolute path
            OutputDir = System.IO.Path.GetFullPath(OutputDir);

            // if the output directory doesn't exist, then create it
            if (!System.IO.Directory.Exists(OutputDir))
                System.IO.Directory.CreateDirectory(OutputDir);
            
            // Directory resolution above sits outside this try, so its exceptions propagate from
            // Consume instead of returning -1.
            try
            {
                BIM360HubClient.Instance.SetTokens(Auth.GetAuthToken(), Auth.GetAuthRefreshToken());

                Logger.Log($"Getting Reader [DerivativeId:{DerivativeId}, Urn: {SvfNodeUrn}]");
                var reader = await BIM360HubClient.Instance.GetSvfReader(DerivativeId, SvfNodeUrn);

                var downloadProgress = new Progress<float>(progress =>
                {
                    // progress is scaled to a percentage and rounded to even: 0.456 logs 46, and
                    // 0.125 gives 12.5, which logs 12.
                    var percent = Math.Round(progress * 100);
                    Logger.Log($"[DownloadOptions] Downloading {percent}%");
                });

                // The third argument is the negation of UseCached, so passing -c sends false.
                var scene = await reader.Read(downloadProgress, FileName, !UseCached);
                Logger.Log("[DownloadOptions] Download complete");

                Logger.Log("[DownloadOptions] Converting...");
                await scene.SaveAsLegacyFormat(OutputDir, Version, SvfVersion);
                Logger.Log("[DownloadOptions] Conversion complete");
            }
            catch (Exception e)
            {
                // Removes cache data for these identifiers before logging and returning -1.
                ClearDirectoryContents();
                Logger.LogError(e.ToString());
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Recursively deletes each subdirectory of BIM360HubClient.CachePath whose name contains
        /// DerivativeId or SvfNodeUrn; a missing cache path does nothing and a directory that fails
        /// to delete is skipped. Both identifiers must be non-null, which Consume checks before its
        /// try block.
        /// </summary>
        public void ClearDirectoryContents()
        {
            var directoryInfo = new System.IO.DirectoryInfo(BIM360HubClient.CachePath);
            if (!directoryInfo.Exists)
            {
                return;
            }

            foreach (System.IO.DirectoryInfo directory in directoryInfo.GetDirectories())
            {
                if (!string.IsNullOrEmpty(directory.Name))
                {
                    if (directory.Name.Contains(DerivativeId) || directory.Name.Contains(SvfNodeUrn))
                    {
                        try
                        {
                            directory.Delete(true);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
    }
}
