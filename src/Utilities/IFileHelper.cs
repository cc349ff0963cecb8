/*
 * Declares a platform service that resolves local file and documents paths.
 */
namespace Balloons.Utilities
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        string GetDocuments();
    }
}
