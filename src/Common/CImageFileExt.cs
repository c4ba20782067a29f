/*
 * Lower-case, dot-prefixed image file extensions as constants; JPEG has two spellings, .jpg and
 * .jpeg, and both are listed.
 */
namespace Alnovo.Common
{
    public static class CImageFileExt
    {
        public const string BMP = ".bmp";
        public const string GIF = ".gif";
        public const string ICO = ".ico";
        public const string JPG = ".jpg";
        public const string JPEG = ".jpeg";
        public const string PNG = ".png";
        public const string TIFF = ".tiff";
    }
}
