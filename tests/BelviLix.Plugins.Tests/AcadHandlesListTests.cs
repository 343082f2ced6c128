/*
 * Checks AcadHandlesList. Parsing a space-separated string keeps each handle once and in order,
 * and drops "0" and empty gaps. Joining puts single spaces back between handles, and Add returns
 * true only when a new handle came in.
 */
using BelviLix.Plugins.AutoCAD.Utils;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class AcadHandlesListTests
    {
        [Fact]
        public void ParsesOnlyRealHandlesOnceAndJoinsThemBack()
        {
            var handles = new AcadHandlesList("1A 0  2B 1A");

            Assert.Equal(new[] { "1A", "2B" }, handles);
            Assert.Equal("1A 2B", handles.GetAcadHandlesString());
        }

        [Fact]
        public void AddingAListReportsWhetherAnythingNewCameIn()
        {
            var handles = new AcadHandlesList("1A");

            Assert.False(handles.Add(new AcadHandlesList("1A 0")));
            Assert.True(handles.Add(new AcadHandlesList("2B")));
            Assert.False(handles.Add(" "));
            Assert.Equal(2, handles.Count);
        }
    }
}
