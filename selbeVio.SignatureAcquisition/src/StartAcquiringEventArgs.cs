using System;

namespace selbeVio.SignatureAcquisition
{
	//StartAcquiringEventHandler passes this object to the event
	public class StartAcquiringEventArgs : EventArgs
	{
		/// <summary>
		/// Carries no data; the event itself marks that capture has started.
		/// </summary>
		public StartAcquiringEventArgs()
		{
		}
	}

	/// <summary>
	/// Event handler for signature capture started.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void StartAcquiringEventHandler(object sender, StartAcquiringEventArgs e);
}
