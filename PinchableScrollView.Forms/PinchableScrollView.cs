/*
 * A ScrollView that relays pinch gestures as PinchChanged events; callers invoke the started,
 * continued and ended methods, and each one raises the event with a scale and a gesture status.
 */
using Xamarin.Forms;

namespace PinchableScrollView.Forms
{
	public class PinchableScrollView : ScrollView
	{
		public event PinchedEventHandler PinchChanged;

		public delegate void PinchedEventHandler(object sender, PinchedEventArgs e);

		public void OnPinchStarted()
		{
			// Started always reports a scale of 1 because no scale is passed in yet.
			PinchChanged?.Invoke(this, new PinchedEventArgs(1, GestureStatus.Started));
		}

		public void OnPinchContinued(float scale)
		{
			PinchChanged?.Invoke(this, new PinchedEventArgs(scale, GestureStatus.Running));
		}

		public void OnPinchEnded(float scale)
		{
			PinchChanged?.Invoke(this, new PinchedEventArgs(scale, GestureStatus.Completed));
		}
	}

	public class PinchedEventArgs
	{
		public double Scale { get; }
		public GestureStatus Status { get; }

		/// <summary>
		/// Float scales from the pinch methods widen to double here.
		/// </summary>
		public PinchedEventArgs(double scale, GestureStatus status)
		{
			Status = status;
			Scale = scale;
		}
	}
}
