/*
 * Converts a TWAIN static frame size into a rectangle for scanning. GetScanRectangleF looks up the
 * frame's width and height in millimeters from two private tables, keyed by the enum member's
 * name. It then scales both values for inches or pixels and places the rectangle at the given
 * origin. The tables are rebuilt on every call and must hold the same keys, because both lookups
 * run for each request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Atalasoft.Twain;

namespace selbeVio.Common.Utilities
{
    public class Scan
    {
        /// <summary>
        /// Creates a RectangleF of size Atalasoft.Twain.StaticFrameSizeType && in units of System.Drawing.StringUnit
        /// </summary>
        /// <param name="frameSize"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public RectangleF GetScanRectangleF(Atalasoft.Twain.StaticFrameSizeType frameSize, System.Drawing.StringUnit unit)
        {
            // Defaults the rectangle's top-left corner to (0, 0).
            return GetScanRectangleF(frameSize, unit, new System.Drawing.Point(0, 0));
        }
        /// <summary>
        /// Width and height come from the millimeter tables, but X and Y copy the origin
        /// unconverted, so the origin must already be in the requested unit.
        /// </summary>
        public RectangleF GetScanRectangleF(Atalasoft.Twain.StaticFrameSizeType frameSize, System.Drawing.StringUnit unit, System.Drawing.Point origin)
        {
            // These zeros are always overwritten by the lookups below; a failed lookup throws
            // rather than leaving a zero size.
            float width = 0;
            float height = 0;

            // frameSize.ToString() must match a table key exactly; a frame size with no entry
            // makes the dictionary indexer throw KeyNotFoundException.
            width = Convert.ToSingle((FrameWidth())[frameSize.ToString()]);
            height = Convert.ToSingle((FrameHeight())[frameSize.ToString()]);

            switch (unit)
            {
                case StringUnit.Inch:
                    // Millimeters to inches is a factor of 1/25.4, so an A4 width of 210 mm
                    // becomes about 8.27 in.
                    width = Convert.ToSingle(width * 0.0393700787);
                    height = Convert.ToSingle(height * 0.0393700787);
                    break;
                case StringUnit.Pixel:
                    // Millimeters to pixels at 96 per inch is a factor of 96/25.4, so 210 mm
                    // becomes about 793.7 px.
                    width = Convert.ToSingle(width * 3.779527559);
                    height = Convert.ToSingle(height * 3.779527559);
                    break;
                // Document, Millimeter and any other unit leave the values in millimeters, so
                // Document is not converted into its own unit.
                case StringUnit.Document:
                    break;
                case StringUnit.Millimeter:
                    break;
                default:
                    break;
            }


            // For example, SizeA4 in inches at the default origin gives (0, 0, 8.27, 11.69).
            return new RectangleF(origin.X, origin.Y, width, height); //left, top, (right - left), (bottom - top)]

        }
        /// <summary>
        /// Heights in millimeters, keyed by StaticFrameSizeType member names. Each key here also
        /// has to exist in FrameWidth, since GetScanRectangleF reads both tables for the same name.
        /// A new dictionary is built per call, so nothing is cached between requests.
        /// </summary>
        private Dictionary<string, int> FrameHeight()
        {
            //Denominator: Millimeters
            return new Dictionary<string, int>()
            {
                // Paper sizes in millimeters
                { "LetterUS", 280 }, //Letter and ANSI A
                { "LegalUS", 356 },
                { "SizeA5", 210 },
                { "USLedger", 432 },
                { "USExecutive", 267 },


                //Size A
                { "SizeA3", 420 },
                { "SizeA6", 148 },


                //Size C
                { "SizeC", 324 },
                { "SizeC5", 229 },
                { "SizeC6", 162 },


                // ISO/DIN Size A
                { "Size4A0", 2378 },
                { "Size2A0", 1682 },
                { "SizeA0", 1189 },
                { "SizeA1", 841 },
                { "SizeA2", 594 },
                { "SizeA4", 297 },
                { "SizeA7", 105 },
                { "SizeA8", 74 },
                { "SizeA9", 52 },
                { "SizeA10", 37 },

                // ISO Size B
                { "IsoB0", 1414 },
                { "IsoB1", 1000 },
                { "IsoB2", 707 },
                { "IsoB3", 500 },
                { "IsoB4", 353 },
                { "IsoB5", 250 },
                { "IsoB6", 176 },
                { "IsoB7", 125 },
                { "IsoB8", 88 },
                { "IsoB9", 62 },
                { "IsoB10", 44 },

                // JIS Size B
                { "JisB0", 1456 },
                { "JisB1", 1030 },
                { "JisB2", 728 },
                { "JisB3", 515 },
                { "JisB4", 364 },
                { "JisB5", 257 },
                { "JisB6", 182 },
                { "JisB7", 128 },
                { "JisB8", 91 },
                { "JisB9", 64 },
                { "JisB10", 45 },

                // ISO Size C
                { "SizeC0", 1297 },
                { "SizeC1", 917 },
                { "SizeC2", 648 },
                { "SizeC3", 458 },
                { "SizeC7", 114 },
                { "SizeC8", 81 },
                { "SizeC9", 57 },
                { "SizeC10", 40 },

                //and All others...
                {"USStatement", 216 },
                { "BusinessCard", 55 }
            };
        }
        /// <summary>
        /// Widths in millimeters under the same keys as FrameHeight. Width and height follow the
        /// table values as written, so orientation is not fixed: BusinessCard is 90 wide and 55
        /// high, while LetterUS is 216 by 280.
        /// </summary>
        private Dictionary<string, int> FrameWidth()
        {
            return new Dictionary<string, int>()
            {
                // Paper sizes in millimeters
                { "LetterUS", 216 },
                { "LegalUS", 216 },
                { "SizeA5", 148 },
                { "USLedger", 280 },
                { "USExecutive", 184 },


                //Size A
                { "SizeA3", 297 },
                { "SizeA6", 105 },


                //Size C
                { "SizeC", 229 },
                { "SizeC5", 162 },
                { "SizeC6", 114 },

                // ISO/DIN Size A
                { "Size4A0", 1682 },
                { "Size2A0", 1189 },
                { "SizeA0", 841 },
                { "SizeA1", 594 },
                { "SizeA2", 420 },
                { "SizeA4", 210 },
                { "SizeA7", 74 },
                { "SizeA8", 52 },
                { "SizeA9", 37 },
                { "SizeA10", 26 },

                // ISO Size B
                { "IsoB0", 1000 },
                { "IsoB1", 707 },
                { "IsoB2", 500 },
                { "IsoB3", 353 },
                { "IsoB4", 250 },
                { "IsoB5", 176 },
                { "IsoB6", 125 },
                { "IsoB7", 88 },
                { "IsoB8", 62 },
                { "IsoB9", 44 },
                { "IsoB10", 31 },

                // JIS Size B
                { "JisB0", 1030 },
                { "JisB1", 728 },
                { "JisB2", 515 },
                { "JisB3", 364 },
                { "JisB4", 257 },
                { "JisB5", 182 },
                { "JisB6", 128 },
                { "JisB7", 91 },
                { "JisB8", 64 },
                { "JisB9", 45 },
                { "JisB10", 32 },

                // ISO Size C
                { "SizeC0", 917 },
                { "SizeC1", 648 },
                { "SizeC2", 458 },
                { "SizeC3", 324 },
                { "SizeC7", 81 },
                { "SizeC8", 57 },
                { "SizeC9", 40 },
                { "SizeC10", 28 },

                //and All others...
                {"USStatement", 140 },
                { "BusinessCard", 90 }
            };
        }
    }
}
