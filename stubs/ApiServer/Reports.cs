// Stand-in for the company's HR web API: the report files it makes from its data (PDF documents,
// drawn with PdfSharpCore) and the employee photos (PNG images, drawn with ImageSharp).
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ApiServer
{
    public static class Reports
    {
        /// <summary>
        /// A PDF with a title, heading lines, and rows of a label and an amount; a row without an
        /// amount is a section title.
        /// </summary>
        public static byte[] Pdf(string title, IEnumerable<string> heading, IEnumerable<(string Label, string Amount)> rows)
        {
            var document = new PdfDocument();
            document.Info.Title = title;
            XFont titleFont = new XFont("DejaVu Sans", 16, XFontStyle.Bold), bold = new XFont("DejaVu Sans", 10, XFontStyle.Bold), text = new XFont("DejaVu Sans", 10);
            PdfPage page = null;
            XGraphics graphics = null;
            double y = 0;

            void Line(string left, string right, XFont font, double height)
            {
                if (page == null || y > page.Height.Point - 60)
                {
                    graphics?.Dispose();
                    page = document.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = 60;
                }
                graphics.DrawString(left ?? "", font, XBrushes.Black, 50, y);
                if (right != null)
                    graphics.DrawString(right, font, XBrushes.Black, new XRect(50, y - height + 4, page.Width.Point - 100, height), XStringFormats.TopRight);
                y += height;
            }

            Line(title, null, titleFont, 28);
            foreach (string line in heading)
                Line(line, null, text, 15);
            y += 10;
            foreach (var row in rows)
                Line(row.Label, row.Amount, row.Amount == null ? bold : text, row.Amount == null ? 22 : 15);
            graphics.Dispose();

            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        public static string Money(decimal amount) => amount.ToString("#,##0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A head-and-shoulders picture on the person's colour, as PNG bytes.</summary>
        public static byte[] Photo(string color)
        {
            var background = Color.ParseHex(color ?? "#808080").ToPixel<Rgba32>();
            var figure = new Rgba32(235, 235, 235);
            using var image = new Image<Rgba32>(96, 96, background);
            for (int x = 0; x < 96; x++)
                for (int y = 0; y < 96; y++)
                    if (Math.Pow(x - 48, 2) + Math.Pow(y - 36, 2) < 18 * 18 || Math.Pow((x - 48) / 34.0, 2) + Math.Pow((y - 100) / 36.0, 2) < 1)
                        image[x, y] = figure;
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }
    }
}
