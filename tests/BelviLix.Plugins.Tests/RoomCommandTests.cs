/*
 * Checks that each of five room commands ends when the room height prompt is cancelled. The Cancel
 * response is consumed and the queued point is left unused, which Assert.Single confirms.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.UI;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class RoomCommandTests : AcadDocumentFixture
    {
        [Fact]
        public void EscAtTheRoomHeightEndsEachRoomCommand()
        {
            foreach (Action command in new Action[] { PluginApplication.EditRoom, PluginApplication.EditPolygonRoom, PluginApplication.ViewRoom, PluginApplication.ViewRoomAirDistribution, PluginApplication.ViewRoomSound })
            {
                // Clearing first keeps a response left over by one command from reaching the next.
                Document.Editor.Responses.Clear();
                Document.Editor.Responses.Enqueue(PromptStatus.Cancel);
                Document.Editor.Responses.Enqueue(new Point3d(1000, 1000, 0));

                command();

                Assert.Single(Document.Editor.Responses);
            }
        }
    }
}
