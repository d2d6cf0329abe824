// Part of the grid stand-in: writes a table of texts as a plain PDF (standard Helvetica font,
// landscape A4, as many pages as the rows need).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DevExpress.XtraGrid
{
    internal static class PdfTableWriter
    {
        private const float PageWidth = 842, PageHeight = 595, Margin = 30, FontSize = 7, LineHeight = 10;

        /// <summary>
        /// The first row is the header (bold); column widths follow the given widths' shares.
        /// </summary>
        public static void Write(string path, IList<string[]> table, int[] widths)
        {
            var total = Math.Max(1, widths.Sum());
            var columnWidths = widths.Select(w => (PageWidth - 2 * Margin) * w / total).ToArray();
            var rowsPerPage = (int)((PageHeight - 2 * Margin) / LineHeight) - 1;
            var body = table.Skip(1).ToList();
            var pages = new List<string>();
            for (var start = 0; start == 0 || start < body.Count; start += rowsPerPage)
            {
                var text = new StringBuilder();
                var y = PageHeight - Margin;
                foreach (var row in new[] { table[0] }.Concat(body.Skip(start).Take(rowsPerPage)))
                {
                    var x = Margin;
                    text.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1} Tf ", row == table[0] ? "F2" : "F1", FontSize);
                    for (var i = 0; i < row.Length; i++)
                    {
                        text.AppendFormat(CultureInfo.InvariantCulture, "1 0 0 1 {0:0.##} {1:0.##} Tm ({2}) Tj ", x, y, Escape(Fit(row[i], columnWidths[i])));
                        x += columnWidths[i];
                    }

                    text.Append("ET\n");
                    y -= LineHeight;
                }

                pages.Add(text.ToString());
            }

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => $"{5 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            for (var i = 0; i < pages.Count; i++)
            {
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {PageWidth} {PageHeight}] " +
                            $"/Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {6 + 2 * i} 0 R >>");
                objects.Add($"<< /Length {Latin1.GetByteCount(pages[i])} >>\nstream\n{pages[i]}endstream");
            }

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                Append(stream, "%PDF-1.4\n");
                for (var i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    Append(stream, $"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
                }

                var xref = stream.Position;
                Append(stream, $"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                {
                    Append(stream, offset.ToString("D10") + " 00000 n \n");
                }

                Append(stream, $"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static void Append(Stream stream, string text)
        {
            var bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Cuts the text to what fits the column (Helvetica averages about half the font size a
        /// character).
        /// </summary>
        private static string Fit(string text, float width)
        {
            var max = Math.Max(1, (int)((width - 4) / (FontSize * 0.5f)));
            text = text ?? string.Empty;
            return text.Length <= max ? text : text.Substring(0, Math.Max(0, max - 1)) + "~";
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    escaped.Append('\\');
                }

                escaped.Append(c < 32 || c > 255 ? '?' : c);
            }

            return escaped.ToString();
        }
    }
}
