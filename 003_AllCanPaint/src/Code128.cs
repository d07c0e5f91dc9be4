using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace AllCanPaint
{
    /// <summary>
    /// Code 128 barcode image over ZXing.Net. Blank or unencodable data throws an exception whose
    /// message contains "EENCODE", which the print paths look for.
    /// </summary>
    class Code128
    {
        public Font ValueFont { get; set; }

        public Image GetBarcode(string value, int width, int height)
        {
            try
            {
                var writer = new BarcodeWriter
                {
                    Format = BarcodeFormat.CODE_128,
                    Options = new EncodingOptions { Width = width, Height = height, PureBarcode = true }
                };
                return writer.Write(value);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("EENCODE " + value + ": " + ex.Message, ex);
            }
        }
    }
}
