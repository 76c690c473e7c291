/*
 * Checks that every page size survives a round trip through its dialog text and back, and that a
 * text outside the mapping, or null, gives A4.
 */
using System;
using BrareRio.Rvt2pdf;
using elbenor.pdf3d.wrapper;
using Xunit;

namespace BrareRio.Tests.Pdf
{
    public class SettingsRulesTests
    {
        [Fact]
        public void PageSizesRoundTripThroughTheirDialogTextsAndUnknownTextIsA4()
        {
            foreach (PDFpageSize size in Enum.GetValues(typeof(PDFpageSize)))
                Assert.Equal(size, Rvt2pdfSettingsData.pageCode(Rvt2pdfSettingsData.pageDescription(size)));
            // This text has no matching page size here, so it falls back to A4.
            Assert.Equal(PDFpageSize.A4, Rvt2pdfSettingsData.pageCode("Legal - 8.5 x 14 [inches]"));
            Assert.Equal(PDFpageSize.A4, Rvt2pdfSettingsData.pageCode(null));
        }
    }
}
