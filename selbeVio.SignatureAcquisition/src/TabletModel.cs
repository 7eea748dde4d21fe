/*
 * A plain data record for a tablet model: id, model, description, LCD flag, image bytes,
 * sigPlusIni string and default flag.
 */
using System;

namespace selbeVio.SignatureAcquisition
{
    public class TabletModel
    {
        public int id { get; set; }
        public string model { get; set; }
        public string description { get; set; }
        public Boolean isLcd { get; set; }
        public Byte[] image { get; set; }
        public String sigPlusIni { get; set; }
        public Boolean isDefault { get; set; }
    }
}
