/*
 * Drives the signature acquisition control through each system it supports, hosted in a real
 * WinForms window. HostForm claims a synchronization context, docks the control and records the
 * DoneAcquiring event. Each test writes a settings file with SignatureDeviceTools.CopyConfigFile,
 * initializes the control from it, starts acquisition, feeds pen strokes as mouse events, then
 * checks validity and the rendered image. The order is fixed: Show, InitializeSignatureSystem,
 * StartAcquisition, read the signature, then cancel or shut down. Tests sit in the WinForms
 * collection so they run one at a time there.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using selbeVio.SignatureAcquisition;
using selbeVio.SignatureAcquisition.Common;
using Xunit;

namespace selbeVio.Tests.SignatureAcquisition
{
    /// <summary>A form of its own, as the client's signature form is, holding the control.</summary>
    internal class HostForm : Form
    {
        internal readonly AcquisitionControl Control = new AcquisitionControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Null until SignatureSystem_DoneAcquiring fires. Tests either read it right after
        /// StartAcquisition or wait for it with Pump.
        /// </summary>
        internal DoneAcquiringEventArgs Done;

        internal HostForm()
        {
            MonoWinForms.ClaimSynchronizationContext();
            Size = new Size(400, 140);
            Controls.Add(Control);
            Control.SignatureSystem_DoneAcquiring += (sender, e) => Done = e;
        }

        /// <summary>
        /// Processes messages in 10 ms steps until the condition holds or 500 steps (about five
        /// seconds) have passed. On timeout it returns without error, so the caller's next
        /// assertion reports the failure.
        /// </summary>
        internal static void Pump(Func<bool> until)
        {
            for (int i = 0; i < 500 && !until(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    [Collection("WinForms")]
    public class AcquisitionControlTests : IDisposable
    {
        /// <summary>
        /// Settings text for the pad tests. One test rewrites its model name to check display
        /// detection.
        /// </summary>
        internal const string TopazIni = "[Tablet]\nTabletType=0\nTabletComPort=1\nTabletModel=SigLite LCD 1x5\nLCDType=2\nLCDXSize=240\nLCDYSize=64\nLCDXStart=400\nLCDXStop=2400\nLCDYStart=350\nLCDYStop=950";
        /// <summary>
        /// A GUID-named folder per test instance. Dispose deletes it only if it exists, as some
        /// tests never write into it.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "sigacq-" + Guid.NewGuid().ToString("N"));
        private readonly string mSettings;

        public AcquisitionControlTests()
        {
            mSettings = Path.Combine(mFolder, "TabletSettings.xml");
        }

        public void Dispose()
        {
            if (Directory.Exists(mFolder))
                Directory.Delete(mFolder, true);
        }

        /// <summary>Pen strokes on a pad stand-in, sent to it as the mouse events of a user drawing.</summary>
        internal static void DrawStroke(Control pad, params Point[] points)
        {
            // A down at the first point, a move for each later point and an up at the last. A
            // one-point stroke therefore sends a down and an up at the same spot.
            Send(pad, "OnMouseDown", points[0]);
            foreach (Point p in points.Skip(1))
                Send(pad, "OnMouseMove", p);
            Send(pad, "OnMouseUp", points.Last());
        }

        private static void Send(Control pad, string method, Point p)
        {
            // The protected OnMouse handlers are invoked by reflection, which raises the control's
            // mouse events as user input would, without a real cursor. Every event uses the left
            // button with one click.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pad, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
        }

        /// <summary>
        /// Returns the bounding box of every pixel below half brightness, with right and bottom
        /// exclusive, or Rectangle.Empty when there is no dark pixel. For example, dark pixels only
        /// at (3,4) and (5,6) give left 3, top 4, width 3, height 3.
        /// </summary>
        internal static Rectangle InkBounds(Bitmap image)
        {
            // left and top start past the image and right and bottom at -1, so the first dark
            // pixel sets all four; right still at -1 means no ink.
            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        left = Math.Min(left, x); top = Math.Min(top, y);
                        right = Math.Max(right, x); bottom = Math.Max(bottom, y);
                    }
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        [Fact]
        public void TopazPadCapturesTheStrokesDrawnOnIt()
        {
            SignatureDeviceTools.CopyConfigFile(3, TopazIni, mSettings);
            using (var form = new HostForm())
            {
                form.Show();
                form.Control.ShowSignatureArea = true;
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.True(form.Control.SignatureSystemInitialized);
                Assert.True(form.Control.DisplaySupport);

                form.Control.ShowText(new DisplayParameters(DisplayParameters.DisplayDestination.InkPadLcd, DisplayParameters.DisplayMode.Clear, 0, 0, "Lease - Witness (2)"));
                // Only the top 15 rows of the 240-pixel-wide LCD image are scanned; the text just
                // written must leave ink there.
                Assert.NotEqual(Rectangle.Empty, InkBounds(form.Control.SigPlus.Lcd.Clone(new Rectangle(0, 0, 240, 15), PixelFormat.Format24bppRgb)));

                form.Control.StartAcquisition();
                // For this pad Done is set by the time StartAcquisition returns, so no pumping is
                // needed. The signature stays invalid until strokes arrive.
                Assert.True(form.Done.Success);
                Assert.False(form.Control.IsSignatureValid());

                // Two strokes go through the SigPlus control's mouse handlers; they must make the
                // signature valid and produce non-empty SignatureData.
                DrawStroke(form.Control.SigPlus, new Point(20, 30), new Point(60, 10), new Point(100, 40));
                DrawStroke(form.Control.SigPlus, new Point(120, 20), new Point(160, 25));
                Assert.True(form.Control.IsSignatureValid());
                Assert.False(string.IsNullOrEmpty(form.Control.SignatureData));

                using (Bitmap image = form.Control.GetSignatureImage(new Rectangle(0, 0, 300, 100), 1200))
                {
                    // The image keeps the requested 300 x 100 size, and its ink must span more
                    // than 250 across or 80 down, so the strokes are scaled to fill the area.
                    Assert.Equal(new Size(300, 100), image.Size);
                    Rectangle ink = InkBounds(image);
                    Assert.True(ink.Width > 250 || ink.Height > 80, "the signature fills the area: " + ink);
                }

                // Cancelling drops the captured strokes, so validity falls back to false.
                form.Control.CancelAcquisition();
                Assert.False(form.Control.IsSignatureValid());

                // ShutdowmSignatureSystem must reset SignatureSystemInitialized before the form
                // closes.
                form.Control.ShutdowmSignatureSystem();
                Assert.False(form.Control.SignatureSystemInitialized);
                form.Close();
            }
        }

        [Fact]
        public void TopazPadWhoseModelBeginsWithLcdHasADisplay()
        {
            // Only the model name changes, to one that starts with "LCD"; display support must
            // still be detected.
            SignatureDeviceTools.CopyConfigFile(3, TopazIni.Replace("SigLite LCD", "LCD"), mSettings);
            using (var form = new HostForm())
            {
                form.Show();
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.True(form.Control.DisplaySupport);
            }
        }

        [Fact]
        public void MissingSettingsLeaveThePadDownAndTheFormCloses()
        {
            using (var form = new HostForm())
            {
                form.Show();
                // No file exists at mSettings here, so initialization must fail without throwing,
                // and the form must still close.
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.False(form.Control.SignatureSystemInitialized);
                form.Close();
            }
        }

        [Fact]
        public void SimulatedTabletSignsWithoutPadOrSettings()
        {
            using (var form = new HostForm())
            {
                form.Show();
                // SimulateTablet is set before initializing. With it the control reports
                // SystemType.Topaz without any settings file and gives a valid, inked signature
                // without strokes.
                form.Control.SimulateTablet = true;
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.Equal(SystemType.Topaz, form.Control.SignatureSystemType);

                form.Control.StartAcquisition();
                Assert.True(form.Done.Success);
                Assert.True(form.Control.IsSignatureValid());
                using (Bitmap image = form.Control.GetSignatureImage(new Rectangle(0, 0, 200, 60), 800))
                    Assert.NotEqual(Rectangle.Empty, InkBounds(image));
            }
        }

        [Fact]
        public void TopazTabletCapturesTheStrokesDrawnOnTheGemView()
        {
            // The settings name the TopazTablet system; strokes then go to SigPlusGemView instead
            // of SigPlus.
            SignatureDeviceTools.CopyConfigFile(7, "SystemType=TopazTablet", mSettings);
            using (var form = new HostForm())
            {
                form.Show();
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.Equal(SystemType.TopazTablet, form.Control.SignatureSystemType);
                form.Control.StartAcquisition();
                Assert.False(form.Control.IsSignatureValid());

                DrawStroke(form.Control.SigPlusGemView, new Point(10, 10), new Point(50, 40), new Point(90, 12));
                Assert.True(form.Control.IsSignatureValid());
                using (Bitmap image = form.Control.GetSignatureImage(new Rectangle(0, 0, 200, 80), 800))
                    Assert.NotEqual(Rectangle.Empty, InkBounds(image));
            }
        }

        internal static int FreePort()
        {
            // Binding port 0 on loopback lets the OS choose an unused port, which is read and then
            // released for the service to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VerifastPadAnswersThroughTheService(bool receipt)
        {
            // The control and the service read the same settings file, so both use this host and
            // port.
            SignatureDeviceTools.CopyConfigFile(9, "SystemType=Verifast\nHostName=127.0.0.1\nPort=" + FreePort(), mSettings);
            string image = Path.Combine(mFolder, "signature.png");
            // A 400 x 200 white image with black 20-pixel squares at 100..120 x 80..100 and
            // 280..300 x 100..120. The service is given its path as the signature to return.
            using (var drawn = new Bitmap(400, 200))
            {
                using (Graphics g = Graphics.FromImage(drawn))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 100, 80, 20, 20);
                    g.FillRectangle(Brushes.Black, 280, 100, 20, 20);
                }
                drawn.Save(image, ImageFormat.Png);
            }
            // The listener is stopped in finally so a failed assertion does not leave the port
            // bound.
            TcpListener service = VerifastService.Program.Start(mSettings, image);
            try
            {
                using (var form = new HostForm())
                {
                    form.Show();
                    form.Control.InitializeSignatureSystem(mSettings);
                    Assert.True(form.Control.SignatureSystemInitialized);
                    Assert.False(form.Control.IsSignatureValid());

                    // One case passes receipt lines and the other passes null; both must finish.
                    // Done arrives later here, so messages are pumped until it is set.
                    form.Control.StartAcquisition(receipt ? new[] { "Receipt", "Total 12.00" } : null);
                    HostForm.Pump(() => form.Done != null);
                    Assert.True(form.Done.Success, form.Done.ErrorMessage);
                    Assert.True(form.Control.IsSignatureValid());

                    using (Bitmap signature = form.Control.GetSignatureImage(new Rectangle(0, 0, 400, 400), 800))
                    {
                        // The ink spans 100..300 across and 80..120 down, 200 x 40. Fitted into
                        // 400 x 400 at the same aspect ratio it becomes 400 x 80, twice the size.
                        // The left square lands at 0..40 both ways and the right one at 360..400
                        // across, 40..80 down, which the sample points below check.
                        Assert.Equal(new Size(400, 80), signature.Size);
                        // Cropped to the two squares and enlarged: the edges between them stay white.
                        Assert.Equal(Color.Black.ToArgb(), signature.GetPixel(4, 4).ToArgb());
                        Assert.All(new[] { new Point(200, 0), new Point(200, 79), new Point(0, 60), new Point(399, 16) }, p => Assert.Equal(Color.White.ToArgb(), signature.GetPixel(p.X, p.Y).ToArgb()));
                    }
                }
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void VerifastPadNotListeningLeavesTheSystemDown()
        {
            // The port is free but no service is started, so connecting fails and the system stays
            // uninitialized; the form is never shown.
            SignatureDeviceTools.CopyConfigFile(9, "SystemType=Verifast\nHostName=127.0.0.1\nPort=" + FreePort(), mSettings);
            using (var form = new HostForm())
            {
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.False(form.Control.SignatureSystemInitialized);
            }
        }

        /// <summary>
        /// A pad model line selects Topaz, the name Verifast selects Verifast, and the number 5
        /// selects TopazTablet. SimulateTablet spares each case any hardware.
        /// </summary>
        [Theory]
        [InlineData("TabletModel=SigLite 1x5", SystemType.Topaz)]
        [InlineData("SystemType=Verifast", SystemType.Verifast)]
        [InlineData("SystemType=5", SystemType.TopazTablet)]
        public void SettingsFilePicksTheSystem(string ini, SystemType expected)
        {
            SignatureDeviceTools.CopyConfigFile(1, ini, mSettings);
            using (var form = new HostForm())
            {
                form.Show();
                form.Control.SimulateTablet = true;
                form.Control.InitializeSignatureSystem(mSettings);
                Assert.Equal(expected, form.Control.SignatureSystemType);
                // Exactly one of the three signature surfaces is visible: the one belonging to the
                // chosen system.
                Assert.Equal(expected == SystemType.Topaz, form.Control.SigPlus.Visible);
                Assert.Equal(expected == SystemType.TopazTablet, form.Control.SigPlusGemView.Visible);
                Assert.Equal(expected == SystemType.Verifast, form.Control.SignaturePictureBox.Visible);
            }
        }
    }
}
