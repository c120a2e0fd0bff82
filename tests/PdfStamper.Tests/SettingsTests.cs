/*
 * Checks the settings side of PdfStamper without a PDF or a host. The JSON that
 * Serializing.Serializer writes must read back as the right setting subclasses under the type
 * name. Entries without a known SettingType must be refused, and IsValid must report every broken
 * rule. The into-production view-model must turn its corner buttons into a position and tell its
 * listener. The fixtures come from TestDocument's Signature, Production and Settings helpers.
 */
using System.Linq;
using Newtonsoft.Json;
using PdfStamper.Extensions;
using PdfStamper.Models;
using PdfStamper.ViewModels;
using Xunit;
using static PdfStamper.Tests.TestDocument;

namespace PdfStamper.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SerializerKeepsBothSettingKinds()
        {
            // Settings stores the two fixtures as one list under TypeName. Indexing 0 and 1
            // therefore relies on the list order surviving the round trip, and on each entry
            // coming back as its own subclass rather than as BaseSettingModel.
            var settings = Serializing.Serializer.DeserializeSettings(Settings(Signature(), Production()))[TypeName];

            var signature = Assert.IsType<SignatureSettingModel>(settings[0]);
            var production = Assert.IsType<IntoProductionSettingModel>(settings[1]);
            Assert.Equal(("Header", Position.LeftTop, 10, 20, 5, 30, true), (signature.StampHeader, signature.Position,
                signature.OffsetX, signature.OffsetY, signature.OffsetPreviousX, signature.OffsetPreviousY, signature.PutStamp));
            Assert.Equal(("Production", Position.RightBottom, 100, 80, 1, true), (production.ProductionRole, production.Position,
                production.OffsetX, production.OffsetY, production.PageNumber, production.IsOnLastPage));
        }

        /// <summary>
        /// One entry has no SettingType at all; the other has a SettingType number the serializer
        /// does not know. Both must throw rather than yield a setting.
        /// </summary>
        [Theory]
        [InlineData(@"{ ""drawing"": [ { ""PageNumber"": 1 } ] }")]
        [InlineData(@"{ ""drawing"": [ { ""SettingType"": 7 } ] }")]
        public void SettingsWithoutAKnownSettingTypeAreRefused(string json)
        {
            Assert.Throws<JsonException>(() => Serializing.Serializer.DeserializeSettings(json));
        }

        [Fact]
        public void IsValidReportsEachBrokenRule()
        {
            // A valid model gives true and a null message, not an empty one.
            Assert.True(Signature().IsValid(out var none));
            Assert.Null(none);

            // Each checked field is out of range, so each rule fails once. The expected lines
            // follow the order in which IsValid checks them. TrimEnd and dropping '\r' let the
            // comparison hold whether the lines end in \n or \r\n.
            var broken = new IntoProductionSettingModel { OffsetPreviousX = -1, OffsetPreviousY = -1, OffsetX = -1, OffsetY = -1, PageNumber = 0 };
            Assert.False(broken.IsValid(out var errors));
            Assert.Equal(new[]
            {
                "Offset from previous by X coordinate must be grater or equal to zero",
                "Offset from previous by Y coordinate must be grater or equal to zero",
                "Offset by X coordinate must be be grater or equal to zero",
                "Offset by Y coordinate must be be grater or equal to zero",
                "Page number must be grater than zero"
            }, errors.TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')));
        }

        /// <summary>
        /// Counts OnSettingsChanged calls, so the test can see the view-model reported exactly one
        /// change.
        /// </summary>
        class Listener : ViewModels.ISettingListener
        {
            public int Changes;
            public void OnSettingsChanged() => Changes++;
        }

        [Fact]
        public void TheCornerOfAStampFollowsItsButtons()
        {
            var listener = new Listener();
            // The Production fixture is RightBottom, 100 and 80 mm, page 1, last page on. The
            // view-model shows the offsets and page number as strings.
            var viewModel = new IntoProductionSettingViewModel(listener, Production());
            Assert.True(viewModel.RightBottomCornerButtonChecked);
            Assert.False(viewModel.LeftTopCornerButtonChecked);
            Assert.Equal(("Production", "100", "80", "1", true), (viewModel.ProductionRole, viewModel.XOffsetStr, viewModel.YOffsetStr, viewModel.PageNumber, viewModel.IsOnLastPage));

            // Checking another corner must move SelectedPosition and notify the listener once.
            viewModel.LeftTopCornerButtonChecked = true;

            Assert.Equal(Position.LeftTop, viewModel.SelectedPosition);
            Assert.Equal(1, listener.Changes);
        }
    }
}
