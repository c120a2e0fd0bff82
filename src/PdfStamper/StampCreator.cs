/*
 * Loads a PDF into memory, draws signature and into-production stamps onto chosen pages, and
 * writes the result to a caller's stream. Both stamp methods draw a rounded border, then their own
 * heading, then a shared certificate block. In Workflow mode the drawing goes into an XForm whose
 * origin is the stamp corner, and that form becomes the appearance of a rubber stamp annotation
 * carrying an id. In any other mode the stamp is painted straight into the page content at its
 * page position. Callers construct the object, add stamps, call SaveStamps and then dispose it.
 */
using Ascon.Pilot.SDK;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PdfStamper.Models;
using PdfStamper.Resources;
using System;
using System.IO;
using System.Reflection;

namespace PdfStamper
{
    internal class StampCreator : IDisposable
    {
        private readonly PdfDocument _document;
        private readonly PdfStamperMode _stamperMode;
        private readonly MemoryStream _documentStream;

        public StampCreator(Stream originalDocumentStream, PdfStamperMode stamperMode)
        {
            // Replaces the process-wide PdfSharp font resolver on every construction, so the XFont
            // calls below can resolve Constants.FONT_NAME.
            GlobalFontSettings.FontResolver = new FontResolver();
            _stamperMode = stamperMode;
            // Copies the whole source into a buffer this instance owns, so the document does not
            // keep reading from the caller's stream.
            _documentStream = new MemoryStream(Tools.StreamToArray(originalDocumentStream));
            _document = PdfReader.Open(_documentStream);
        }

        public int GetPagesCount()
        {
            return _document.PageCount;
        }

        /// <summary>
        /// The index is zero-based, and the size is returned in points.
        /// </summary>
        public XSize GetPageSize(int pageNumber)
        {
            if (pageNumber < 0 || pageNumber >= _document.Pages.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(pageNumber));
            }

            return new XSize(_document.Pages[pageNumber].Width.Point, _document.Pages[pageNumber].Height.Point);
        }

        public void SaveStamps(Stream stream)
        {
            // The false argument leaves the target stream open for the caller.
            _document?.Save(stream, false);
        }

        /// <summary>
        /// Signature stamp: header text starts 62 units in from the left edge, an optional
        /// signature image sits 15 units in, and the certificate block lies below a 28-unit header
        /// band.
        /// </summary>
        public void AddSignatureStamp(int pageNumber, CertificateInfo certInfo, StampPosition stampPosition, XSize size, SignatureSettingModel model)
        {
            var page = _document.Pages[pageNumber];
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                var stampRect = new XRect(new XPoint(stampPosition.X, stampPosition.Y), size);
                //при предоставлении XRect в формате PdfPage, workflow падает на моменте валидации
                var rect = _stamperMode == PdfStamperMode.Workflow ? gfx.Transformer.WorldToDefaultPage(stampRect) : stampRect;
                XForm form = null;
                XGraphics stampGfx;
                PdfRubberStampAnnotation stamp = null;
                // The form is exactly the stamp's size, so all drawing below starts at 0,0, and
                // the annotation takes rect as its bounds.
                if (_stamperMode == PdfStamperMode.Workflow)
                {
                    form = new XForm(_document, new XSize(rect.Width, rect.Height));
                    stampGfx = XGraphics.FromForm(form);
                    stamp = new PdfRubberStampAnnotation { Rectangle = new PdfRectangle(rect) };
                }
                else
                {
                    // Outside Workflow mode there is no form or annotation, so the stamp gets no
                    // appearance and no id.
                    stampGfx = gfx;
                }

                using (stampGfx)
                {
                    const int imageSignWidthOffset = 15;
                    var currentPos = DrawRoundedRectangle(stampGfx, rect);
                    var font = new XFont(Constants.FONT_NAME, 7.0, XFontStyleEx.Regular);
                    const int headerHeight = 28;
                    // DrawHeader returns the stamp's left edge at 3 units below its top, and
                    // adding the header height moves the certificate block below the band. In
                    // Workflow mode this gives (0, 3) and then (0, 31); for a page stamp at (100,
                    // 50) it gives (100, 53) and then (100, 81).
                    var textPosition = DrawHeader(stampGfx, font, rect, headerHeight, model.StampHeader);
                    textPosition.Y += headerHeight;
                    if (model.Image != null)
                    {
                        using (var memStream = new MemoryStream())
                        {
                            memStream.Write(model.Image, 0, model.Image.Length);
                            using (XImage img = XImage.FromStream(memStream))
                            {
                                img.Interpolate = false;
                                // The pixel size is used directly as the drawing size, with no
                                // fitting to the stamp.
                                var signatureWidth = img.PixelWidth;
                                var signatureHeight = img.PixelHeight;
                                DrawCertificateInfo(stampGfx, font, certInfo, textPosition, rect);
                                const int yImageOffset = 3;
                                stampGfx.DrawImage(img, currentPos.X + imageSignWidthOffset,
                                    currentPos.Y + yImageOffset, signatureWidth, signatureHeight);
                            }
                        }
                    }
                    else
                    {
                        DrawCertificateInfo(stampGfx, font, certInfo, textPosition, rect);
                    }
                }

                if (_stamperMode == PdfStamperMode.Workflow)
                {
                    // This runs after stampGfx has been disposed, so drawing into the form is
                    // finished before the form becomes the appearance.
                    SetAppearance(form, stamp);
                    SetId(stamp, certInfo.Id);
                    page.Annotations.Add(stamp);
                }
                
            }
        }

        /// <summary>
        /// Into-production stamp: a bold 12-point title followed by the certificate block, with no
        /// header text and no image.
        /// </summary>
        public void AddToProductionStamp(int pageNumber, CertificateInfo certInfo, StampPosition stampPosition, XSize size)
        {
            var page = _document.Pages[pageNumber];
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                var stampRect = new XRect(new XPoint(stampPosition.X, stampPosition.Y), size);
                //при предоставлении XRect в формате PdfPage, workflow падает на моменте валидации
                var rect = _stamperMode == PdfStamperMode.Workflow ? gfx.Transformer.WorldToDefaultPage(stampRect) : stampRect;
                XForm form = null;
                XGraphics stampGfx;
                PdfRubberStampAnnotation stamp = null;
                if (_stamperMode == PdfStamperMode.Workflow)
                {
                    form = new XForm(_document, new XSize(rect.Width, rect.Height));
                    stampGfx = XGraphics.FromForm(form);
                    stamp = new PdfRubberStampAnnotation { Rectangle = new PdfRectangle(rect) };
                }
                else
                {
                    stampGfx = gfx;
                }
                
                using (stampGfx)
                {
                    var currentPos = DrawRoundedRectangle(stampGfx, rect);
                    var font = new XFont(Constants.FONT_NAME, 12, XFontStyleEx.Bold);
                    const int marginTopInterval = 5;
                    // The title baseline sits 20 units below the stamp's top and 35 units from its
                    // left, and the certificate block starts at 25.
                    currentPos.Y += marginTopInterval * 4;

                    stampGfx.DrawString(Constants.INTO_PRODUCTION, font, XBrushes.Black, new XPoint(currentPos.X + marginTopInterval * 7, currentPos.Y));
                    font = new XFont(Constants.FONT_NAME, 7, XFontStyleEx.Regular);
                    currentPos.Y += marginTopInterval;
                    DrawCertificateInfo(stampGfx, font, certInfo, currentPos, rect);
                }
                if (_stamperMode == PdfStamperMode.Workflow)
                {
                    SetAppearance(form, stamp);
                    SetId(stamp, certInfo.Id);
                    page.Annotations.Add(stamp);
                }
            }
        }

        /// <summary>
        /// In Workflow mode the border starts at the form origin 0,0; otherwise it starts at the
        /// stamp's page position. The returned corner is the base point for the rest of the
        /// content.
        /// </summary>
        private XPoint DrawRoundedRectangle(XGraphics gfx, XRect stampRect)
        {
            var xOffset = _stamperMode == PdfStamperMode.Workflow ? 0 : stampRect.X;
            var yOffset = _stamperMode == PdfStamperMode.Workflow ? 0 : stampRect.Y;
            gfx.DrawRoundedRectangle(XPens.Black, XBrushes.Transparent, xOffset, yOffset, stampRect.Width, stampRect.Height, 5, 5);
            return new XPoint(xOffset, yOffset);
        }

        /// <summary>
        /// Wraps the text left-aligned in a box that is headerHeight tall and as wide as the stamp
        /// minus 62. The returned point takes the 62 back off, which gives the stamp's left edge.
        /// </summary>
        private XPoint DrawHeader(XGraphics gfx, XFont font, XRect stampRect, double headerHeight, string header)
        {
            const int xOffset = 62;
            const int yOffset = 3;
            var tf = new XTextFormatter(gfx)
            {
                Alignment = XParagraphAlignment.Left
            };
            var realXOffset = _stamperMode == PdfStamperMode.Workflow ? xOffset : stampRect.X + xOffset;
            var realYOffset = _stamperMode == PdfStamperMode.Workflow ? yOffset : stampRect.Y + yOffset;
            var rect = new XRect(realXOffset, realYOffset, stampRect.Width - xOffset, headerHeight);
            tf.DrawString(header, font, XBrushes.Black, rect);
            return new XPoint(realXOffset - xOffset, realYOffset);
        }

        private static void DrawCertificateInfo(XGraphics gfx, XFont font, CertificateInfo certInfo, XPoint currentPos, XRect stampRect)
        {
            const int verticalInterval = 8;
            const int headerHeight = 10;
            const int horizontalInterval = 6;
            gfx.DrawRectangle(XPens.Black, XBrushes.Black, currentPos.X, currentPos.Y, stampRect.Width, headerHeight);
            var headerRect = new XRect(currentPos.X, currentPos.Y, stampRect.Width, headerHeight);
            gfx.DrawString("СВЕДЕНИЯ О СЕРТИФИКАТЕ ЭП", font, XBrushes.White, headerRect, XStringFormats.TopCenter);
            currentPos.Y += headerRect.Height + verticalInterval;
            currentPos.X += horizontalInterval;
            gfx.DrawString("Владелец: " + certInfo.Subject, font, XBrushes.Black, new XPoint(currentPos.X, currentPos.Y));
            currentPos.Y += font.Height;
            gfx.DrawString("Сертификат: " + certInfo.Thumbprint, font, XBrushes.Black, new XPoint(currentPos.X, currentPos.Y));
            currentPos.Y += font.Height;
            gfx.DrawString("Действителен: с " + certInfo.ValidFrom + " до " + certInfo.ValidTo, font, XBrushes.Black, new XPoint(currentPos.X, currentPos.Y));
        }

        /// <summary>
        /// A null annotation, as outside Workflow mode, is skipped. /Name gets "#" plus a new GUID
        /// on each call, and /NM carries the certificate Id.
        /// </summary>
        private static void SetId(PdfDictionary stamp, string stampId)
        {
            if (stamp == null)
            {
                return;
            }

            stamp.Elements.SetString("/Name", "#" + Guid.NewGuid());
            stamp.Elements.SetString("/NM", stampId);
        }

        /// <summary>
        /// Sets the annotation's /AP entry to a dictionary whose normal appearance /N is the form's
        /// PDF object; a null form leaves the annotation as it is.
        /// </summary>
        private void SetAppearance(XForm form, PdfDictionary stamp)
        {
            if (form == null)
            {
                return;
            }

            var dict = new PdfDictionary(_document);
            dict.Elements.Add("/N", GetPdfFormXObject(form));
            stamp.Elements.Add("/AP", dict);
        }

        /// <summary>
        /// Reads the form's private _pdfForm field by reflection, and returns null if the field is
        /// absent or is not a PdfFormXObject.
        /// </summary>
        private static PdfFormXObject GetPdfFormXObject(XForm form)
        {
            var field = form.GetType().GetField("_pdfForm", BindingFlags.Instance | BindingFlags.NonPublic);
            return field?.GetValue(form) as PdfFormXObject;
        }

        /// <summary>
        /// The document is disposed before the memory stream it was opened from.
        /// </summary>
        public void Dispose()
        {
            _document?.Dispose();
            _documentStream?.Dispose();
        }
    }
}
