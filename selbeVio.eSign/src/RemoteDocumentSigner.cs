namespace selbeVio.eSign
{
    /// <summary>
    /// A signer who signs remotely: the server sends the package to the email given in
    /// RemoteSignersForm.
    /// </summary>
    public class RemoteDocumentSigner
    {
        public RemoteDocumentSigner(string signerType)
        {
            SignerType = signerType;
        }

        public string SignerType { get; }

        public int SignerNumber { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }
    }
}
