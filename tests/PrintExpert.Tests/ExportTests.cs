/*
 * Lays out three 400 × 300 EMF pages two to a landscape A4 sheet through PrDrawPreview, writes the
 * two sheets as PDF pages with the Debenu library, then reopens the file with PdfSharp. It checks
 * the page size, how many images each page draws, the divider between the cells and the turned
 * third page.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using DebenuPDFLibraryDLL1016;
using Intercom.SuperPrint;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

/// <summary>The PDF export, begun behind the library's licence check: sheets laid out by PrDrawPreview.</summary>
public class ExportTests
{
    readonly string dir;

    public ExportTests()
    {
        TestEnv.Installed();
        dir = TestEnv.NewFolder("export");
    }

    [Fact]
    public void TwoUpSheetsBecomePdfPages()
    {
        // The sheet as ExportPDFProc gets it: the preview canvas (landscape A4 at 100 %) in pixels.
        var data = new PrPrintControlData { LayoutCount = 2, IsThumbnail = true, BorderLineFlag = 1, DisplayDpiX = 96, DisplayDpiY = 96 };
        data.PaperSizeInf = new PaperSize("A4", 1123, 794);
        for (int i = 0; i < 3; i++)
        {
            data.EmfFiles.Add(new PrPrintControlEmfFile(TestEnv.Emf(Path.Combine(dir, i + ".emf"), 0, 0, 399, 299)));
        }
        data.EmfFiles[2].angle = 90;
        var preview = new PrDrawPreview(data, PrUnitType.Pixel, false) { FillWhite = true };
        // Each inner list is one sheet of EmfFiles indexes; the -1 cell on the second sheet draws
        // nothing, so that page holds a single Do.
        var sheets = new List<List<int>> { new List<int> { 0, 1 }, new List<int> { 2, -1 } };
        string pdf = Path.Combine(dir, "out.pdf");

        var qp = new PDFLibrary("DebenuPDFLibrary64DLL1016.dll");
        int doc = qp.NewDocument();
        // PaperSize is in hundredths of an inch, so × 72 / 100 gives points: 1123 → 808 and 794 →
        // 571 with integer division, the sizes asserted below.
        qp.SetPageDimensions(data.PaperSizeInf.Width * 72 / 100, data.PaperSizeInf.Height * 72 / 100);
        for (int i = 0; i < sheets.Count; i++)
        {
            // The new document already has its first page, so only later sheets add one, giving
            // one PDF page per sheet.
            if (i != 0)
            {
                qp.NewPage();
            }
            preview.CreatePDFPage(qp, sheets[i], i, 0, true, true, true);
        }
        qp.CompressContent();
        Assert.Equal(1, qp.SaveToFile(pdf));
        qp.RemoveDocument(doc);

        using (PdfDocument read = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
        {
            Assert.Equal(2, read.PageCount);
            Assert.Equal(808, (int)read.Pages[1].Width.Point);
            Assert.Equal(571, (int)read.Pages[1].Height.Point);
            string first = Content(read.Pages[0]), second = Content(read.Pages[1]);
            Assert.Equal(2, Count(first, " Do"));
            // The border between the two cells is a vertical stroke at x 404.28, about half of the
            // page width.
            Assert.Contains("404.28 570.2401 m\n404.28 2.16 l", first);
            Assert.Equal(1, Count(second, " Do"));
            Assert.Contains("0 -1 1 0 202.86", second);
        }
    }

    static string Content(PdfPage page)
    {
        var text = new StringBuilder();
        for (int i = 0; i < page.Contents.Elements.Count; i++)
        {
            text.Append(Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
        }
        return text.ToString();
    }

    static int Count(string text, string op)
    {
        // Each match removes op.Length characters, so two " Do" operators shorten the text by 6
        // and give a count of 2.
        return (text.Length - text.Replace(op, "").Length) / op.Length;
    }
}
