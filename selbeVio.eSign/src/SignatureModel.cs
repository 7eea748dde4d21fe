/*
 * Holds one signature zone on a page: its area, signed status and optional date, signer number and
 * name, captured image and biometrics text, and display options such as the date stamp and zone
 * setting.
 */
using selbeVio.Common.FormLibrary;
using System;
using System.Drawing;

namespace selbeVio.eSign
{
    public class SignatureModel
    {
        public int id { get; set; }
        public PageSignature.SignedStatusEnum status { get; set; }
        /// <summary>
        /// signedDate and systemType are nullable, so an unsigned zone can leave them null.
        /// </summary>
        public DateTime? signedDate { get; set; }
        public selbeVio.SignatureAcquisition.Common.SystemType? systemType { get; set; }
        public Rectangle area { get; set; }
        public byte[] image { get; set; }
        public string biometrics { get; set; }
        public string type { get; set; }
        public int signerNumber { get; set; }
        public bool showDateStamp { get; set; }
        public Signature.SignatureZoneSetting zoneSetting { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
    }
}
