/*
 * Checks RibbonCommandHandler. It can execute only a RibbonButton that has a name, not a nameless
 * button or any other object. Execute sends the button's command parameter, followed by a space,
 * to the active document.
 */
using Autodesk.Windows;
using BelviLix.Plugins.AutoCAD;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class RibbonCommandHandlerTests : AcadDocumentFixture
    {
        [Fact]
        public void OnlyNamedRibbonButtonsCanExecute()
        {
            var handler = new RibbonCommandHandler();

            Assert.True(handler.CanExecute(new RibbonButton { Name = "Insert" }));
            Assert.False(handler.CanExecute(new RibbonButton()));
            Assert.False(handler.CanExecute("Insert"));
        }

        [Fact]
        public void ExecuteSendsTheButtonsCommandToTheActiveDocument()
        {
            new RibbonCommandHandler().Execute(new RibbonButton { Name = "Insert", CommandParameter = "BLXINSERT" });

            Assert.Equal(new[] { "BLXINSERT " }, Document.SentStrings);
        }
    }
}
