using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.AutoCAD.Utils;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class ACADUtilsTests : AcadDocumentFixture
    {
        [Fact]
        public void SelectObjectsReturnsTheHandlesOfTheSelectedEntities()
        {
            string first = AddLine(1);
            string second = AddLine(2);
            // The editor's answer selects both lines; retVal starts at Error, so the OK check
            // shows that SelectObjects set it.
            Document.Editor.Responses.Enqueue(new[] { ACADUtils.GetObjectId(first), ACADUtils.GetObjectId(second) });
            var retVal = SelectObjectsRetVal.Error;

            AcadHandlesList handles = ACADUtils.SelectObjects("Select", ref retVal, false);

            Assert.Equal(SelectObjectsRetVal.OK, retVal);
            Assert.Equal(new[] { first, second }, handles);
        }

        [Theory]
        [InlineData(PromptStatus.None, SelectObjectsRetVal.None)]
        [InlineData(PromptStatus.Cancel, SelectObjectsRetVal.Cancelled)]
        [InlineData(PromptStatus.Error, SelectObjectsRetVal.Error)]
        public void SelectObjectsTellsEnterCancelAndErrorApart(PromptStatus status, SelectObjectsRetVal expected)
        {
            Document.Editor.Responses.Enqueue(status);
            // retVal starts at OK, so each expected status must come from SelectObjects, which
            // also returns an empty list.
            var retVal = SelectObjectsRetVal.OK;

            Assert.Equal(0, ACADUtils.SelectObjects("Select", ref retVal, true).Count);
            Assert.Equal(expected, retVal);
        }

        [Fact]
        public void ObjectsAreFoundAndDeletedByHandle()
        {
            string handle = AddLine(1);

            Assert.Equal(handle, ACADUtils.GetObjectId(handle).Handle.ToString());
            Assert.True(ACADUtils.DeleteObject(handle));
            // A second delete of the same handle returns false because the object is already gone.
            Assert.False(ACADUtils.DeleteObject(handle));
            // No object has the handle "FFFF", so the lookup yields ObjectId.Null.
            Assert.Equal(ObjectId.Null, ACADUtils.GetObjectId("FFFF"));
        }

        [Fact]
        public void BlocksAreFoundByName()
        {
            using (var source = new Database(true, false))
            {
                // A newly built database is inserted as the block "Pump"; no block named "Fan" is
                // ever added.
                Document.Database.Insert("Pump", source, true);
            }

            Assert.NotEqual(string.Empty, ACADUtils.FindBlockByName("Pump"));
            Assert.Equal(string.Empty, ACADUtils.FindBlockByName("Fan"));
        }

        [Fact]
        public void InstalledObjectHandlesAreThoseAddedAfterTheLastObject()
        {
            AddLine(1);
            // last is taken after the first line, so only the two later lines count as installed.
            ObjectId last = ACADUtils.GetLastObjectId();
            var added = new List<string> { AddLine(2), AddLine(3) };

            Assert.Equal(added, ACADUtils.GetInstalledObjectHandles(last));
        }

        [Fact]
        public void InstalledObjectHandlesOfAnEmptyModelSpaceAreAllItsObjects()
        {
            // With nothing added yet, every line added after last is returned.
            ObjectId last = ACADUtils.GetLastObjectId();
            var added = new List<string> { AddLine(1), AddLine(2) };

            Assert.Equal(added, ACADUtils.GetInstalledObjectHandles(last));
        }

        [Fact]
        public void SeveralPreselectedObjectsAreNoSingleSelection()
        {
            Document.Editor.Responses.Enqueue(new[] { ACADUtils.GetObjectId(AddLine(1)), ACADUtils.GetObjectId(AddLine(2)) });

            // Two preselected objects make SingleObjectSelected return false.
            Assert.False(ACADUtils.SingleObjectSelected(out string handle));
        }

        [Fact]
        public void VersionsMapToAutoCADYears()
        {
            // Version 24.1 maps to 2022 and version 22.0 to 2018, while 22.1 is refused.
            Assert.Equal(2022, ACADUtils.VersionToAutoCADYear(24, 1));
            Assert.Equal(2018, ACADUtils.VersionToAutoCADYear(new Version(22, 0)));
            Assert.Throws<ArgumentOutOfRangeException>(() => ACADUtils.VersionToAutoCADYear(22, 1));
        }
    }
}
