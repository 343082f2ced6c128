/*
 * Checks that GetRoomSettings merges the settings stored on several entities. A setting is kept
 * only where the entities that carry settings agree on its value, and an entity with no settings
 * is skipped rather than emptying the result. Here Noise is 30 on both entities and Height
 * differs, so only Noise=30 remains.
 */
using System.Collections.Generic;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.AutoCAD.Ventilation;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class VentilationACADApplicationTests : AcadDocumentFixture
    {
        [Fact]
        public void RoomSettingsKeepWhatTheProductsAgreeOnAndSkipProductsWithout()
        {
            var app = new VentilationACADApplication("Test", "none.config");
            var handles = new List<string> { SaveRoomSettings("Noise", "30", "Height", "2.7"), AddLine(1), SaveRoomSettings("Noise", "30", "Height", "3.0") };

            RoomSettings settings = app.GetRoomSettings(handles);

            Assert.Equal(new[] { "Noise=30" }, settings.Settings.ConvertAll(s => s.Name + "=" + s.Value));
        }

        private string SaveRoomSettings(params string[] nameValues)
        {
            var settings = new RoomSettings();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                settings.Settings.Add(new RoomSettings.Setting { Name = nameValues[i], Value = nameValues[i + 1] });
            }

            string handle = AddLine(1);
            CustomerData customer = CustomerData.CustomerSpecificData;
            // The settings are stored as serialized XML in an xrecord named after the customer's
            // variable name with "_roomSettings" appended.
            XDataUtils.SetXrecord(handle, customer.XRecordApplicationName, customer.XRecordVariableName + "_roomSettings", XmlSerializeUtils.SerializeObject(settings));
            return handle;
        }
    }
}
