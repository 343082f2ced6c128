/*
 * Tests two BelviLixMgr lookups on the fixture's drawing. GetAhuObjectByHandle finds an object
 * only while its entity exists and carries the customer's xrecord. GetDataFromDuctOrBend returns
 * false and fills no properties when the selection prompt is cancelled.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.AutoCAD;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class BelviLixMgrTests : AcadDocumentFixture
    {
        [Fact]
        public void AhuOfARemovedOrUnknownObjectIsNone()
        {
            CustomerData customer = CustomerData.CustomerSpecificData;
            string handle = AddLine(1);
            // The text "[]" is stored as the xrecord value, and the NotNull check shows the handle
            // resolves before the entity is erased.
            XDataUtils.SetXrecord(handle, customer.XRecordApplicationName, customer.XRecordVariableName, "[]");
            Assert.NotNull(BelviLixMgr.GetAhuObjectByHandle<PropertyBag>(handle, customer));

            Database db = Document.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // After the erase the handle is stale, so the next lookup must return null. "FFFF"
                // covers a handle that never existed in the drawing.
                tr.GetObject(db.GetObjectId(false, new Handle(System.Convert.ToInt64(handle, 16)), 0), OpenMode.ForWrite).Erase();
                tr.Commit();
            }

            Assert.Null(BelviLixMgr.GetAhuObjectByHandle<PropertyBag>(handle, customer));
            Assert.Null(BelviLixMgr.GetAhuObjectByHandle<PropertyBag>("FFFF", customer));
        }

        [Fact]
        public void CancelledDuctSelectionGivesTheDeviceNoData()
        {
            // Queued editor responses answer prompts in order, so Cancel answers the first
            // selection prompt.
            Document.Editor.Responses.Enqueue(PromptStatus.Cancel);
            PluginDevice device = new PluginDevice();

            Assert.False(BelviLixMgr.GetDataFromDuctOrBend("Select a duct or bend", device, CustomerData.CustomerSpecificData, false));
            Assert.Empty(device.Properties);
        }
    }
}
