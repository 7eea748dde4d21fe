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
}
