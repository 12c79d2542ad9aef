// Stand-in for DevExpress.BarCodes, which no registry serves: a QR code drawn by QRCoder.
using System;
using System.Drawing;
using QRCoder;

namespace DevExpress.BarCodes
{
    /// <summary>
    /// DevExpress has many symbologies and all four QR error levels, but this stub offers only
    /// QRCode and H.
    /// </summary>
    public enum Symbology { QRCode }
    public enum QRCodeCompactionMode { Byte }
    public enum QRCodeErrorLevel { H }

    public class QRCodeOptions
    {
        public QRCodeCompactionMode CompactionMode { get; set; }
        public QRCodeErrorLevel ErrorLevel { get; set; }
        public bool ShowCodeText { get; set; }
    }

    public class BarCodeOptions
    {
        public QRCodeOptions QRCode { get; } = new QRCodeOptions();
    }

    public class BarCode
    {
        public GraphicsUnit Unit { get; set; }
        public Symbology Symbology { get; set; }
        public string CodeText { get; set; }
        public byte[] CodeBinaryData { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public float RotationAngle { get; set; }
        public BarCodeOptions Options { get; } = new BarCodeOptions();
        public float DpiX { get; set; }
        public float DpiY { get; set; }
        public bool AutoSize { get; set; }
        public SizeF ImageSize { get; set; }

        /// <summary>
        /// The QR code of CodeText at the set error level, drawn into ImageSize, which is in
        /// points (Unit): ImageSize * Dpi / 72 pixels at DpiX and DpiY.
        /// </summary>
        public Bitmap BarCodeImage
        {
            get
            {
                QRCodeGenerator.ECCLevel level = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), Options.QRCode.ErrorLevel.ToString());
                using (QRCodeGenerator generator = new QRCodeGenerator())
                using (QRCodeData data = generator.CreateQrCode(CodeText, level))
                using (QRCode code = new QRCode(data))
                using (Bitmap modules = code.GetGraphic(10, ForeColor, BackColor, true))
                {
                    // Whatever Unit, RotationAngle, AutoSize or CodeBinaryData hold, this stub
                    // draws CodeText unrotated with ImageSize read as points, unlike DevExpress.
                    Bitmap bitmap = new Bitmap(modules, (int)Math.Round(ImageSize.Width * DpiX / 72), (int)Math.Round(ImageSize.Height * DpiY / 72));
                    bitmap.SetResolution(DpiX, DpiY);
                    return bitmap;
                }
            }
        }
    }
}
