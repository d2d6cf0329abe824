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
        private const float PageWidth = 842, PageHeight = 595, Margin = 30, FontSize = 7, LineHeight = 10, Padding = 4;

        /// <summary>
        /// Widths of the characters from space to '~' in thousandths of the font size: the larger of
        /// Helvetica's and Helvetica-Bold's, so a line measured with them fits in either font.
        /// </summary>
        private static readonly short[] CharWidths =
        {
            278, 333, 474, 556, 556, 889, 722, 238, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611,
            1015, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556,
            333, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611,
            611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584
        };

        /// <summary>
        /// The first row is the header (bold), repeated on each page. Each column is wide enough
        /// for the words of its header and shares the rest of the page as the given widths do; a
        /// text that is wider than its cell goes on over more lines, and the row grows.
        /// </summary>
        public static void Write(string path, IList<string[]> table, int[] widths)
        {
            var total = Math.Max(1, widths.Sum());
            // Room for the longest word of each header, its padding and a point to spare.
            var least = table[0].Select(h => (h ?? string.Empty).Split(' ').Max(w => Measure(w)) + Padding + 1).ToArray();
            var spare = PageWidth - 2 * Margin - least.Sum();
            var columnWidths = spare > 0
                ? least.Select((l, i) => l + spare * widths[i] / total).ToArray()
                : widths.Select(w => (PageWidth - 2 * Margin) * w / total).ToArray();
            var header = Cells(table[0], columnWidths);
            var pages = new List<StringBuilder> { new StringBuilder() };
            var top = Draw(pages[0], header, "F2", columnWidths, PageHeight - Margin);
            var y = top;
            foreach (var row in table.Skip(1).Select(r => Cells(r, columnWidths)))
            {
                // A new page when the row does not fit, unless the page holds no row yet.
                if (y - Lines(row) * LineHeight < Margin && y < top)
                {
                    pages.Add(new StringBuilder());
                    y = Draw(pages[pages.Count - 1], header, "F2", columnWidths, PageHeight - Margin);
                }

                y = Draw(pages[pages.Count - 1], row, "F1", columnWidths, y);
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
                objects.Add($"<< /Length {Latin1.GetByteCount(pages[i].ToString())} >>\nstream\n{pages[i]}endstream");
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
        /// Writes the row's lines, each cell's from the top, and gives the baseline below the row.
        /// </summary>
        private static float Draw(StringBuilder text, List<string>[] row, string font, float[] columnWidths, float y)
        {
            var x = Margin;
            text.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1} Tf ", font, FontSize);
            for (var i = 0; i < row.Length; i++)
            {
                for (var line = 0; line < row[i].Count; line++)
                {
                    text.AppendFormat(CultureInfo.InvariantCulture, "1 0 0 1 {0:0.##} {1:0.##} Tm ({2}) Tj ", x, y - line * LineHeight, Escape(row[i][line]));
                }

                x += columnWidths[i];
            }

            text.Append("ET\n");
            return y - Lines(row) * LineHeight;
        }

        /// <summary>
        /// Each cell's text as the lines that fit its column.
        /// </summary>
        private static List<string>[] Cells(string[] row, float[] columnWidths)
        {
            return row.Select((t, i) => Wrap(t, columnWidths[i] - Padding)).ToArray();
        }

        private static int Lines(List<string>[] row)
        {
            return row.Max(c => c.Count);
        }

        /// <summary>
        /// Splits the text into lines no wider than the width: after a space where the line has
        /// one, else inside the word; a line holds at least one character.
        /// </summary>
        private static List<string> Wrap(string text, float width)
        {
            text = text ?? string.Empty;
            var lines = new List<string>();
            var start = 0;
            while (true)
            {
                var end = start;
                var lineWidth = 0f;
                var lastSpace = -1;
                while (end < text.Length)
                {
                    var charWidth = Measure(text[end]);
                    if (end > start && text[end] != ' ' && lineWidth + charWidth > width)
                    {
                        break;
                    }

                    lastSpace = text[end] == ' ' ? end : lastSpace;
                    lineWidth += charWidth;
                    end++;
                }

                if (end < text.Length && lastSpace > start)
                {
                    end = lastSpace + 1;
                }

                lines.Add(text.Substring(start, end - start).TrimEnd());
                if (end == text.Length)
                {
                    return lines;
                }

                start = end;
            }
        }

        private static float Measure(string text)
        {
            return text.Sum(c => Measure(c));
        }

        private static float Measure(char c)
        {
            return (c >= ' ' && c <= '~' ? CharWidths[c - ' '] : 1000) * FontSize / 1000f;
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
