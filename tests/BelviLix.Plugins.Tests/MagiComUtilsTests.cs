/*
 * Checks that GetBelviLixVersion, called on an application built with "none.config" in a session
 * without BelviLix, throws ApplicationException with the message "BelviLix is not loaded".
 */
using System;
using BelviLix.Plugins.AutoCAD.Ventilation;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class MagiComUtilsTests : AcadDocumentFixture
    {
        [Fact]
        public void ACallWithoutBelviLixSaysItIsNotLoaded()
        {
            var app = new VentilationACADApplication("Test", "none.config");

            Assert.Equal("BelviLix is not loaded", Assert.Throws<ApplicationException>(() => app.GetBelviLixVersion()).Message);
        }
    }
}
