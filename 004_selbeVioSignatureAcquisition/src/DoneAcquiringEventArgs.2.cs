namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// Event handler for signature capture done.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DoneAcquiringEventHandler(object sender, DoneAcquiringEventArgs e);
}
