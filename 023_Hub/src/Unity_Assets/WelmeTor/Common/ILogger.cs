/*
 * Logging sink with separate calls for information, warnings and errors.
 */
namespace WelmeTor.Common
{
    public interface ILogger
    {
        void Log(string val);

        void LogWarning(string val);

        void LogError(string val);
    }
}
