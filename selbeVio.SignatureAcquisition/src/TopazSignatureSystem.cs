/*
 * Drives a SigPlus signature pad through the parent control's SigPlus object: it reads device
 * settings from an XML-backed DataSet, pushes them into the control, activates the tablet, manages
 * an optional LCD and renders captured strokes as a bitmap. Settings flow from the first row of
 * the 'Tablet' table into a private nullable model built by GetSigPlusSettingsModel, and
 * SetTabletSettings copies only the populated values onto the control. InitializeSignatureSystem
 * must run first, because SignatureSystemInitialized and DisplaySupport, set during it, gate
 * acquisition, cancellation, drawing and shutdown. ConfigureSignatureSystem is a separate path: it
 * probes a list of tablet type and port pairs and saves the first pair that activates back to the
 * XML file. A simulation flag skips hardware state changes and supplies canned signature data
 * instead of strokes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Data;
using System.Web.Script.Serialization;
using SIGPLUSLib;
using selbeVio.Common.ClientTools;
using selbeVio.SignatureAcquisition.Common;

namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// Every hardware call goes through Parent.SigPlus, so this class holds no device handle of its
    /// own; only the flags below record what has been set up.
    /// </summary>
    public class TopazSignatureSystem : ISignatureSystem
    {
        /// <summary>
        /// Set by InitializeSignatureSystem. When true, SetTabletState leaves the hardware alone
        /// and StartAcquisition loads canned signature data.
        /// </summary>
        private bool mSimulateTablet;
        /// <summary>
        /// Both events are raised back to back by StartAcquisition, with DoneAcquiring carrying
        /// true, so subscribers see the start and the end of acquisition in one call.
        /// </summary>
        public event StartAcquiringEventHandler StartAcquiring;
        public event DoneAcquiringEventHandler DoneAcquiring;

        /// <summary>
        /// Supplies both the SigPlus control used for every device operation and the WriteToLog
        /// method used for all logging here.
        /// </summary>
        public AcquisitionControl Parent { get; }
        public LogFile Log { get; set; }
        /// <summary>
        /// These two flags are read only inside InitializeTablet while the display is being set up,
        /// so changing them later has no effect until the next initialization.
        /// </summary>
        public bool ShowLogo { get; set; }
        public bool ShowSignatureArea { get; set; }
        /// <summary>
        /// StartAcquisition, CancelAcquisition and ShutDownSignatureSystem do nothing while this is
        /// false, and ShowImage and ShowText additionally require DisplaySupport.
        /// </summary>
        public bool SignatureSystemInitialized { get; private set; }
        /// <summary>
        /// Turned on only by SetTabletSettings when the model name contains "lcd"; cleared by
        /// LoadSigPlus, FakeInitializeTablet and ShutDownSignatureSystem.
        /// </summary>
        public bool DisplaySupport { get; private set; }
        public bool IsTabletPC { get; private set; }

        public string SignatureData
        {
            // Reads the signature straight from the live control, so it reflects whatever strokes
            // or simulated data it currently holds.
            get => Parent.SigPlus.SigString;
            set
            {
                // Null, empty or whitespace values are ignored rather than clearing the control,
                // so the previous signature stays; CancelAcquisition is the way to clear it.
                if(!string.IsNullOrWhiteSpace(value))
                {
                    Parent.SigPlus.SigString = value;
                }
            }
        }

        public SystemType SignatureSystemType => SystemType.Topaz;

        /// <summary>
        /// Construction only stores the parent; no device work happens until
        /// InitializeSignatureSystem or ConfigureSignatureSystem is called.
        /// </summary>
        internal TopazSignatureSystem(AcquisitionControl parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The real path disposes the deviceSettings DataSet once its values are loaded, so callers
        /// must not reuse it after this call.
        /// </summary>
        public void InitializeSignatureSystem(DataSet deviceSettings, bool simulateTablet = false)
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter InitializeSignatureSystem()");

            mSimulateTablet = simulateTablet;

            // Only the real path touches the hardware; the fake path just marks the system
            // initialized with no display.
            if (!simulateTablet)
            {
                InitializeTablet(deviceSettings);
            }
            else
            {
                FakeInitializeTablet();
            }

            // Read from the control after either path, so in simulation it reflects whatever
            // TabletType the control already held, since no settings were applied.
            IsTabletPC = Parent.SigPlus.TabletType == 4;
            Parent.WriteToLog((int)LogLevel.Diagnostic, $"SigPlus initialized: {SignatureSystemInitialized}");
            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit InitializeSignatureSystem()");
        }

        /// <summary>
        /// Parsing the settings and seeding the first candidate happen outside the try, so a
        /// missing Tablet table, an empty table, or a missing TabletType or TabletComPort value
        /// throws to the caller instead of returning false.
        /// </summary>
        public bool ConfigureSignatureSystem(string deviceSettingsPath)
        {
            const int TABLET_TYPE_COLUMN = 0;
            const int COM_PORT_COLUMN = 1;
            bool tabletFound = false;

            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter ConfigureSignatureSystem()");
            
            DataSet ds = new DataSet();
            ds.ReadXml(deviceSettingsPath);
            SigPlusSettingsModel settingsModel = GetSigPlusSettingsModel(ds);
            
            /* List of tablets and corresponsing COM ports we want to scan
                * tablet type, com port
                */
            short[,] TabletOptions =
            {
                {0, 0}, {6, 1}, {2, 1}, {0, 1}, {0, 2}, {0, 3}, {0, 4}, {4, 1}
            };
            
            //  Seed with port specified in signature device properties
            TabletOptions[0, TABLET_TYPE_COLUMN] = settingsModel.TabletType.Value;
            // The placeholder first pair is overwritten with the saved type and port so the saved
            // setting is tried first; if it equals a later pair, that pair is simply probed a
            // second time.
            TabletOptions[0, COM_PORT_COLUMN] = settingsModel.TabletComPort.Value;

			/* Try all the ports in our list above and configure the first that comes back. */

			try
            {
                // The tablet is turned off with message boxes suppressed before probing, so each
                // candidate's activation is read starting from an inactive state.
                Parent.WriteToLog((int)LogLevel.Diagnostic, "Disabling tablet.");
                Parent.SigPlus.DisableMessageBoxes(1);
                Parent.SigPlus.TabletState = 0;
                Parent.SigPlus.SetMultiUsbEnable(true);

                // GetUpperBound(0) is 7 for this array, so up to eight type and port pairs are
                // tried in order, stopping at the first that activates.
                for (int x = 0; x <= TabletOptions.GetUpperBound(0); x++)
                {
                    Parent.WriteToLog((int)LogLevel.Diagnostic, $"Trying tablet type: {TabletOptions[x, TABLET_TYPE_COLUMN]} on port {TabletOptions[x, COM_PORT_COLUMN]}");

                    settingsModel.TabletType = TabletOptions[x, TABLET_TYPE_COLUMN];
                    settingsModel.TabletComPort = TabletOptions[x, COM_PORT_COLUMN];

                    // Reapplies every populated setting with the candidate type and port; because
                    // SetTabletSettings never clears DisplaySupport, a model name containing "lcd"
                    // turns it on during probing.
                    SetTabletSettings(settingsModel);
                    Parent.SigPlus.TabletComTest = true;
                    Parent.SigPlus.DisableMessageBoxes(1);
                    Parent.SigPlus.TabletState = 1;

                    // Activation is confirmed by reading TabletState back after requesting 1; a
                    // candidate counts as found only if the control still reports 1.
                    if (Parent.SigPlus.TabletState == 1)
                    {
                        Parent.WriteToLog((int)LogLevel.Diagnostic, "Found tablet");

                        /* Write settings to the device settings XML */
                        ds.Tables["Tablet"].Rows[0]["TabletType"] = settingsModel.TabletType.Value;
                        ds.Tables["Tablet"].Rows[0]["TabletComPort"] = settingsModel.TabletComPort.Value;
                        // Only the successful pair is written back, overwriting the XML file in
                        // place so later initializations load it.
                        ds.WriteXml(deviceSettingsPath);

                        tabletFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during probing is logged and the method returns false, because
                // tabletFound is set only after the file write succeeds.
                Parent.WriteToLog((int)LogLevel.Error, $"Exception in ConfigureSignatureSystem(): {ex}");
            }
            finally
            {
                // Runs whether or not a tablet was found, leaving it inactive with com testing and
                // multi-USB off; InitializeSignatureSystem must still be called before acquiring.
                Parent.SigPlus.TabletComTest = false;
                Parent.SigPlus.TabletState = 0;
                Parent.SigPlus.SetMultiUsbEnable(false);
            }

            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit ConfigureSignatureSystem()");

            return tabletFound;
        }

        /// <summary>
        /// The display text is not used; this overload behaves exactly like the parameterless one.
        /// </summary>
        public void StartAcquisition(string[] displayText)
        {
            StartAcquisition();
        }

        public void StartAcquisition()
        {
            // Without a successful initialization the call does nothing and no events are raised.
            if(SignatureSystemInitialized)
            {
                Parent.WriteToLog((int)LogLevel.FullDebug, "Enter StartAcquisition()");
                ClearTablet();
                Parent.SigPlus.EncryptionMode = 0;
                // In simulation SetTabletState skips the hardware, and the canned data assigned
                // next stands in for real strokes.
                SetTabletState(1);

                if (mSimulateTablet)
                {
                    this.SignatureData = selbeVio.SignatureAcquisition.SignatureData.SimulatedSignatureData;
                }

                // DoneAcquiring follows StartAcquiring immediately with a true result; nothing
                // here waits for the signer to finish.
                StartAcquiring?.Invoke(this, new StartAcquiringEventArgs());
                DoneAcquiring?.Invoke(this, new DoneAcquiringEventArgs(true));
                Parent.WriteToLog((int)LogLevel.FullDebug, "Exit StartAcquisition()");
            }
        }

        /// <summary>
        /// Clears captured points and, with an LCD, redraws the empty signature box; the tablet
        /// state is left as it was.
        /// </summary>
        public void CancelAcquisition()
        {
            if (SignatureSystemInitialized)
            {
                ClearTablet();
            }
        }

        public bool IsSignatureValid()
        {
            // Any captured point counts as a valid signature; no minimum number of points or size
            // is checked.
            if (Parent.SigPlus.NumberOfTabletPoints() > 0)
            {
                return true;
            }

            return false;
        }

        public void CreateSignatureArea()
        {
            const int LCD_WINDOW_TEXT_HEIGHT = 16;

            // GetLCDSize packs both dimensions: the upper 16 bits are used as the height and the
            // lower 16 as the width, so a value of 0x004000F0 gives height 64 and width 240.
            short lcdYsize = Convert.ToInt16(Parent.SigPlus.GetLCDSize() >> 16);
            short lcdXsize = Convert.ToInt16(Parent.SigPlus.GetLCDSize() & 0xffff);
            // The top 16 rows are left for text, so a 240 by 64 LCD yields a 240 by 48 box, which
            // ShowImage then places at y = 16.
            int imgHeight = lcdYsize - LCD_WINDOW_TEXT_HEIGHT;

            using (Bitmap map = new Bitmap(lcdXsize, imgHeight))
            {
                using (var g = Graphics.FromImage(map))
                {
                    g.Clear(Color.White);
                    // The border uses width minus one and height minus one so its right and bottom
                    // edges fall inside the bitmap.
                    g.DrawRectangle(Pens.Black, 0, 0, lcdXsize - 1, imgHeight - 1);
                    // These two short lines cross to draw a small X just inside the bottom-left
                    // corner of the box.
                    g.DrawLine(Pens.Black, 1, imgHeight - 2, 9, imgHeight - 10);
                    g.DrawLine(Pens.Black, 1, imgHeight - 10, 10, imgHeight - 1);

                    // Goes to both destinations below the text band; when the system is not
                    // initialized or has no display, ShowImage does nothing and the bitmap is just
                    // disposed.
                    ShowImage(new DisplayParameters(DisplayParameters.DisplayDestination.Both, DisplayParameters.DisplayMode.WriteOnto, 0, LCD_WINDOW_TEXT_HEIGHT, map));
                }
            }
        }

        /// <summary>
        /// Throws only when the system is initialized with a display but no image is given; in
        /// every other state the call returns without drawing.
        /// </summary>
        public void ShowImage(DisplayParameters @params)
        {
            if(SignatureSystemInitialized && DisplaySupport)
            {
                if (@params.Image != null)
                {
                    // Width and height are cast to short for the control, so images must stay
                    // below 32768 pixels on each side.
                    Parent.SigPlus.LCDWriteBitmap((short)@params.Destination, (short)@params.Mode, @params.XPos, @params.YPos, (short)@params.Image.Width, (short)@params.Image.Height, @params.Image.GetHbitmap().ToInt32());
                }
                else
                {
                    throw new Exception("Image not specified");
                }
            }
        }

        public void ShowText(DisplayParameters @params)
        {
            // Pixel width limit for one line of text; the truncation below measures captions
            // against it.
            short SCREEN_WIDTH = 240;
            short height = 0;
            short width = 0;

            if (SignatureSystemInitialized && DisplaySupport)
            {
                string caption = @params.Text;
                // The font is set before any measuring so the sizes returned below match what will
                // be drawn.
                Parent.SigPlus.LCDSetFont(8, 0, 0, 0, 0, 0, "MS Sans Serif");

                // The low 16 bits of the packed string size, taken with modulo 65536, are used as
                // the text width in pixels.
                if (Parent.SigPlus.GetLCDStringSize(caption) % 65536 > SCREEN_WIDTH)
                {
                    // Characters are dropped from the end until the caption measures at most 227
                    // pixels, leaving 13 pixels for the appended "..."; a caption measuring 300
                    // wide is shortened this way, while one of 240 or less is left whole.
                    while (Parent.SigPlus.GetLCDStringSize(caption) % 65536 > SCREEN_WIDTH - 13)
                    {
                        caption = caption.Remove(caption.Length - 1, 1);
                    }
                    caption = caption + "...";
                }

                var str_size = Parent.SigPlus.GetLCDStringSize(caption);
                // Width comes from the low 16 bits of the final caption's packed size, after any
                // truncation.
                width = Convert.ToInt16(str_size % 65536);
                height = Convert.ToInt16(str_size / 65_636.0);
                // The area the text will occupy is refreshed before the string is written into it
                // at the same position and size.
                Parent.SigPlus.LCDRefresh((short)@params.Mode, @params.XPos, @params.YPos, width, height);
                Parent.SigPlus.LCDWriteString((short)@params.Destination, (short)@params.Mode, @params.XPos, @params.YPos, width, height, 0, caption);
                // Capture mode is left at 2, the value InitializeTablet and
                // ShutDownSignatureSystem also use when a display is present.
                Parent.SigPlus.LCDCaptureMode = 2;
            }
        }

        /// <summary>
        /// Renders the current strokes into a new Bitmap the size of area using a second, throwaway
        /// SigPlus instance, so the live control's justify, size and pen settings are not touched.
        /// </summary>
        public Bitmap GetSignatureImage(System.Drawing.Rectangle area, int pagePixelWidth)
        {
            short enc;
            short penWidth = 0;
            Bitmap rtnValue = null;
            var pSigPlus = new SigPlusClass();

            // Pen width scales with page width over area width, times 4, truncated: a 2000-pixel
            // page over a 1000-pixel area gives 8, while a 200-pixel page gives 0.8, which
            // truncates to 0 and falls back to 2.
            penWidth = (short)(4 * ((double)pagePixelWidth / area.Width));
            if (penWidth == 0)
                penWidth = 2;
            
            // An encryption mode of 1 on the live control is switched to 0 before its SigString is
            // copied, and the saved mode is written back after rendering.
            enc = Parent.SigPlus.EncryptionMode;
            if (enc == 1)
                Parent.SigPlus.EncryptionMode = 0;

            pSigPlus.InitSigPlus();
            // The helper receives a copy of the live strokes and the target size before
            // BitMapBufferWrite renders them into its own buffer.
            pSigPlus.SigString = Parent.SigPlus.SigString;
            pSigPlus.JustifyMode = 4;
            pSigPlus.ImageXSize = (short)area.Width;
            pSigPlus.ImageYSize = (short)area.Height;
            pSigPlus.ImagePenWidth = penWidth;
            pSigPlus.ImageFileFormat = 0;
            pSigPlus.BitMapBufferWrite();

            try
            {
                // The decoded image is copied into a new Bitmap because an image from
                // Image.FromStream depends on its stream staying open; the copy outlives the
                // disposed stream.
                using (MemoryStream imageStream = new MemoryStream((byte[])pSigPlus.GetBitmapBufferBytes()))
                {
                    using (Image decoded = Image.FromStream(imageStream))
                        rtnValue = new Bitmap(decoded);
                    imageStream.Close();
                }
            }
            finally
            {
                // The helper's buffer and points are released even when decoding throws.
                pSigPlus.BitMapBufferClose();
                pSigPlus.ClearTablet();
            }

            Parent.SigPlus.EncryptionMode = enc;

            return rtnValue;
        }

        /// <summary>
        /// With a display, resets the LCD by refreshing the whole screen and clearing its LCD and
        /// signature windows; without one, it only changes the capture mode. Both paths then widen
        /// the signature window to the full logical tablet and deactivate the tablet.
        /// </summary>
        public void ShutDownSignatureSystem()
        {
            if (SignatureSystemInitialized)
            {
                Parent.WriteToLog((int)LogLevel.FullDebug, "Enter ShutDownSignatureSystem()");

                if (DisplaySupport)
                {
                    short imgHeight;
                    short imgWidth;

                    /* Reset the LCD */
                    Parent.SigPlus.LCDCaptureMode = 2;
                    imgHeight = (short)(Parent.SigPlus.GetLCDSize() >> 16);
                    imgWidth = (short)(Parent.SigPlus.GetLCDSize() & 0xffff);

                    Parent.SigPlus.LCDRefresh(2, 0, 0, imgWidth, imgHeight);
                    Parent.SigPlus.LCDSetWindow(0, 0, 0, 0);
                    Parent.SigPlus.SetSigWindow(1, 0, 0, 0, 0);
                }
                else
                {
                    Parent.SigPlus.LCDCaptureMode = 1;
                }

                /* Set logical scaler to the entire tablet */
                Parent.SigPlus.SetSigWindow(1, 0, 0, Parent.SigPlus.TabletLogicalXSize, Parent.SigPlus.TabletLogicalYSize);

                /* Deactivate the tablet */
                SetTabletState(0);
                // Clearing both flags turns later acquisition and display calls into no-ops until
                // InitializeSignatureSystem runs again.
                SignatureSystemInitialized = false;
                DisplaySupport = false;
                Parent.WriteToLog((int)LogLevel.FullDebug, "Exit ShutDownSignatureSystem()");
            }
        }

        /// <summary>
        /// Builds a label such as "X - COM 1" for model X, type "0" and port "1"; non-serial types
        /// leave the port out, giving "X - USB " for type "2", and a missing file gives "Unknown -
        /// ".
        /// </summary>
        public string GetDescription(string deviceSettingsPath)
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter GetDescription()");

            var tabletType = string.Empty;
            var modelNumber = "Unknown";
            var comPort = string.Empty;
            var connection = string.Empty;
            DataTable tbl = null;
            DataSet tblSettings = new DataSet();
            
            // Only a missing file is tolerated; an unreadable file, or a Tablet table with no
            // rows, throws to the caller because there is a finally here but no catch.
            if(File.Exists(deviceSettingsPath))
            {
                try
                {
                    tblSettings = new DataSet();
                    tblSettings.ReadXml(deviceSettingsPath);

                    if (tblSettings.Tables.Contains("Tablet"))
                    {
                        tbl = tblSettings.Tables["Tablet"];

                        if(tbl.Columns.Contains("TabletModel"))
                        {
                            if(tbl.Rows[0]["TabletModel"] != DBNull.Value)
                            {
                                // The string casts rely on ReadXml inferring string columns when
                                // no schema is given, which is also why TabletType is compared
                                // against strings below.
                                modelNumber = (string)tbl.Rows[0]["TabletModel"];
                            }
                        }

                        if(tbl.Columns.Contains("TabletType"))
                        {
                            if(tbl.Rows[0]["TabletType"] != DBNull.Value)
                            {
                                tabletType = (string)tbl.Rows[0]["TabletType"];

                                // Type codes not listed, such as "5", leave the connection text
                                // empty, so the label ends with the dash and spaces.
                                switch(tabletType)
                                {
                                    case "0": /* Serial */
                                        connection = "COM";

                                        if(tbl.Columns.Contains("TabletComPort"))
                                        {
                                            if(tbl.Rows[0]["TabletComPort"] != DBNull.Value)
                                            {
                                                comPort = (string)tbl.Rows[0]["TabletComPort"];
                                            }
                                        }
                                        break;

                                    case "1": /* WinTab */
                                        connection = "WinTab";
                                        break;

                                    case "2": /* USB */
                                        connection = "USB";
                                        break;

                                    case "3": /* Trak Gem POST */
                                        connection = "Trac Gem POST";
                                        break;

                                    case "4": /* PC (Piezo) */
                                        connection = "Obsolete";
                                        break;

                                    case "6": /* HSB */
                                        connection = "HSB";
                                        break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if(tblSettings != null)
                    {
                        tblSettings.Dispose();
                    }   
                }
            }
            
            string rtnValue = $"{modelNumber} - {connection} {comPort}";
            Parent.WriteToLog((int)LogLevel.Diagnostic, $"Tablet description: {rtnValue}");
            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit GetDescription()");
            return rtnValue;
        }

        /// <summary>
        /// Clears DisplaySupport before applying settings so that only a model name containing
        /// "lcd" in this settings set can turn it back on. The DataSet passed in is disposed here,
        /// so once handed over it is no longer usable by the caller.
        /// </summary>
        private void LoadSigPlus(DataSet signatureSystemSettings)
        {
            DisplaySupport = false; /* default it to off.  finding the lcd-* string will turn this back on  */
            Parent.WriteToLog((int)LogLevel.FullDebug,"Enter LoadSigPlus()");

            SigPlusSettingsModel settingsModel = GetSigPlusSettingsModel(signatureSystemSettings);
            SetTabletSettings(settingsModel);

            signatureSystemSettings.Dispose();
            
            Parent.WriteToLog((int)LogLevel.FullDebug,"Exit LoadSigPlus()");
        }

        /// <summary>
        /// Copies each populated field of the model onto the control and leaves the control's
        /// current value wherever the model holds null; port and type are applied before all the
        /// other settings.
        /// </summary>
        private void SetTabletSettings(SigPlusSettingsModel settingsModel)
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter SetTabletSettings()");
            /* Now set the com port */
            if(settingsModel.TabletComPort != null)
            {
                Parent.SigPlus.TabletComPort = settingsModel.TabletComPort.Value;
            }

            if (settingsModel.TabletType != null)
            {
                Parent.SigPlus.TabletType = settingsModel.TabletType.Value;
            }

            /* Set the mode to LCD or normal tablet */
            if (settingsModel.TabletLCDMode != null)
            {
                Parent.SigPlus.TabletLCDMode = settingsModel.TabletLCDMode.Value;
            }

            if (settingsModel.EnableColor != null)
            {
                Parent.SigPlus.SetEnableColor(settingsModel.EnableColor.Value);
            }

            if (settingsModel.ImageScreenResolution != null)
            {
                Parent.SigPlus.SetImageScreenResolution(settingsModel.ImageScreenResolution.Value);
            }

            if (settingsModel.UseMultiUSB != null)
            {
                Parent.SigPlus.SetMultiUsbEnable(settingsModel.UseMultiUSB.Value);
            }

            if (settingsModel.DisableMessageBoxes != null)
            {
                Parent.SigPlus.DisableMessageBoxes(settingsModel.DisableMessageBoxes.Value);
            }

            if (settingsModel.AntiAliasEnable != null)
            {
                Parent.SigPlus.SetAntiAliasEnable(settingsModel.AntiAliasEnable.Value);
            }

            if (settingsModel.TabletXStart != null)
            {
                Parent.SigPlus.TabletXStart = settingsModel.TabletXStart.Value;
            }

            if (settingsModel.TabletXStop != null)
            {
                Parent.SigPlus.TabletXStop = settingsModel.TabletXStop.Value;
            }

            if (settingsModel.TabletYStart != null)
            {
                Parent.SigPlus.TabletYStart = settingsModel.TabletYStart.Value;
            }

            if (settingsModel.TabletYStop != null)
            {
                Parent.SigPlus.TabletYStop = settingsModel.TabletYStop.Value;
            }

            if (settingsModel.TabletLogicalXSize != null)
            {
                Parent.SigPlus.TabletLogicalXSize = settingsModel.TabletLogicalXSize.Value;
            }

            if (settingsModel.TabletLogicalYSize != null)
            {
                Parent.SigPlus.TabletLogicalYSize = settingsModel.TabletLogicalYSize.Value;
            }

            if (settingsModel.TabletFilterPoints != null)
            {
                Parent.SigPlus.TabletFilterPoints = settingsModel.TabletFilterPoints.Value;
            }

            if (settingsModel.TabletTimingAdvance != null)
            {
                Parent.SigPlus.TabletTimingAdvance = settingsModel.TabletTimingAdvance.Value;
            }

            if (settingsModel.TabletBaudRate != null)
            {
                Parent.SigPlus.TabletBaudRate = settingsModel.TabletBaudRate.Value;
            }

            if (settingsModel.TabletResolution != null)
            {
                Parent.SigPlus.TabletResolution = settingsModel.TabletResolution.Value;
            }

            if (settingsModel.LCDRetryCount != null)
            {
                Parent.SigPlus.SetLCDRetryCount(settingsModel.LCDRetryCount.Value);
            }

            // The tablet map is set only when all seven LCD values are present; a partial set is
            // skipped silently, and an exception from the control is logged at diagnostic level
            // and not rethrown.
            if (settingsModel.LCDType != null)
            {
                if (settingsModel.LCDXSize != null)
                {
                    if (settingsModel.LCDYSize != null)
                    {
                        if (settingsModel.LCDXStart != null)
                        {
                            if (settingsModel.LCDXStop != null)
                            {
                                if (settingsModel.LCDYStart != null)
                                {
                                    if (settingsModel.LCDYStop != null)
                                    {
                                        try
                                        {
                                            Parent.SigPlus.LCDSetTabletMap(settingsModel.LCDType.Value,
                                                settingsModel.LCDXSize.Value, settingsModel.LCDYSize.Value,
                                                settingsModel.LCDXStart.Value, settingsModel.LCDYStart.Value,
                                                settingsModel.LCDXStop.Value, settingsModel.LCDYStop.Value);
                                        }
                                        catch (Exception ex)
                                        {
                                            Parent.WriteToLog((int)LogLevel.Diagnostic, $"Can't set tablet map: {ex}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /* Now that the lcd type is set properly, we can safely set DisplaySupport if we detect lcd support */
            if (!string.IsNullOrEmpty(settingsModel.TabletModel) && settingsModel.TabletModel.IndexOf("lcd", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // The match is a case-insensitive substring test, so "LCD" or "xlcdy" both count;
                // this branch only sets the flag and never clears it.
                DisplaySupport = true;
            }
            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit SetTabletSettings()");
        }

        /// <summary>
        /// Reads only the first row of the Tablet table and throws if the table is missing or
        /// empty. Each column is parsed only when ColumnHasValue finds it present and non-empty, so
        /// absent columns stay null in the model and are skipped by SetTabletSettings.
        /// </summary>
        SigPlusSettingsModel GetSigPlusSettingsModel(DataSet sigPlusSettings)
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter GetSigPlusSettingsModel()");
            SigPlusSettingsModel rtnValue = new SigPlusSettingsModel();

            if(sigPlusSettings.Tables.Contains("Tablet"))
            {
                DataTable settings = sigPlusSettings.Tables["Tablet"];
                if(settings.Rows.Count > 0)
                {
                    DataRow settingsRow = settings.Rows[0];

                    if(ColumnHasValue(settings, "TabletComPort"))
                    {
                        // short.Parse throws FormatException for non-numeric text and
                        // OverflowException for values outside the short range, such as "40000",
                        // and the exception leaves this method.
                        rtnValue.TabletComPort = short.Parse(settingsRow["TabletComPort"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletType"))
                    {
                        rtnValue.TabletType = short.Parse(settingsRow["TabletType"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletLCDMode"))
                    {
                        // Flags are true for any text other than "0", so "1", "true" and even
                        // "false" all turn the option on.
                        rtnValue.TabletLCDMode = settingsRow["TabletLCDMode"].ToString() != "0";
                    }

                    if (ColumnHasValue(settings, "TabletModel"))
                    {
                        rtnValue.TabletModel = settingsRow["TabletModel"].ToString();
                    }

                    if (ColumnHasValue(settings, "EnableColor"))
                    {
                        rtnValue.EnableColor = short.Parse(settingsRow["EnableColor"].ToString());
                    }

                    if (ColumnHasValue(settings, "Win95USB"))
                    {
                        rtnValue.Win95USB = settingsRow["Win95USB"].ToString() != "0";
                    }

                    if (ColumnHasValue(settings, "ImageScreenResolution"))
                    {
                        rtnValue.ImageScreenResolution = short.Parse(settingsRow["ImageScreenResolution"].ToString());
                    }

                    if (ColumnHasValue(settings, "UseMultiUSB"))
                    {
                        rtnValue.UseMultiUSB = settingsRow["UseMultiUSB"].ToString() != "0";
                    }

                    // The XML column is named DisableMessages while the model field it fills is
                    // DisableMessageBoxes.
                    if (ColumnHasValue(settings, "DisableMessages"))
                    {
                        rtnValue.DisableMessageBoxes = short.Parse(settingsRow["DisableMessages"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletXStart"))
                    {
                        rtnValue.TabletXStart = short.Parse(settingsRow["TabletXStart"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletXStop"))
                    {
                        rtnValue.TabletXStop = short.Parse(settingsRow["TabletXStop"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletYStart"))
                    {
                        rtnValue.TabletYStart = short.Parse(settingsRow["TabletYStart"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletYStop"))
                    {
                        rtnValue.TabletYStop = short.Parse(settingsRow["TabletYStop"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletLogicalXSize"))
                    {
                        rtnValue.TabletLogicalXSize = short.Parse(settingsRow["TabletLogicalXSize"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletLogicalYSize"))
                    {
                        rtnValue.TabletLogicalYSize = short.Parse(settingsRow["TabletLogicalYSize"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletFilterPoints"))
                    {
                        rtnValue.TabletFilterPoints = short.Parse(settingsRow["TabletFilterPoints"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletTimingAdvance"))
                    {
                        rtnValue.TabletTimingAdvance = short.Parse(settingsRow["TabletTimingAdvance"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletBaudRate"))
                    {
                        rtnValue.TabletBaudRate = int.Parse(settingsRow["TabletBaudRate"].ToString());
                    }

                    if (ColumnHasValue(settings, "TabletResolution"))
                    {
                        rtnValue.TabletResolution = int.Parse(settingsRow["TabletResolution"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDType"))
                    {
                        rtnValue.LCDType = short.Parse(settingsRow["LCDType"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDXSize"))
                    {
                        rtnValue.LCDXSize = short.Parse(settingsRow["LCDXSize"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDYSize"))
                    {
                        rtnValue.LCDYSize = short.Parse(settingsRow["LCDYSize"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDXStart"))
                    {
                        rtnValue.LCDXStart = short.Parse(settingsRow["LCDXStart"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDXStop"))
                    {
                        rtnValue.LCDXStop = short.Parse(settingsRow["LCDXStop"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDYStart"))
                    {
                        rtnValue.LCDYStart = short.Parse(settingsRow["LCDYStart"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDYStop"))
                    {
                        rtnValue.LCDYStop = short.Parse(settingsRow["LCDYStop"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDWriteDelay"))
                    {
                        rtnValue.LCDWriteDelay = short.Parse(settingsRow["LCDWriteDelay"].ToString());
                    }

                    if (ColumnHasValue(settings, "LCDRetryCount"))
                    {
                        rtnValue.LCDRetryCount = short.Parse(settingsRow["LCDRetryCount"].ToString());
                    }

                    // The model is logged as JSON for diagnostics, with fields absent from the XML
                    // shown as null.
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string settingsJson = js.Serialize(rtnValue);
                    Parent.WriteToLog((int)LogLevel.Diagnostic, $"Settings model: {settingsJson}");
                }
                else
                {
                    Parent.WriteToLog((int)LogLevel.FullDebug, "Signature system settings 'Tablet' table has no data");
                    throw new Exception("Signature system settings 'Tablet' table has no data");
                }
            }
            else
            {
                Parent.WriteToLog((int)LogLevel.FullDebug, "Signature system settings does not contain a 'Tablet' table");
                throw new Exception("Signature system settings does not contain a 'Tablet' table");
            }
                
            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit GetSigPlusSettingsModel()");
            return rtnValue;
        }

        /// <summary>
        /// A DBNull cell converts to an empty string, so a null value is treated the same as a
        /// missing column; the table must have at least one row.
        /// </summary>
        bool ColumnHasValue(DataTable tabletTable, string columnName)
        {
            return tabletTable.Columns.Contains(columnName) && !string.IsNullOrEmpty(tabletTable.Rows[0][columnName].ToString());
        }

        /// <summary>
        /// Marks the system ready without touching the control, and turns display support off so
        /// all LCD drawing stays a no-op in simulation.
        /// </summary>
        private void FakeInitializeTablet()
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter FakeInitializeTablet()");
            SignatureSystemInitialized = true;
            DisplaySupport = false;
            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit FakeInitializeTablet()");
        }

        /// <summary>
        /// LoadSigPlus runs outside the try, so settings errors reach the caller, while errors
        /// during activation and display setup are logged and leave the system uninitialized.
        /// </summary>
        private void InitializeTablet(DataSet deviceSettings)
        {
            Parent.WriteToLog((int)LogLevel.FullDebug, "Enter InitializeTablet()");
            LoadSigPlus(deviceSettings);

            try
            {
                Parent.WriteToLog((int)LogLevel.Diagnostic, "Attempting tablet activation.");
                Parent.SigPlus.TabletComTest = true;
                Parent.SigPlus.DisableMessageBoxes(1);
                Parent.SigPlus.TabletState = 1;

                // Activation is confirmed by reading the state back; if the control does not
                // report 1, the tablet is treated as not connected and put back to state 0.
                if (Parent.SigPlus.TabletState == 1)
                {
                    Parent.WriteToLog((int)LogLevel.Diagnostic, "Found tablet");
                    Parent.SigPlus.TabletComTest = false;
                    Parent.SigPlus.ClearTablet();
                    Parent.SigPlus.SigCompressionMode = 0;
                    Parent.SigPlus.DisplayPenWidth = 8;
                    Parent.SigPlus.JustifyMode = 0;
                    Parent.SigPlus.EncryptionMode = 0;

                    /*  Signature & Text on LCD, */
                    Parent.SigPlus.DisplayMode = 3;

                    Parent.SigPlus.SetDynamicPressure(35, 0.07, 45);

                    // Set before the display setup because CreateSignatureArea and ShowImage,
                    // called below, draw only when this flag is true.
                    SignatureSystemInitialized = true;

                    if (DisplaySupport)
                    {
                        short imgHeight;
                        short imgWidth;

                        /* Clear the LCD */
                        Parent.WriteToLog((int)LogLevel.Diagnostic, "Setting up display...");
                        Parent.SigPlus.LCDRefresh(0, 0, 0, (short)Parent.SigPlus.TabletLogicalXSize, (short)Parent.SigPlus.TabletLogicalYSize);
                        imgHeight = Convert.ToInt16(Parent.SigPlus.GetLCDSize() >> 16);
                        imgWidth = Convert.ToInt16(Parent.SigPlus.GetLCDSize() & 0xffff);
                        // For a 240 by 64 LCD the window arguments become 11, 16, 229, 46; the
                        // SetSigWindow call below receives the same four values.
                        Parent.SigPlus.LCDSetWindow(11, 16, (short)(imgWidth - 11), (short)(imgHeight - 18));

                        /* LCD-S1 and up do captures onto LCD, which gives "drip" effect */
                        Parent.SigPlus.LCDCaptureMode = 2;

                        /* Adjust the signature area to match our LCD area */
                        Parent.SigPlus.SetSigWindow(1, 11, 16, (short)(imgWidth - 11), (short)(imgHeight - 18));

                        if (ShowSignatureArea)
                        {
                            // The box is drawn first, then the logo is written at the top-left of
                            // the LCD only.
                            CreateSignatureArea();
                        }

                        if (ShowLogo)
                        {
                            ShowImage(new DisplayParameters(DisplayParameters.DisplayDestination.LCD, DisplayParameters.DisplayMode.WriteOnto, 0, 0, My.Resources.Resources.tablet_logo));
                        }
                    }
                }
                else
                {
                    Parent.WriteToLog((int)LogLevel.Diagnostic, "Tablet not connected");
                    SignatureSystemInitialized = false;
                    Parent.SigPlus.TabletComTest = false;
                    Parent.SigPlus.TabletState = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception during activation or display setup leaves
                // SignatureSystemInitialized false, so later acquisition and display calls become
                // no-ops.
                SignatureSystemInitialized = false;
                Parent.WriteToLog((int)LogLevel.Error, $"Exception in InitializeSignatureSystem(): {ex}");
            }

            Parent.WriteToLog((int)LogLevel.FullDebug, "Exit InitializeTablet()");
        }

        /// <summary>
        /// Used by StartAcquisition and ShutDownSignatureSystem; in simulation the hardware state
        /// is never changed.
        /// </summary>
        private void SetTabletState(short state)
        {
            if (!mSimulateTablet)
            {
                Parent.SigPlus.TabletState = state;
            }
        }

        /// <summary>
        /// Clears stored points on the control; with a display it also refreshes the area below the
        /// 16-row text band and redraws the signature box. For a 240 by 64 LCD the refresh
        /// arguments become 1, 16, 238, 47.
        /// </summary>
        private void ClearTablet()
        {
            Parent.SigPlus.ClearTablet();

            if (DisplaySupport)
            {
                short imgHeight = Convert.ToInt16(Parent.SigPlus.GetLCDSize() >> 16);
                short imgWidth = Convert.ToInt16(Parent.SigPlus.GetLCDSize() & 0xffff);
                Parent.SigPlus.LCDRefresh(0, 1, 16, (short)(imgWidth - 2), (short)(imgHeight - 17));

                CreateSignatureArea();
            }
        }

        /// <summary>
        /// Every field is nullable so that null means the setting was absent or empty in the XML
        /// and should not be pushed to the control.
        /// </summary>
        private class SigPlusSettingsModel
        {
            public short? TabletComPort { get; set; }
            public short? TabletType { get; set; }
            public bool? TabletLCDMode { get; set; }
            public string TabletModel { get; set; }
            public short? EnableColor { get; set; }
            public bool? Win95USB { get; set; }
            public short? ImageScreenResolution { get; set; }
            public bool? UseMultiUSB { get; set; }
            public short? DisableMessageBoxes { get; set; }
            public short? AntiAliasEnable { get; set; }
            public short? TabletXStart { get; set; }
            public short? TabletXStop { get; set; }
            public short? TabletYStart { get; set; }
            public short? TabletYStop { get; set; }
            public short? TabletLogicalXSize { get; set; }
            public short? TabletLogicalYSize { get; set; }
            public short? TabletFilterPoints { get; set; }
            public short? TabletTimingAdvance { get; set; }
            public int? TabletBaudRate { get; set; }
            public int? TabletResolution { get; set; }
            public short? LCDType { get; set; }
            public short? LCDXSize { get; set; }
            public short? LCDYSize { get; set; }
            public short? LCDXStart { get; set; }
            public short? LCDXStop { get; set; }
            public short? LCDYStart { get; set; }
            public short? LCDYStop { get; set; }
            public short? LCDWriteDelay { get; set; }
            public short? LCDRetryCount { get; set; }
        }
    }
}
