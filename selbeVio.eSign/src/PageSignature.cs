using System;
using selbeVio.Common.FormLibrary;
using System.Drawing;
using selbeVio.SignatureAcquisition.Common;
namespace selbeVio.eSign
{
    /// <summary>
    /// Extends the <see cref="Signature"/> class by adding additional properties
    /// needed to define the signing status of the signature.
    /// </summary>
    public class PageSignature : Signature
    {
        public bool FreeFormArea { get; set; }
        
        internal string SignatureString;

        public DateTime SignedDate { get; set; }

        public SystemType SignatureSystemType { get; set; }

        public byte[] ImageBytes { get; set; }

        public SignedStatusEnum SignedStatus { get; set; }

        /// <summary>
        /// None and Signing count as still needing a signature, so an area left mid-signing is
        /// offered again.
        /// </summary>
        public bool NeedsSignature
        {
            get
            {
                switch (SignedStatus)
                {
                    case SignedStatusEnum.None:
                    case SignedStatusEnum.Signing:
                    case SignedStatusEnum.Unsigned:
                        return true;
                    case SignedStatusEnum.Signed:
                    case SignedStatusEnum.Skipped:
                    default:
                        return false;
                }
            }
        }
        
        /// <summary>
        /// Creates a string that can be used as annotation text.
        /// </summary>
        public string AnnotationText
        {
            // The free form label replaces the signer type and number, for example "Free Form"
            // instead of "Buyer (1)".
            get { return FreeFormArea ? "Free Form" : string.Format("{0} ({1})", SignerType, SignerNumber); }
        }


        public PageSignature(Rectangle area) 
            : base(area)
        {
        }

        public void UndoSignature()
        {
            // MinValue marks the area as having no signing date.
            SignedDate = DateTime.MinValue;
            SignatureString = string.Empty;
            SignedStatus = SignedStatusEnum.Unsigned;
            // Wipes the stored image bytes in place, leaving the array length unchanged. This
            // throws if ImageBytes was never set.
            Array.Clear(ImageBytes, 0, ImageBytes.Length);
        }

        /// <summary>
        /// Enum used to indicate the signing status for a given signature.
        /// </summary>
        public enum SignedStatusEnum
        {
            /// <summary>
            /// These numeric values may be persisted, so do not renumber them.
            /// </summary>
            None = 0,
            Signed = 1,
            Unsigned = 2,
            Skipped = 3,
            Signing = 4
        }
        
    }

    /// <summary>
    /// Contains the needed signing information regarding a remote signer appeared on a page
    /// </summary>
    public class PageRemoteSignature : RemoteDocumentSigner
    {
        /// <summary>
        /// The area to place signature
        /// </summary>
        public Rectangle Area { get; set; }

        public Signature.SignatureZoneSetting ZoneSetting { get; set; }

        public PageRemoteSignature(Rectangle area, string type) : base(type)
        {
            Area = area;
        }
    }
}
