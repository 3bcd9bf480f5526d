/*
 * Checks that a GS1 DataMatrix label decodes into its six fields, and that a label whose first
 * identifier is not 01 gives null.
 */
using ALROLIN.Models;
using Xunit;

namespace ALROLIN.Tests
{
    public class IdentificationProduitTests
    {
        const char GS = '\u001d';

        /// <summary>
        /// Builds the identifiers 01 GTIN, 11 production date, 10 batch, 21 serial, 240 additional
        /// ID and 422 origin, with GS separators; gtinAI replaces the first identifier.
        /// </summary>
        public static string Label(string gtinAI = "01") =>
            GS + gtinAI + "03700123456789" + "11" + "240115" + "10" + "LOT42A" + GS + "21" + "S001"
            + GS + "240" + "AB123456" + GS + "422" + "250";

        [Fact]
        public void DecryptDataMatrix_gives_the_six_fields_of_a_label()
        {
            var label = Label();
            var decoded = new IdentificationProduit().DecryptDataMatrix(label);

            Assert.Equal("03700123456789", decoded.GTIN);
            Assert.Equal("240115", decoded.ProductionDate);
            Assert.Equal("LOT42A", decoded.BatchLot);
            Assert.Equal("S001", decoded.SerialNumber);
            Assert.Equal("AB123456", decoded.AdditionalID);
            Assert.Equal("250", decoded.Origin);
            // FlashValue keeps the whole raw label.
            Assert.Equal(label, decoded.FlashValue);
        }

        [Fact]
        public void DecryptDataMatrix_refuses_a_label_with_a_wrong_application_identifier()
        {
            Assert.Null(new IdentificationProduit().DecryptDataMatrix(Label(gtinAI: "02")));
        }
    }
}
