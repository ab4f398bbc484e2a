namespace AlreLio.Interfaces
{
    public interface IFileManipulator
    {
        string GetMyDocumentsPath();

        /// <summary>
        /// False when the file could not be written.
        /// </summary>
        bool WriteAllBytes(string filePath, byte[] bytes);
    }
}
