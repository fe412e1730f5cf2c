/*
 * Converts between physical screen pixels and WPF device-independent units, using the system DPI
 * read from a screen Graphics. Conversions into WPF units truncate to whole pixels. These
 * conversions are used to find a window's monitor and keep the window on it:
 * ConstraintWindowByScreenBoundaries measures the window, moves it up or left if it would
 * overflow, and caps MaxHeight and MaxWidth to the space left. The file also nudges the cursor
 * while a scroll thumb is dragged and checks whether keyboard focus lies in an element of a given
 * type.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GraphSharp.Controls;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;

namespace DebuggerShared.Helpers
{
	public static class WpfUtils
	{
		public static void ConvertFromPhysicalToWpfCoordinate( double physicalPixelX, double physicalPixelY,
			out int deviceIndependentPixelX, out int deviceIndependentPixelY )
		{
			using(var graphics = System.Drawing.Graphics.FromHwnd( IntPtr.Zero ))
			{
				//option 2 - for parts of the code that work with the graph coordinates (float), maybe should do it this way
				deviceIndependentPixelX = (int) (physicalPixelX * (96F / graphics.DpiX));
				deviceIndependentPixelY = (int) (physicalPixelY * (96F / graphics.DpiY));
			}
		}

		public static Point ConvertFromWpfToPhysicalCoordinate( Point wpfCoordinatePixel )
		{
			using(var graphics = System.Drawing.Graphics.FromHwnd( IntPtr.Zero ))
			{
				//option 2 - for parts of the code that work with the graph coordinates (float), maybe should do it this way
				var physicalPixelX = wpfCoordinatePixel.X / (96F / graphics.DpiX);
				var physicalPixelY = wpfCoordinatePixel.Y / (96F / graphics.DpiY);
				return new Point( physicalPixelX, physicalPixelY );
			}
		}

		public static Point ConvertFromPhysicalToWpfCoordinate( Point point )
		{
			int wpfPixelX;
			int wpfPixelY;
			ConvertFromPhysicalToWpfCoordinate( point.X, point.Y, out wpfPixelX, out wpfPixelY );
			return new Point( wpfPixelX, wpfPixelY );
		}


		public static void KeepMouseOverScrollThumb( SizeChangedEventArgs e )
		{
			if(Mouse.DirectlyOver is System.Windows.Controls.Primitives.Thumb)
			{
				// Width gained since the last size, clamped at zero; growing from 400 to 450 moves
				// the cursor 50 px right, while shrinking leaves it in place.
				int removedWidth = (int) Math.Max( 0.0, e.NewSize.Width - e.PreviousSize.Width );
				NativeMethods.SetCursorPos( System.Windows.Forms.Control.MousePosition.X + removedWidth , System.Windows.Forms.Control.MousePosition.Y );
			}
		}

		public static Size ConstraintWindowByScreenBoundaries( this Window window , double jumpUpHeight = 0 )
		{
			if(jumpUpHeight < 0)
			{
				throw new ArgumentOutOfRangeException( "jumpUpHeight" );
			}

			// ReSharper disable once PossibleInvalidOperationException
			var windowScreenBoundsInWpfCoordinates = ConvertFromPhysicalToWpfCoordinate( window.GetScreen().Bounds );

			// Measuring with unbounded space sets DesiredSize to the window's natural size before
			// the checks below.
			window.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );

			// is bottom of window out of bounds?
			var bottomExcess = window.GetScreenTop( windowScreenBoundsInWpfCoordinates ) + window.DesiredSize.Height + 75 - windowScreenBoundsInWpfCoordinates.Height ;
			if(bottomExcess > 0)
			{
				// A positive jump height flips the window upward by that height plus its current
				// height. Otherwise the window rises only by the excess, and never above the
				// screen top.
				if(jumpUpHeight > 0.0001)
				{
					window.Top -= jumpUpHeight + window.ActualHeight;
				}
				else
				{
					window.Top = Math.Max( window.Top - bottomExcess, windowScreenBoundsInWpfCoordinates.Top );
				}
			}

			// is right of window out of bounds?
			var rightExcess = window.GetScreenLeft( windowScreenBoundsInWpfCoordinates ) + window.DesiredSize.Width - (windowScreenBoundsInWpfCoordinates.Width);
			if(rightExcess > 0)
			{
				window.Left = Math.Max( window.Left - rightExcess, windowScreenBoundsInWpfCoordinates.Left );
			}
			// Limits the maximum size to the room between the window's corner and the screen's far
			// edge; an existing smaller limit is never raised.
			window.MaxHeight = Math.Min( windowScreenBoundsInWpfCoordinates.Height - window.GetScreenTop( windowScreenBoundsInWpfCoordinates ), window.MaxHeight );
			window.MaxWidth = Math.Min( windowScreenBoundsInWpfCoordinates.Width - window.GetScreenLeft( windowScreenBoundsInWpfCoordinates ), window.MaxWidth );

			return window.DesiredSize;
		}

		public static Screen GetScreen(this Window window)
		{
			return GetScreen(new Point(window.Left, window.Top));
		}

		public static Screen GetScreen( this Point pointInWpfCoordinates )
		{
			var physicalPoint = ConvertFromWpfToPhysicalCoordinate( pointInWpfCoordinates );
			// The physical point is truncated to integers, and Screen.FromPoint returns the
			// closest screen when the point lies on none.
			return Screen.FromPoint( new System.Drawing.Point( (int) physicalPoint.X, (int) physicalPoint.Y ) );
		}

		private static double GetScreenLeft( this Window window, System.Drawing.Rectangle screenBounds )
		{
			return window.Left - screenBounds.X;
		}

		private static double GetScreenTop( this Window window , System.Drawing.Rectangle screenBoundsInWpfCoordinates )
		{
			return window.Top - screenBoundsInWpfCoordinates.Y;
		}

		public static Rect ConvertFromPhysicalToWpfCoordinate( Rect boundsInPhysicalCoordinates )
		{
			int wpfPixelX;
			int wpfPixelY;
			ConvertFromPhysicalToWpfCoordinate( boundsInPhysicalCoordinates.X, boundsInPhysicalCoordinates.Y, out wpfPixelX, out wpfPixelY );
			int wpfWidth;
			int wpfHeight;
			// Width and height scale like positions, each truncated separately.
			ConvertFromPhysicalToWpfCoordinate( boundsInPhysicalCoordinates.Width, boundsInPhysicalCoordinates.Height, out wpfWidth, out wpfHeight );
			return new Rect( wpfPixelX, wpfPixelY, wpfWidth, wpfHeight );
		}

		public static Rectangle ConvertFromPhysicalToWpfCoordinate( Rectangle screenBoundsInPhysicalCoordinates )
		{
			int wpfPixelX;
			int wpfPixelY;
			ConvertFromPhysicalToWpfCoordinate( screenBoundsInPhysicalCoordinates.X, screenBoundsInPhysicalCoordinates.Y, out wpfPixelX, out wpfPixelY );
			int wpfWidth;
			int wpfHeight;
			ConvertFromPhysicalToWpfCoordinate( screenBoundsInPhysicalCoordinates.Width, screenBoundsInPhysicalCoordinates.Height, out wpfWidth, out wpfHeight );
			return new Rectangle( wpfPixelX, wpfPixelY, wpfWidth, wpfHeight );
		}


		public static bool IsKeyboardFocusIn<T>() where T : UIElement
		{
			var focusedVisual = Keyboard.FocusedElement as DependencyObject;
			if(focusedVisual == null)
			{
				return false;
			}
			// True when the focused element is itself a T or has a T ancestor.
			return focusedVisual is T ||
				VisualTreeHelpers.TryFindParent<T>( focusedVisual ) != null;
		}
	}
}
