using System;
using System.IO;
using AlreLio.Interfaces;
using Splat;

namespace Core.Droid.Services
{
    public class FileManipulator : IFileManipulator
    {
        /// <summary>
        /// The shared Documents folder, so the PDF viewer app can open what is saved there.
        /// </summary>
        public string GetMyDocumentsPath()
        {
            return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
        }

        public bool WriteAllBytes(string filePath, byte[] bytes)
        {
            try
            {
                File.WriteAllBytes(filePath, bytes);
                return true;
            }
            catch (Exception ex)
            {
                LogHost.Default.Error($"FM:WAB {filePath} {ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }
    }
}
