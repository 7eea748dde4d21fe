// Stand-in for a signature pad's writing surface (shared by the pad control stand-ins): mouse strokes
// drawn on the control while capture is on become the pad's ink, and the ink is shown on it.
using System.Drawing;
using System.Windows.Forms;

namespace Topaz
{
    public abstract class InkPadControl : Control
    {
        private bool mPenDown;

        private protected abstract SigInk Ink { get; }
        private protected abstract bool Capturing { get; }
        private protected abstract int InkPenWidth { get; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mPenDown = Capturing && e.Button == MouseButtons.Left;
            if (mPenDown)
                Ink.StartStroke(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mPenDown && Capturing)
            {
                Ink.AddPoint(e.Location);
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            mPenDown = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Bitmap ink = Ink.Render(Width, Height, InkPenWidth, false, 0, 0))
                e.Graphics.DrawImage(ink, 0, 0);
        }
    }
}
