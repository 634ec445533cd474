/*
 * Parses the command line with CommandLineParser into one of seven verb option types, runs that
 * verb's Consume and returns its integer as the process exit code. Any parse error, including an
 * unknown verb or a missing required value, yields exit code 1.
 */
using CommandLine;

namespace WelmeTor.Format.Cli
{
    class Program
    {
        static int Main(string[] args)
        {
            // The invariant culture is set before any verb runs, so numbers and dates are parsed
            // and printed the same way whatever the machine's regional settings.
            System.Threading.Thread.CurrentThread.CurrentCulture  = System.Globalization.CultureInfo.InvariantCulture;

            return Parser.Default
                .ParseArguments<ConvertOptions, 
                                OptimizeOptions, 
                                PackageOptions,
                                StatisticsOptions,
                                MergeOptions,
                                InstallOptions,
                                SectionOptions>(args)
                .MapResult(
                    (ConvertOptions opt) => opt.Consume(),
                    (OptimizeOptions opt) => opt.Consume(),
                    (PackageOptions opt) => opt.Consume(),
                    (StatisticsOptions opt) => opt.Consume(), 
                    (MergeOptions opt) => opt.Consume(), 
                    (InstallOptions opt) => opt.Consume(), 
                    (SectionOptions opt) => opt.Consume(),
                    errs => 1);
        }
    }
}
