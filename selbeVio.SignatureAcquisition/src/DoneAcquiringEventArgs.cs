/*
 * Carries the outcome of a signature capture to DoneAcquiring handlers: a success flag plus an
 * error number and message, both kept as strings.
 */
using System;

namespace selbeVio.SignatureAcquisition
{

	public class DoneAcquiringEventArgs : EventArgs
	{
		/// <summary>
		/// Defaults to false, so the parameterless constructor reports failure.
		/// </summary>
		private bool mSuccess;
		/// <summary>
		/// Both error fields start empty rather than null; only the three-argument constructor can
		/// replace them with other values.
		/// </summary>
		private string mErrorNumber = string.Empty;
		private string mErrorMessage = string.Empty;

		public bool Success
		{
			get { return mSuccess; }
			set { mSuccess = value; }
		}

		public string ErrorNumber
		{
			get { return mErrorNumber; }
			set { mErrorNumber = value; }
		}

		public string ErrorMessage
		{
			get { return mErrorMessage; }
			set { mErrorMessage = value; }
		}

		public DoneAcquiringEventArgs()
		{
			ErrorNumber = string.Empty;
			ErrorMessage = string.Empty;
		}

		/// <summary>
		/// TopazTabletCaptureSystem uses this overload with true right after it starts capture.
		/// </summary>
		public DoneAcquiringEventArgs(bool acquisitionSuccessful)
		{
			Success = acquisitionSuccessful;
			ErrorNumber = string.Empty;
			ErrorMessage = string.Empty;
		}

		public DoneAcquiringEventArgs(bool acquisitionSuccessful, string acquisitionErrorNumber, string acquisitionErrorMessage)
		{
			Success = acquisitionSuccessful;
			ErrorNumber = acquisitionErrorNumber;
			ErrorMessage = acquisitionErrorMessage;
		}
	}

	/// <summary>
	/// Event handler for signature capture done.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void DoneAcquiringEventHandler(object sender, DoneAcquiringEventArgs e);
}
