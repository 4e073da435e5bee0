using Xunit;

namespace belreren.Tests
{
    public class ImageFormatDetectorTests
    {
        [Theory]
        [InlineData(0x42, 0x4D, 0x00, true)]   // BMP ignores the third byte
        [InlineData(0x89, 0x50, 0x4E, true)]   // PNG
        [InlineData(0xFF, 0xD8, 0xFF, true)]   // JPEG
        [InlineData(0xFF, 0xD8, 0x00, false)]  // JPEG needs the third 0xFF
        [InlineData(0x47, 0x49, 0x46, true)]   // GIF
        [InlineData(0x49, 0x49, 0x2A, true)]   // TIFF little-endian
        [InlineData(0x4D, 0x4D, 0x00, true)]   // TIFF big-endian ("MM\0*")
        [InlineData(0x3C, 0x68, 0x74, false)]  // "<ht", an HTML error page
        public void RecognisesImageHeaders(byte first, byte second, byte third, bool expected)
        {
            Assert.Equal(expected, ImageFormatDetector.IsImageHeader(first, second, third));
        }
    }
}
