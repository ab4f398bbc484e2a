namespace AlreLio.Models
{
    /// <summary>
    /// A report's file, a PDF.
    /// </summary>
    public class ReportResponse
    {
        public byte[] ReportData { get; set; }
    }
}
