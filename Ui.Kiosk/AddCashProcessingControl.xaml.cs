/*
 * Shows the add-cash processing view bound to AddCashProcessingViewModel from the app's service
 * provider, and on load picks one of two visuals: a dashed ring sized to fit the canvas, or a
 * rectangular grid.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ui.Kiosk;

public partial class AddCashProcessingControl : UserControl
{
	/// <summary>
	/// Read once when the control is created; true only when the CIRCLE_PROCESSING resource's
	/// string form is exactly "True", so a missing resource selects the grid.
	/// </summary>
	private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";

	public AddCashProcessingControl()
	{
		InitializeComponent();
		DataContext = App.Current.Services.GetService<AddCashProcessingViewModel>();
	}

	private void Loadded(object sender, RoutedEventArgs e)
	{
		if (gridStyle)
		{
			CanvasOut.Visibility = Visibility.Visible;
			RectangeleGrid.Visibility = Visibility.Hidden;
			// These are zero until layout has run, and the ring sizing below depends on them.
			double actualHeight = CanvasOut.ActualHeight;
			double actualWidth = CanvasOut.ActualWidth;
			double strokeThickness = 35.0;
			double circumference;
			if (actualHeight > actualWidth)
			{
				// The smaller side sets a square ring; the ellipse's stroke lies inside its
				// bounds, so the stroke's centreline diameter is that side minus the thickness.
				circumference = Math.PI * (actualWidth - strokeThickness);
				RingCanvas.Width = actualWidth;
				RingEllipse.Width = actualWidth;
				RingEllipse.Height = actualWidth;
				RingCanvas.Width = actualWidth;
				RingCanvas.Height = actualWidth;
				CircularBorder.Width = actualWidth;
				CircularBorder.Height = actualWidth;
				CanvasOut.VerticalAlignment = VerticalAlignment.Center;
			}
			else
			{
				circumference = Math.PI * (actualHeight - strokeThickness);
				RingCanvas.Width = actualHeight;
				RingEllipse.Width = actualHeight;
				RingEllipse.Height = actualHeight;
				RingCanvas.Width = actualHeight;
				RingCanvas.Height = actualHeight;
				CircularBorder.Width = actualHeight;
				CircularBorder.Height = actualHeight;
			}
			double fillLength = circumference * 0.9;
			double remainingLength = circumference - fillLength;
			RingEllipse.StrokeDashArray = new DoubleCollection
			{
				Math.Floor(fillLength / strokeThickness),
				Math.Floor(remainingLength / strokeThickness)
			};
			RingEllipse.StrokeThickness = strokeThickness;
		}
		else
		{
			CanvasOut.Visibility = Visibility.Hidden;
			RectangeleGrid.Visibility = Visibility.Visible;
		}
	}
}
