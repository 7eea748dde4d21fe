// Stand-in for the tablet display capture library (TopazTabletCapture): SigPlusControlGV is a plain
// Control that takes mouse strokes drawn on it as ink while SigCapture is on, kept in its SigPlusRCW;
// GemViewDeviceAccess reports the tablet display as present, showing this machine's screen.
using System.Drawing;
using System.Windows.Forms;
using SIGPLUSLib;

namespace TopazTabletCapture
{
    public class SigPlusControlGV : Topaz.InkPadControl
    {
        private readonly SigPlusClass mSigPlus = new SigPlusClass();

        private protected override Topaz.SigInk Ink => mSigPlus.Ink;
        private protected override bool Capturing => SigCapture;
        private protected override int InkPenWidth => 2;

        public SigPlus SigPlusRCW => mSigPlus;
        public bool SigCapture { get; set; }
        public string SigString { get => mSigPlus.SigString; set { mSigPlus.SigString = value; Invalidate(); } }

        public void Clear()
        {
            mSigPlus.ClearTablet();
            Invalidate();
        }
    }

    public class GemViewDeviceAccess
    {
        public bool Present => true;
        public string ProductModelInfo => "GemView tablet display (stand-in)";
        public Rectangle DisplayWorkingArea => Screen.PrimaryScreen.WorkingArea;
    }
}
