namespace selbeVio.eSign
{
    /// <summary>
    /// A signer type of the form set with how many of its signers sign in person and remotely;
    /// SelectFormSetForm's grid edits the counts.
    /// </summary>
    public class DocumentSigner
    {
        public DocumentSigner(string signerType)
        {
            SignerType = signerType;
        }

        public string SignerType { get; set; }

        public int SignerCount { get; set; } = 1;

        public int RemoteSignerCount { get; set; }
    }
}
