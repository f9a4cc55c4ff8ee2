using System.Globalization;
using System.Text;

namespace AlteTixApi;

/// <summary>Writes a one-page PDF 1.4 (A4, Helvetica) holding a bold title and lines of text.</summary>
public static class Pdf
{
    public static byte[] Page(string title, IEnumerable<string> lines)
    {
        var text = new StringBuilder();
        text.Append("BT /F2 16 Tf 50 790 Td (").Append(Escape(title)).Append(") Tj ET\n");
        text.Append("BT /F1 11 Tf 50 760 Td 15 TL\n");
        foreach (var line in lines.Take(48)) text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
        text.Append("ET\n");
        var content = Latin1(text.ToString());

        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
            null,
        };
        using var ms = new MemoryStream();
        void Write(string s) { var b = Latin1(s); ms.Write(b, 0, b.Length); }
        Write("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");
        var offsets = new long[objects.Length];
        for (int i = 0; i < objects.Length; i++)
        {
            offsets[i] = ms.Position;
            Write($"{i + 1} 0 obj\n");
            if (objects[i] != null) Write(objects[i] + "\n");
            else
            {
                Write($"<< /Length {content.Length} >>\nstream\n");
                ms.Write(content, 0, content.Length);
                Write("\nendstream\n");
            }
            Write("endobj\n");
        }
        var xref = ms.Position;
        Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) Write(o.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
        Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return ms.ToArray();
    }

    static byte[] Latin1(string s) => Encoding.Latin1.GetBytes(s);

    static string Escape(string s)
    {
        var sb = new StringBuilder();
        foreach (var ch in s ?? "")
        {
            if (ch == '\\' || ch == '(' || ch == ')') sb.Append('\\').Append(ch);
            else if (ch < 32 || (ch >= 127 && ch < 160) || ch > 255) sb.Append('?');
            else sb.Append(ch);
        }
        return sb.ToString();
    }
}
