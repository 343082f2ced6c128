/*
 * Exercises the product database through VentilationACADService.InsertSilencer and through direct
 * QPDManager queries on the database shipped beside the service's assembly. InsertSilencer is
 * expected to look up the product and variant codes, set the variant id on the silencer, send one
 * install command naming a temporary database file, and delete that file afterwards. Unknown codes
 * throw and send no command. The lookup tests follow the order the queries need: first find record
 * ids by product code and class, then fetch a dimension or device record. After that, the string,
 * connection, curve and attenuation getters read from that current record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins.AutoCAD.Ventilation;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class ProductDatabaseTests : AcadDocumentFixture
    {
        /// <summary>
        /// The table ids are kept as uint constants so they can be passed straight to the
        /// QPDManager table arguments.
        /// </summary>
        private const uint DeviceTable = (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE;

        private const uint DimTable = (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE_DIM;

        [Fact]
        public void InsertSilencerInstallsTheShippedSilencerFromATemporaryDatabase()
        {
            Silencer silencer = NewSilencer("SIL-250", "SIL-250-900");

            string id = new VentilationACADService().InsertSilencer(silencer);

            // For these codes the shipped database gives product id 1100 and variant id 1101.
            Assert.Equal("1100", id);
            Assert.Equal("1101", silencer.GetSelectedVariantId());
            // Single requires exactly one command on the editor: the install command with the
            // temporary file, the class and the product id.
            Assert.Equal(new object[] { "-MAGIINSTALLNEWPRODUCT", silencer.QpdTempFileName, "dOtherComponentType", "1100" }, Document.Editor.Commands.Single());
            // The temporary database file must be gone once the command has been sent.
            Assert.False(File.Exists(silencer.QpdTempFileName));
        }

        [Theory]
        [InlineData("SIL-999", "SIL-250-900", "Product could not be found from database.")]
        [InlineData("SIL-250", "SIL-250-999", "Variant could not be found from database.")]
        public void InsertSilencerOfAnUnknownProductInstallsNothing(string code, string variantCode, string message)
        {
            // Each case breaks only one of the two codes, so the message shows which lookup
            // failed.
            Exception e = Assert.Throws<Exception>(() => new VentilationACADService().InsertSilencer(NewSilencer(code, variantCode)));

            Assert.Equal(message, e.Message);
            Assert.Empty(Document.Editor.Commands);
        }

        [Fact]
        public void DevicePackageLookupsFindTheRoofCowlAndTheInletWithItsModelAndConnection()
        {
            QPDManager qpd = OpenShippedDatabase();
            string exclude = CustomerData.CustomerSpecificData.QPDExcludeApplicationValue;
            // The product lookup passes the customer's exclusion value and the variant lookup
            // passes true, which gives ids 1200 and 1201 for the roof cowl.
            Assert.Equal("1200", qpd.FindRecordIDWithProductCode("RCW-315", "dExhaustType", false, exclude));
            Assert.Equal("1201", qpd.FindRecordIDWithProductCode("RCW-315-1", "dExhaustType", true));

            string inletId = qpd.FindRecordIDWithProductCode("RIN-315", "dOtherComponentType", false, exclude);
            string inletVariantId = qpd.FindRecordIDWithProductCode("RIN-315-1", "dOtherComponentType", true, string.Empty);

            Assert.NotNull(qpd.GetQmodelStreamForRecord(DimTable, inletId));
            // FetchEqualRec makes the inlet variant the current dimension record. The getters that
            // follow read its model parameters, its connection (shape 0, dimensions 315 and 0),
            // its curve point (300, 25) and eight attenuation values.
            Assert.True(qpd.FetchEqualRec(DimTable, inletVariantId));
            Assert.Equal("0 1 2 3", qpd.GetStringAttribute((short)MagiDefines.QPD_Ventilation_Columns.MAGI_DEVICE_MODEL_PARAMS));
            AssertConnection(qpd, 0, 315, 0);
            Assert.Equal(new[] { 300.0, 25.0 }, new[] { qpd.GetDpCurveAttribute().FlowRef, qpd.GetDpCurveAttribute().DpRef });
            Assert.Equal(8, qpd.GetAttenuationAttribute().Count);
        }

        [Fact]
        public void CombinationCowlLookupsFindTheExhaustPartModelAndTheOutdoorPartCurve()
        {
            QPDManager qpd = OpenShippedDatabase();
            string exhaustId = qpd.FindRecordIDWithProductCode("CCW-315", "dExhaustType", false, CustomerData.CustomerSpecificData.QPDExcludeApplicationValue);
            string exhaustVariantId = qpd.FindRecordIDWithProductCode("CCW-315-1", "dExhaustType", true);
            // The same variant code is looked up under two classes, so the class argument picks
            // which part's record comes back.
            string outdoorVariantId = qpd.FindRecordIDWithProductCode("CCW-315-1", "dOutdoorType", true);

            Assert.Equal("1410", qpd.FindRecordIDWithProductCode("CCW-315", "dOutdoorType", false));
            Assert.NotNull(qpd.GetQmodelStreamForRecord(DimTable, exhaustId));
            Assert.True(qpd.FetchEqualRec(DimTable, exhaustVariantId));
            AssertConnection(qpd, 0, 315, 0);
            // Making the outdoor variant in the device table the current record is what the curve
            // and attenuation reads below depend on.
            Assert.True(qpd.FetchEqualRec(DeviceTable, outdoorVariantId));
            Assert.Equal(new[] { 200.0, 30.0 }, new[] { qpd.GetDpCurveAttribute().FlowRef, qpd.GetDpCurveAttribute().DpRef });
            Assert.Equal(8, qpd.GetAttenuationAttribute().Count);
        }

        private static QPDManager OpenShippedDatabase()
        {
            QPDManager qpd = new QPDManager();
            // OpenDb is given the folder that holds the service's assembly, where the shipped
            // database sits.
            qpd.OpenDb(Path.GetDirectoryName(typeof(VentilationACADService).Assembly.Location));
            return qpd;
        }

        private static void AssertConnection(QPDManager qpd, int shape, double dimA, double dimB)
        {
            // Starting each value at -1 shows that the call really wrote all three ref values.
            int shapeID = -1;
            double a = -1;
            double b = -1;
            Assert.True(qpd.GetConnectionInfoFromAirDeviceDimData(ref shapeID, ref a, ref b));
            Assert.Equal(new[] { shape, dimA, dimB }, new[] { shapeID, a, b });
        }

        /// <summary>
        /// Both codes carry area "ALL". The class dOtherComponentType also appears as an argument
        /// of the install command.
        /// </summary>
        private static Silencer NewSilencer(string code, string variantCode)
        {
            return new Silencer
            {
                Class = "dOtherComponentType",
                ProductCodes = new List<ProductCode> { new ProductCode { Area = "ALL", Value = code } },
                Variants = new List<AirDeviceVariant> { new AirDeviceVariant { ProductCodes = new List<ProductCode> { new ProductCode { Area = "ALL", Value = variantCode } } } },
            };
        }
    }
}
