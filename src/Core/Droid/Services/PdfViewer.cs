using Android.Content;
using AlreLio.Interfaces;
using Xamarin.Forms;

namespace Core.Droid.Services
{
    public class PdfViewer : IPdfViewer
    {
        /// <summary>
        /// Asks Android for an app that views the file as a PDF.
        /// </summary>
        public void View(string filePath)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(filePath)), "application/pdf");
            Forms.Context.StartActivity(intent);
        }
    }
}
