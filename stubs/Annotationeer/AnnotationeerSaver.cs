// Part of the Annotationeer stand-in (a stand-in for the Annotationeer saver component, which can't be had here), not
// product code. AnnotationeerSaver.process draws the viewer's annotations on the pages of a PDF and writes the result
// to another file; the PDF work is done by PDFsharp. Log.Debug writes the saver's messages to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Annotationeer.Tool;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;

namespace AnnotationeerSaver
{
    /// <summary>Writes a PDF with annotations drawn on its pages.</summary>
    public class AnnotationeerSaver
    {
        static AnnotationeerSaver()
        {
            // PDFsharp finds no fonts on Linux by itself: it takes the fonts that its own package carries
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            }
        }

        /// <summary>
        /// Draws each Annotation of annotations on its page of the PDF srcPath and saves the result as destPath.
        /// imagePath is the folder of the notes' icons; timezone is added to the comments' dates.
        /// </summary>
        public void process(string imagePath, string srcPath, string destPath, ArrayList annotations, TimeSpan timezone)
        {
            PdfDocument document = PdfReader.Open(srcPath, PdfDocumentOpenMode.Modify);
            foreach (Annotation annotation in annotations ?? new ArrayList())
            {
                if (annotation.PageIndex < 0 || annotation.PageIndex >= document.PageCount)
                {
                    Log.Debug("annotation " + annotation.Id + " names page " + annotation.PageIndex + " of " + document.PageCount);
                    continue;
                }
                PdfPage page = document.Pages[annotation.PageIndex];
                double scaleX = annotation.PageWidth > 0 ? page.Width.Point / annotation.PageWidth : 1;
                double scaleY = annotation.PageHeight > 0 ? page.Height.Point / annotation.PageHeight : 1;
                using (XGraphics graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                {
                    draw(graphics, annotation, scaleX, scaleY, imagePath);
                }
                addcomments(page, annotation, scaleX, scaleY, timezone);
            }
            // new content streams stay uncompressed: PDFsharp's deflate output is cut short under Mono
            document.Options.NoCompression = true;
            document.Options.CompressContentStreams = false;
            document.Save(destPath);
            document.Close();
        }

        private static void draw(XGraphics graphics, Annotation annotation, double scaleX, double scaleY, string imagePath)
        {
            XColor color = parsecolor(annotation.Color, XColors.Red);
            XColor fill = parsecolor(annotation.BackgroundColor, XColor.Empty);
            XPen pen = new XPen(color, Math.Max(1, 2 * scaleX));
            XBrush brush = fill.IsEmpty ? null : new XSolidBrush(fill);
            XRect box = new XRect(annotation.OrigX * scaleX, annotation.OrigY * scaleY, annotation.OrigW * scaleX, annotation.OrigH * scaleY);
            List<XPoint> points = new List<XPoint>();
            foreach (DrawingPosition position in annotation.DrawingPositions ?? new ArrayList())
            {
                points.Add(new XPoint(position.OrigX * scaleX, position.OrigY * scaleY));
            }

            switch (annotation.AnnotationType)
            {
                case Annotation.TYPE_BOX:
                    graphics.DrawRectangle(pen, brush, box);
                    break;
                case Annotation.TYPE_CIRCLE:
                    graphics.DrawEllipse(pen, brush, box);
                    break;
                case Annotation.TYPE_FREE_DRAW:
                    if (points.Count > 1)
                    {
                        graphics.DrawLines(pen, points.ToArray());
                    }
                    break;
                case Annotation.TYPE_TEXT:
                    if (brush != null)
                    {
                        graphics.DrawRectangle(brush, box);
                    }
                    new XTextFormatter(graphics).DrawString(annotation.Text ?? "", font(annotation, scaleY), new XSolidBrush(color), box, XStringFormats.TopLeft);
                    break;
                case Annotation.TYPE_NOTE:
                    drawicon(graphics, annotation, box, color, imagePath);
                    break;
                case Annotation.TYPE_TEXT_HIGHLIGHT:
                case Annotation.TYPE_TEXT_UNDERLINE:
                case Annotation.TYPE_TEXT_STRIKE_THROUGH:
                    foreach (HighlightTextRect rect in annotation.HighlightTextRects ?? new ArrayList())
                    {
                        XRect run = new XRect(rect.OrigLeft * scaleX, rect.OrigTop * scaleY, rect.OrigWidth * scaleX, rect.OrigHeight * scaleY);
                        if (annotation.AnnotationType == Annotation.TYPE_TEXT_HIGHLIGHT)
                        {
                            graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(96, color.R, color.G, color.B)), run);
                        }
                        else
                        {
                            double y = annotation.AnnotationType == Annotation.TYPE_TEXT_UNDERLINE ? run.Bottom : run.Top + run.Height / 2;
                            graphics.DrawLine(pen, run.Left, y, run.Right, y);
                        }
                    }
                    break;
                case Annotation.TYPE_MEASUREMENT_DISTANCE:
                    if (points.Count > 1)
                    {
                        graphics.DrawLine(pen, points[0], points[1]);
                        double length = Math.Sqrt(Math.Pow(points[1].X - points[0].X, 2) + Math.Pow(points[1].Y - points[0].Y, 2));
                        string label = (length * 25.4 / 72).ToString("0.0", CultureInfo.InvariantCulture) + " mm";
                        graphics.DrawString(label, font(annotation, scaleY), new XSolidBrush(color), (points[0].X + points[1].X) / 2, (points[0].Y + points[1].Y) / 2 - 2, XStringFormats.BottomCenter);
                    }
                    break;
                default:
                    Log.Debug("annotation " + annotation.Id + " is of a kind this saver does not draw: " + annotation.AnnotationType);
                    break;
            }
        }

        private static void drawicon(XGraphics graphics, Annotation annotation, XRect box, XColor color, string imagePath)
        {
            double size = box.Width > 0 && box.Height > 0 ? Math.Min(box.Width, box.Height) : 20;
            string iconFile = Path.Combine(imagePath ?? "", Path.GetFileName((annotation.Icon ?? "").Split('?')[0]));
            if (annotation.Icon != null && annotation.Icon != "" && File.Exists(iconFile))
            {
                using (XImage icon = XImage.FromFile(iconFile))
                {
                    graphics.DrawImage(icon, box.X, box.Y, size, size);
                }
            }
            else
            {
                graphics.DrawRectangle(new XPen(color, 1), new XSolidBrush(XColor.FromArgb(160, color.R, color.G, color.B)), box.X, box.Y, size, size);
            }
        }

        /// <summary>The comments become one PDF text annotation (a note a reader opens) at the annotation.</summary>
        private static void addcomments(PdfPage page, Annotation annotation, double scaleX, double scaleY, TimeSpan timezone)
        {
            if (annotation.Comments == null || annotation.Comments.Count == 0)
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            string title = "";
            foreach (Comment comment in annotation.Comments)
            {
                title = title == "" ? comment.Username : title;
                text.AppendLine(comment.Username + " (" + comment.DateCreated.Add(timezone).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "): " + comment.CommentText);
            }
            double x = annotation.OrigX * scaleX;
            double y = page.Height.Point - annotation.OrigY * scaleY;
            PdfTextAnnotation note = new PdfTextAnnotation();
            note.Title = title;
            note.Contents = text.ToString().TrimEnd();
            note.Icon = PdfTextAnnotationIcon.Comment;
            note.Rectangle = new PdfRectangle(new XPoint(x, y - 20), new XPoint(x + 20, y));
            page.Annotations.Add(note);
        }

        private static XFont font(Annotation annotation, double scale)
        {
            double size = (annotation.FontSize > 0 ? annotation.FontSize : 12) * scale;
            return new XFont(annotation.Font == null || annotation.Font == "" ? "Arial" : annotation.Font, Math.Max(4, size));
        }

        /// <summary>A colour of the viewer (#rgb, #rrggbb, rgb(r,g,b), rgba(r,g,b,a) or a name); otherwise the default.</summary>
        private static XColor parsecolor(string value, XColor defaultcolor)
        {
            string text = (value ?? "").Trim();
            if (text == "" || text.Equals("transparent", StringComparison.OrdinalIgnoreCase))
            {
                return defaultcolor;
            }
            try
            {
                if (text.StartsWith("#"))
                {
                    string hex = text.Substring(1);
                    if (hex.Length == 3)
                    {
                        hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                    }
                    return XColor.FromArgb(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
                }
                if (text.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
                    int alpha = parts.Length > 3 ? (int)(double.Parse(parts[3], CultureInfo.InvariantCulture) * 255) : 255;
                    return XColor.FromArgb(alpha, int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()));
                }
                System.Reflection.PropertyInfo named = typeof(XColors).GetProperty(text, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
                if (named != null)
                {
                    return (XColor)named.GetValue(null, null);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("colour '" + text + "' not read: " + ex.Message);
            }
            return defaultcolor;
        }
    }

    /// <summary>The saver's log: standard error (the host's log).</summary>
    public static class Log
    {
        public static void Debug(string message)
        {
            Console.Error.WriteLine("[AnnotationeerSaver] " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message);
        }
    }
}
