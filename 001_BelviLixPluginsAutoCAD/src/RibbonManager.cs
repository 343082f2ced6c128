/*
 * Ribbon support for AutoCAD. `RibbonCommandData` holds a command's names and tooltips along with
 * images converted from GDI bitmaps into WPF image sources. `RibbonCommandHandler` runs a clicked
 * ribbon button's command parameter in the active drawing.
 */
using System;
using System.Drawing;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Autodesk.Windows;
using System.Windows.Interop;
using System.ComponentModel;

namespace BelviLix.Plugins.AutoCAD
{
	public class RibbonCommandData
	{
		/// <summary>
		/// Images are converted once here; a null bitmap leaves the matching image null.
		/// </summary>
		public RibbonCommandData(string executeCommand, string commandName, string expandedTooltip,
			string shortTooltip, Bitmap largeImage, Bitmap smallImage, Bitmap tooltipImage)
		{
			ExecCommand = executeCommand;
			CommandName = commandName;
			ExpandedTooltip = expandedTooltip;
			ShortTooltip = shortTooltip;
			LargeImage = ToImageSource(largeImage);
			SmallImage = ToImageSource(smallImage);
			TooltipImage = ToImageSource(tooltipImage);
		}

		public string ExecCommand { get; private set; }

		public string CommandName { get; private set; }

		public string ExpandedTooltip { get; private set; }

		public string ShortTooltip { get; private set; }

		public ImageSource LargeImage { get; private set; }

		public ImageSource SmallImage { get; private set; }

		public ImageSource TooltipImage { get; private set; }

		/// <summary>
		/// `GetHbitmap` creates a GDI bitmap handle that WPF copies into a `BitmapSource`. The
		/// handle must then be released with `DeleteObject`, or each conversion leaks a GDI object.
		/// A failed release throws a `Win32Exception` carrying the last Win32 error.
		/// </summary>
		private ImageSource ToImageSource(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				return null;
			}

			IntPtr handle = bitmap.GetHbitmap();

			ImageSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
				handle,
				IntPtr.Zero,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());

			if (!DeleteObject(handle))
			{
				throw new Win32Exception();
			}

			return bitmapSource;
		}

		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteObject(IntPtr handleForObject);
	}

	public class RibbonCommandHandler : ICommand
	{
		/// <summary>
		/// The event is never raised and handlers are discarded, since the result of `CanExecute`
		/// depends only on its parameter.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Only ribbon buttons with a non-empty name can execute.
		/// </summary>
		public bool CanExecute(object parameter)
		{
			return parameter is RibbonButton
				&& !String.IsNullOrEmpty((parameter as RibbonButton).Name);
		}

		// Command execution method
		public void Execute(object parameter)
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			if (parameter is RibbonButton && doc != null)
			{
				RibbonButton button = parameter as RibbonButton;
				// The trailing space acts as Enter on the AutoCAD command line, so the command
				// runs without echoing; a null command parameter sends only the space.
				doc.SendStringToExecute(button.CommandParameter?.ToString() + " ", true, false, false);
			}
		}
	}
}
