// Stand-in for the ExifLib package (ExifReader, ExifTags): reads tags of IFD0 from a JPEG file's Exif block.
using System;
using System.IO;

namespace ExifLib
{
    /// <summary>
    /// Only Orientation is defined here; ExifLib's ExifTags lists many more tags.
    /// </summary>
    public enum ExifTags : ushort { Orientation = 0x0112 }

    public partial class ExifReader : IDisposable
    {
        readonly byte[] tiff;
        readonly bool littleEndian;

        public ExifReader(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                throw new ExifLibException("File is not a valid JPEG");
            int pos = 2;
            while (pos + 4 <= data.Length && data[pos] == 0xFF)
            {
                byte marker = data[pos + 1];
                int len = (data[pos + 2] << 8) | data[pos + 3];
                if (marker == 0xDA || marker == 0xD9) break;
                if (marker == 0xE1 && len >= 8 && pos + 2 + len <= data.Length && data[pos + 4] == 'E' && data[pos + 5] == 'x' && data[pos + 6] == 'i' && data[pos + 7] == 'f')
                {
                    tiff = new byte[len - 8];
                    Array.Copy(data, pos + 10, tiff, 0, tiff.Length);
                    if (tiff.Length < 8 || !((tiff[0] == 'I' && tiff[1] == 'I') || (tiff[0] == 'M' && tiff[1] == 'M')))
                        throw new ExifLibException("Bad TIFF header");
                    littleEndian = tiff[0] == 'I';
                    return;
                }
                pos += 2 + len;
            }
            throw new ExifLibException("Unable to locate EXIF content");
        }

        int U16(int at) { return littleEndian ? tiff[at] | (tiff[at + 1] << 8) : (tiff[at] << 8) | tiff[at + 1]; }
        int U32(int at) { return littleEndian ? tiff[at] | (tiff[at + 1] << 8) | (tiff[at + 2] << 16) | (tiff[at + 3] << 24) : (tiff[at] << 24) | (tiff[at + 1] << 16) | (tiff[at + 2] << 8) | tiff[at + 3]; }

        // a SHORT tag of IFD0; false if the file does not have it
        public bool GetTagValue(ExifTags tag, out ushort result)
        {
            result = 0;
            int ifd = U32(4);
            if (ifd < 8 || ifd + 2 > tiff.Length) return false;
            int n = U16(ifd);
            for (int i = 0; i < n; i++)
            {
                int e = ifd + 2 + i * 12;
                if (e + 12 > tiff.Length) return false;
                if (U16(e) == (int)tag && U16(e + 2) == 3)
                {
                    result = (ushort)U16(e + 8);
                    return true;
                }
            }
            return false;
        }

        public void Dispose() { }
    }

    public class ExifLibException : Exception
    {
        public ExifLibException(string message) : base(message) { }
    }
}
