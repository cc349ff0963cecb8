/*
 * Forwards file path requests to the platform IFileHelper, which DependencyService resolves once
 * in the static constructor.
 */
using Xamarin.Forms;

namespace Balloons.Utilities
{
    public static class FileHelper
    {
        private static IFileHelper _fileHelper;

        static FileHelper()
        {
            _fileHelper = DependencyService.Get<IFileHelper>();
        }

        public static string GetLocalFilePath(string filename)
        {
            return _fileHelper.GetLocalFilePath(filename);
        }

        public static string GetDocuments()
        {
            return _fileHelper.GetDocuments();
        }
    }
}
