/// <summary>
/// Identifica formatos de imagem conhecidos a partir dos primeiros bytes do conteúdo.
/// </summary>
public static class ImageFormatDetector
{
    /// <summary>
    /// Retorna true se os três primeiros bytes correspondem ao cabeçalho de BMP, PNG, JPEG, GIF ou TIFF.
    /// </summary>
    public static bool IsImageHeader(byte first, byte second, byte third)
    {
        // Only three bytes are compared, so a match is a quick hint and not a full signature
        // check; any other leading byte returns false.
        switch (first)
        {
            case 0x42: // BMP ("BM")
                // The third byte is ignored here because the BMP signature is only two bytes long.
                return second == 0x4D;
            case 0x89: // PNG
                return second == 0x50 && third == 0x4E;
            case 0xFF: // JPEG
                // Requiring the third 0xFF rejects data that merely starts with FF D8.
                return second == 0xD8 && third == 0xFF;
            case 0x47: // GIF ("GIF")
                return second == 0x49 && third == 0x46;
            case 0x49: // TIFF little-endian ("II*")
                return second == 0x49 && third == 0x2A;
            case 0x4D: // TIFF big-endian ("MM\0*")
                return second == 0x4D && third == 0x00;
            default:
                return false;
        }
    }
}
