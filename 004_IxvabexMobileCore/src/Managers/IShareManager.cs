/*
 * Shares the file at a path, tagged with its MIME type.
 */
namespace Ixvabex.Mobile.Core.Managers
{
    public interface IShareManager
    {
        void ShareFile(string filePath, string mimeType);
    }
}
