// Stand-in for the Debenu Quick PDF Library 10.16 .NET class (DebenuPDFLibraryDLL1016.PDFLibrary),
// a commercial library that can't be had here. Only the members Print Expert calls, doing the
// work on PDFsharp: pages of the given size in points, an EMF page placed as an image (rendered
// with System.Drawing) in a box and rotation, lines and boxes, saved to a file. Coordinates start
// at the bottom left of the page, as the library's do. The library's unlock is a licence check:
// this stand-in accepts no key, so Unlocked() is always 0.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DebenuPDFLibraryDLL1016
{
    public class PDFLibrary
    {
        private readonly Dictionary<int, PdfDocument> m_documents = new Dictionary<int, PdfDocument>();
        private readonly Dictionary<int, byte[]> m_images = new Dictionary<int, byte[]>();
        private PdfDocument m_document;
        private PdfPage m_page;
        private XGraphics m_graphics;
        private int m_nextId = 1;
        private int m_selectedImage;
        private double m_lineWidth = 1;

        /// <param name="dllFileName">the native library the real class loads; not used</param>
        public PDFLibrary(string dllFileName)
        {
        }

        public bool LibraryLoaded()
        {
            return true;
        }

        public int UnlockKey(string licenseKey)
        {
            return 0;
        }

        public int Unlocked()
        {
            return 0;
        }

        /// <summary>A new document of one page, selected; returns its id.</summary>
        public int NewDocument()
        {
            EndPage();
            m_document = new PdfDocument();
            m_page = m_document.AddPage();
            int id = m_nextId++;
            m_documents[id] = m_document;
            return id;
        }

        public int SetPageDimensions(double width, double height)
        {
            if (m_page == null)
            {
                return 0;
            }
            EndPage();
            m_page.Width = XUnit.FromPoint(width);
            m_page.Height = XUnit.FromPoint(height);
            return 1;
        }

        /// <summary>Adds a page of the current page's size after it and selects it; returns the page count.</summary>
        public int NewPage()
        {
            if (m_document == null)
            {
                return 0;
            }
            EndPage();
            PdfPage page = m_document.AddPage();
            page.Width = m_page.Width;
            page.Height = m_page.Height;
            m_page = page;
            return m_document.PageCount;
        }

        public int CompressImages(int compress)
        {
            return 1;
        }

        public int CompressFonts(int compress)
        {
            return 1;
        }

        public int SetPrecision(int precision)
        {
            return 1;
        }

        public int SetJPEGQuality(int quality)
        {
            return 1;
        }

        public int CompressContent()
        {
            if (m_document == null)
            {
                return 0;
            }
            m_document.Options.CompressContentStreams = true;
            return 1;
        }

        public int SaveToFile(string fileName)
        {
            if (m_document == null)
            {
                return 0;
            }
            EndPage();
            m_document.Save(fileName);
            return 1;
        }

        public int RemoveDocument(int documentId)
        {
            PdfDocument document;
            if (!m_documents.TryGetValue(documentId, out document))
            {
                return 0;
            }
            if (document == m_document)
            {
                EndPage();
                m_document = null;
                m_page = null;
            }
            m_documents.Remove(documentId);
            document.Dispose();
            return 1;
        }

        /// <summary>Renders the EMF file to an image; returns its id, 0 on failure.</summary>
        public int ImportEMFFromFile(string fileName, int fontOptions, int drawOptions)
        {
            try
            {
                using (Metafile metafile = new Metafile(fileName))
                using (Bitmap bitmap = new Bitmap(metafile.Width, metafile.Height))
                using (MemoryStream png = new MemoryStream())
                {
                    bitmap.SetResolution(metafile.HorizontalResolution, metafile.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(metafile, 0, 0, metafile.Width, metafile.Height);
                    }
                    bitmap.Save(png, ImageFormat.Png);
                    int id = m_nextId++;
                    m_images[id] = png.ToArray();
                    return id;
                }
            }
            catch
            {
                return 0;
            }
        }

        public int SelectImage(int imageId)
        {
            if (!m_images.ContainsKey(imageId))
            {
                return 0;
            }
            m_selectedImage = imageId;
            return 1;
        }

        /// <summary>
        /// Draws the selected image into the box whose top left corner is (left, top), keeping its
        /// aspect ratio (hAlign, vAlign: 0 left/top, 1 centre, 2 right/bottom), turned clockwise by
        /// rotation: 1 = 270, 2 = 90, 3 = 180 degrees.
        /// </summary>
        public int FitImage(double left, double top, double width, double height, int hAlign, int vAlign, int rotation)
        {
            byte[] data;
            if (PageGraphics() == null || !m_images.TryGetValue(m_selectedImage, out data))
            {
                return 0;
            }
            int degrees = rotation == 1 ? 270 : rotation == 2 ? 90 : rotation == 3 ? 180 : 0;
            using (XImage image = XImage.FromStream(new MemoryStream(data)))
            {
                bool turned = degrees == 90 || degrees == 270;
                double imageWidth = turned ? image.PointHeight : image.PointWidth;
                double imageHeight = turned ? image.PointWidth : image.PointHeight;
                double scale = Math.Min(width / imageWidth, height / imageHeight);
                double w = imageWidth * scale, h = imageHeight * scale;
                double x = left + (width - w) * hAlign / 2;
                double y = ToTop(top) + (height - h) * vAlign / 2;

                XGraphicsState state = m_graphics.Save();
                m_graphics.TranslateTransform(x + w / 2, y + h / 2);
                m_graphics.RotateTransform(degrees);
                double drawWidth = turned ? h : w, drawHeight = turned ? w : h;
                m_graphics.DrawImage(image, -drawWidth / 2, -drawHeight / 2, drawWidth, drawHeight);
                m_graphics.Restore(state);
            }
            return 1;
        }

        public int SetLineWidth(double lineWidth)
        {
            m_lineWidth = lineWidth;
            return 1;
        }

        public int DrawLine(double startX, double startY, double endX, double endY)
        {
            if (PageGraphics() == null)
            {
                return 0;
            }
            m_graphics.DrawLine(new XPen(XColors.Black, m_lineWidth), startX, ToTop(startY), endX, ToTop(endY));
            return 1;
        }

        /// <summary>A box whose top left corner is (left, top); drawOptions 0 outline, 1 fill, 2 both.</summary>
        public int DrawBox(double left, double top, double width, double height, int drawOptions)
        {
            if (PageGraphics() == null)
            {
                return 0;
            }
            XPen pen = drawOptions == 1 ? null : new XPen(XColors.Black, m_lineWidth);
            XBrush brush = drawOptions == 0 ? null : XBrushes.Black;
            m_graphics.DrawRectangle(pen, brush, left, ToTop(top), width, height);
            return 1;
        }

        /// <summary>A y coordinate from the bottom of the page as one from the top.</summary>
        private double ToTop(double y)
        {
            return m_page.Height.Point - y;
        }

        private XGraphics PageGraphics()
        {
            if (m_graphics == null && m_page != null)
            {
                m_graphics = XGraphics.FromPdfPage(m_page, XGraphicsPdfPageOptions.Append);
            }
            return m_graphics;
        }

        private void EndPage()
        {
            if (m_graphics != null)
            {
                m_graphics.Dispose();
                m_graphics = null;
            }
        }
    }
}
