/*
 * Checks how InsertProductsViewModel reassigns systems when it is built with the boolean argument
 * true and a list of selected systems. The variants of the supply product and the climate beam
 * move to the selected supply system "2", while the extract variant keeps "5". The beam's cooling
 * system is replaced by the selected cooling system. The null entry in the selection list must not
 * stop the constructor.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models.Ventilation;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class InsertProductsViewModelTests
    {
        [Fact]
        public void SelectedSystemsGoToTheProductsAndOthersKeepTheirOwn()
        {
            // Both cooling systems share their type and the 7 and 12 values and differ only in id,
            // name and code. The final Assert.Same therefore checks which object is kept, by
            // reference.
            var ownCooling = new BelviLixProjectSystem("7", "Cooling 1", MagiDefines.EWA_SystemType.EWA_SYSTEM_HEATING, "C1", PipeSystemType.PipeSystemType_Cooling, 7, 12);
            var selectedCooling = new BelviLixProjectSystem("8", "Cooling 2", MagiDefines.EWA_SystemType.EWA_SYSTEM_HEATING, "C2", PipeSystemType.PipeSystemType_Cooling, 7, 12);
            var supply = new AirDevice { Class = "dSupplyType", Variants = { new AirDeviceVariant { SystemId = "1" } } };
            var extract = new AirDevice { Class = "dExtractType", Variants = { new AirDeviceVariant { SystemId = "5" } } };
            var beam = new ClimateBeam { Class = "dSupplyType", Variants = { new ClimateBeamVariant { SystemId = "1", CoolingSystem = ownCooling } } };
            var selected = new List<BelviLixProjectSystem>
            {
                new BelviLixProjectSystem("2", "Supply 2", MagiDefines.EWA_SystemType.ST_Vent_Supply, "S2", PipeSystemType.PipeSystemType_DuctOrStub, 0, 0),
                null,
                selectedCooling,
            };

            // The constructor does the reassignment itself. The instance is not kept, and only the
            // changed products are checked.
            new InsertProductsViewModel(new List<AirDevice> { supply, extract, beam }, new List<BelviLixProjectSystem>(), new List<BelviLixProjectSystem>(), true, selected);

            Assert.Equal("2", supply.Variants[0].SystemId);
            Assert.Equal("5", extract.Variants[0].SystemId);
            Assert.Equal("2", beam.Variants[0].SystemId);
            Assert.Same(selectedCooling, ((ClimateBeamVariant)beam.Variants[0]).CoolingSystem);
        }
    }
}
