/*
 * MIME content-type strings for plain text and six image formats, held as constants, so their
 * values are copied into calling code at compile time.
 */
namespace Alnovo.Common
{
    public static class CContentTypeConst
    {
        public const string TEXT = "text/plain";
        public const string BMP = "image/bmp";
        public const string GIF = "image/gif";
        public const string ICON = "image/x-icon";
        public const string JPEG = "image/jpeg";
        public const string PNG = "image/png";
        public const string TIFF = "image/tiff";
    }
}
