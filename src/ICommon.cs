/*
 * Declares platform services for folder paths, logging and closing the application.
 */
namespace Balloons
{
    public interface ICommon
    {
        string DownloadDirectory { get; }
        string PhotoDirectory { get; }
        void Log(object str);
        void CloseApplication();
    }
}
