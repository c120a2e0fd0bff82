/*
 * Runs PdfStamper end to end through FolderHost, as Pilot would call it. Each test builds a
 * TestDocument folder holding a two-page PDF, one CAdES-T .sig per role and settings.json, then
 * calls AddStamps or OnStampPositionChanged. It reads the result back with
 * TestDocument.Annotations, which gives each stamp's top left in points from the page's top left.
 * The tests cover both modes, what CanAddStamps needs, a stored move, a stamp kind left out,
 * offsets from the previous stamp, the corner choice and a signature that is only CAdES-BES.
 */
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;
using PdfStamper.Models;
using PilotHost;
using Xunit;
using static PdfStamper.Tests.TestDocument;

namespace PdfStamper.Tests
{
    public class StampingTests
    {
        /// <summary>
        /// A4 in points, the page size PdfSharp gives the pages MakePdf adds.
        /// </summary>
        const double PageWidth = 595, PageHeight = 842;

        // Signature stamp at the top left of page 1; into-production stamp at the bottom right of the last page.
        static readonly (double X, double Y) SignatureCorner = (Mm(10), Mm(20));
        /// <summary>
        /// The expected corner is the stamp's own top left, counted from the chosen page corner.
        /// For the bottom-right case, X = 595 - Mm(100) = 595 - 283.46 = 311.54 and Y = 842 -
        /// Mm(80) = 842 - 226.77 = 615.23.
        /// </summary>
        static readonly (double X, double Y) ProductionCorner = (PageWidth - Mm(100), PageHeight - Mm(80));

        [Fact]
        public void AddStampsInWorkflowModePutsOneAnnotationASignatureWhereTheSettingsSay()
        {
            // The role "production" in lower case still gets the into-production stamp, so the
            // test expects the role to match ProductionRole "Production" without regard to case.
            // Page index 0 is page 1, and index 1 is the last of the two pages.
            using (var doc = new TestDocument("Developer", "production"))
            {
                var stamps = Annotations(doc.Stamp(PdfStamperMode.Workflow));

                Assert.Equal(new[]
                {
                    (0, StampId("Developer"), SignatureCorner.X, SignatureCorner.Y),
                    (1, StampId("production"), ProductionCorner.X, ProductionCorner.Y)
                }, stamps.OrderBy(s => s.Page));
            }
        }

        [Fact]
        public void AddStampsInTheOtherModeDrawsIntoThePages()
        {
            using (var doc = new TestDocument("Developer", "Production"))
            {
                // Print mode must leave no annotations, and every page must gain a /Font resource
                // from the text drawn into its content.
                var pdf = doc.Stamp(PdfStamperMode.Print);

                Assert.Empty(Annotations(pdf));
                Assert.All(pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>(), page => Assert.NotNull(page.Resources.Elements.GetDictionary("/Font")));
            }
        }

        [Fact]
        public void CanAddStampsWantsSettingsForTheTypeWithAStampSwitchedOn()
        {
            // Both stamp kinds switched off, for the third case below.
            var off = Signature();
            off.PutStamp = false;
            var productionOff = Production();
            productionOff.PutStamp = false;

            using (var doc = new TestDocument("Developer"))
            using (var noSettings = new TestDocument("{}", new[] { "Developer" }))
            using (var allOff = new TestDocument(Settings(off, productionOff), new[] { "Developer" }))
            {
                Assert.True(doc.Stamper.CanAddStamps(doc.Host.Context));
                Assert.False(noSettings.Stamper.CanAddStamps(noSettings.Host.Context));
                Assert.False(allOff.Stamper.CanAddStamps(allOff.Host.Context));
            }
        }

        [Fact]
        public void AMovedStampIsStoredAndPutThereNextTime()
        {
            using (var doc = new TestDocument("Developer"))
            {
                var id = StampId("Developer");
                var name = id + ".stamp.sys";
                // Two moves of the same stamp: the snapshot must end with one .stamp.sys file for
                // it, holding the last position. The next Workflow run must place the annotation
                // there instead of at the settings' corner.
                doc.Stamper.OnStampPositionChanged(new StampPositionArgs { Context = doc.Host.Context, StampId = id, X = 300, Y = 400 });
                doc.Stamper.OnStampPositionChanged(new StampPositionArgs { Context = doc.Host.Context, StampId = id, X = 200, Y = 450 });

                Assert.Single(doc.Host.Document.ActualFileSnapshot.Files, f => f.Name == name);
                using (var stored = File.OpenRead(Path.Combine(doc.Folder, name)))
                {
                    var position = Serializing.Serializer.DeserializeFromStream(stored);
                    Assert.Equal((200.0, 450.0), (position.X, position.Y));
                }
                Assert.Equal((0, id, 200.0, 450.0), Annotations(doc.Stamp(PdfStamperMode.Workflow)).Single());
            }
        }

        /// <summary>
        /// Page 5 lies past the two pages of the test PDF, and PutStamp false switches the
        /// signature kind off. In both cases only the into-production stamp may remain.
        /// </summary>
        [Theory]
        [InlineData(5, true, "Production")] // page number past the page count
        [InlineData(1, false, "Production")] // signature stamp switched off
        public void AStampKindLeftOutLeavesTheOther(int signaturePage, bool putSignature, string left)
        {
            var signature = Signature();
            signature.PageNumber = signaturePage;
            signature.PutStamp = putSignature;

            using (var doc = new TestDocument(Settings(signature, Production()), new[] { "Developer", "Production" }))
                Assert.Equal(new[] { StampId(left) }, Annotations(doc.Stamp(PdfStamperMode.Workflow)).Select(s => s.Id));
        }

        [Fact]
        public void TheNextStampOfAKindIsOffsetFromThePrevious()
        {
            // Neither role is the production role, so both get signature stamps. Sorting by Y
            // gives the first and the next. The next one sits OffsetPreviousX and OffsetPreviousY
            // further on: (Mm(15), Mm(50)) = (42.52, 141.73).
            using (var doc = new TestDocument("Developer", "Tester"))
            {
                var stamps = Annotations(doc.Stamp(PdfStamperMode.Workflow)).OrderBy(s => s.Y).ToList();

                Assert.Equal((SignatureCorner.X, SignatureCorner.Y), (stamps[0].X, stamps[0].Y));
                Assert.Equal((Mm(10 + 5), Mm(20 + 30)), (stamps[1].X, stamps[1].Y));
            }
        }

        /// <summary>
        /// 28.35 and 56.69 are Mm(10) and Mm(20). RightTop counts X back from the page width, and
        /// LeftBottom counts Y back from the page height. The comparisons hold to one decimal
        /// place.
        /// </summary>
        [Theory]
        [InlineData(Position.RightTop, PageWidth - 28.35, 56.69)]
        [InlineData(Position.LeftBottom, 28.35, PageHeight - 56.69)]
        public void TheCornerSetsWhereTheOffsetsCountFrom(Position corner, double x, double y)
        {
            var signature = Signature();
            signature.Position = corner;

            using (var doc = new TestDocument(Settings(signature, Production()), new[] { "Developer" }))
            {
                var stamp = Annotations(doc.Stamp(PdfStamperMode.Workflow)).Single();
                Assert.Equal(x, stamp.X, 1);
                Assert.Equal(y, stamp.Y, 1);
            }
        }

        [Fact]
        public void AnOnlyCadesBesSignatureGetsNoStamp()
        {
            using (var doc = new TestDocument("Developer"))
            {
                // FolderHost marks every .sig as Cades_T. Lowering the one request to Cades_BES
                // must stop CanAddStamps and leave AddStamps with nothing to stamp.
                var pdf = doc.Host.Document.ActualFileSnapshot.Files.Cast<HostFile>().Single(f => f.Name == "doc.pdf");
                ((HostSignatureRequest)pdf.SignatureRequests.Single()).LastSignCadesType = CadesType.Cades_BES;

                Assert.False(doc.Stamper.CanAddStamps(doc.Host.Context));
                Assert.Empty(Annotations(doc.Stamp(PdfStamperMode.Workflow)));
            }
        }
    }
}
