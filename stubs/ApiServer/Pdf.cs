// Stand-in for the app's backend server (not available here): builds the small one-page PDF the
// report endpoints return (hand-written objects, xref with byte offsets).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvabex.ApiServer
{
    public static class Pdf
    {
        public static byte[] Make(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 14 Tf 72 740 Td 20 TL\n");
            foreach (var line in lines)
                text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            text.Append("ET");
            var stream = text.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                $"<< /Length {stream.Length} >>\nstream\n{stream}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };

            // Everything is ASCII, so character positions are byte offsets.
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string s) => new string((s ?? "").Select(c => c < 32 || c > 126 ? '?' : c).ToArray())
            .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
