/*
 * Shows an exception's message in a modal WPF message box, with the caller's application name and
 * version as the caption.
 */
using System;
using System.Windows;

namespace BelviLix.Plugins.AutoCAD.UI
{
    /// <summary>
    /// Error handler helper
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ErrorHandler()
        {
        }

        /// <summary>
        /// Show error message
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="applicationNameVersion">Application name and version shown as the caption</param>
        public static void ShowErrorMessage(Exception ex, string applicationNameVersion)
        {
            // Only ex.Message is shown; the stack trace and inner exceptions are not.
            MessageBox.Show(ex.Message, applicationNameVersion);
        }
    }
}
