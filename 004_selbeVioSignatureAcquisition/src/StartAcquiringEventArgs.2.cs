namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// Event handler for signature capture started.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void StartAcquiringEventHandler(object sender, StartAcquiringEventArgs e);
}
