/*
 * Shows the file at filePath, such as a report PDF, to the user.
 */
namespace AlreLio.Interfaces
{
    public interface IPdfViewer
    {
        void View(string filePath);
    }
}
