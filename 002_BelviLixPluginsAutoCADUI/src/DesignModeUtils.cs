/*
 * Works out once per process whether the host executable is devenv, and exposes that flag so
 * preview code can skip AutoCAD rendering calls when it is not running inside AutoCAD.
 */
using System;
using System.Windows.Forms;

namespace BelviLix.Plugins.AutoCAD.UI
{
    /// <summary>
    /// Helper class for design mode specific UI rendering. AutoCAD plugin UI rendering will not work from Visual Studio designer, this class prevents unwanted rendering operations from failing.
    /// </summary>
    public static class DesignModeUtils
    {
        /// <summary>
        /// Validates that code is not being executed from within Visual Studio designer.
        /// </summary>
        /// <param name="control">Form control to validate</param>
        /// <returns>True if this code is executed from within Visual Studio designer</returns>
        public static bool IsDesignModeControl(this Control control)
        {
            // The control argument is ignored, so every control gets the same process-wide answer.
            return DesignMode;
        }

        public static bool IsDesignMode => DesignMode;

        /// <summary>
        /// Evaluated once, at type initialisation. Because the extension is dropped and case is
        /// ignored, devenv.exe and DEVENV.EXE both match.
        /// </summary>
        private static bool DesignMode { get; } =
            string.Equals(System.IO.Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "devenv",
            StringComparison.OrdinalIgnoreCase);
    }
}
