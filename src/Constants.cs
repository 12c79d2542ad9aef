/*
 * Holds compile-time constants shared across the program for page layout margins and header and
 * footer line positions, font sizes and faces, a template version string, logo dimensions and a QR
 * code indent.
 */
using System;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace dalviLio
{
    public static class Constants
    {
        public const Single PAGE_TOP_MARGIN = 1f;
        public const int PAGE_BOTTOM_MARGIN = 110;
        public const int PAGE_TOP_HEADER_MARGIN = 30;
        public const int PAGE_BOTTOM_FOOTER_MARGIN = 30;
        public const int PAGE_LEFT_MARGIN = 40;
        public const int PAGE_RIGHT_MARGIN = 40;
        public const int PAGE_TOP_HEADER_LINE = 100;
        public const int PAGE_BOTTOM_FOOTER_LINE = 50;


        /// <summary>
        /// All three font faces hold the same value, so only the sizes tell the big, standard and
        /// small text styles apart.
        /// </summary>
        public const int FONTSIZE_BIG = 12;
        public const int FONTSIZE_STANDARD = 10;
        public const int FONTSIZE_SMALL = 6;
        public const string FONTFACE_BIG = "Verdana";
        public const string FONTFACE_STANDARD = "Verdana";
        public const string FONTFACE_SMALL = "Verdana";

        public const string DALVILIO_TEMPLATE_VERSION = "1.2";

        /// <summary>
        /// Width and height hold the same value, giving a square logo size.
        /// </summary>
        public const Single LOGO_WIDTH = 14f;
        public const Single LOGO_HIGTH = 14f;

        public const float QR_CODE_INDENT_MM = 20;
    }
}
