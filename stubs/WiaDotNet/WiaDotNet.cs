// Stand-in for WiaDotNet (a WIA scanner), a device that is not rebuilt: one stand-in scanner whose
// flatbed gives one page and whose feeder holds a few sheets, then throws as an empty feeder does.
// Each page is a blank A4 TIFF image at the requested resolution.
using System;
using System.Collections.Generic;

namespace WiaDotNet
{
    public enum DocumentSources { SourceFlatbed, SourceFeeder }

    public enum ScanTypes { ScanNone, ScanColor, ScanGrayscale, ScanText }

    public enum ScanQualityTypes { ScanQualityNone, ScanQualityMinimize, ScanQualityMaximize, ScanQualityPrevievq }

    public class WiaDevice
    {
        public WiaDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class WiaManager
    {
        private const int FeederSheets = 3;

        private int feederSheetsLeft = FeederSheets;

        public IEnumerable<WiaDevice> Devices { get; } = new List<WiaDevice> { new WiaDevice("Stand-in scanner") };

        public WIA.ImageFile AcquireScan(WiaDevice device, DocumentSources source, ScanTypes scanType, ScanQualityTypes quality, int resolution)
        {
            if (source == DocumentSources.SourceFeeder)
            {
                if (feederSheetsLeft == 0)
                {
                    throw new InvalidOperationException("The document feeder is empty.");
                }
                feederSheetsLeft--;
            }
            return new WIA.ImageFile(resolution);
        }
    }
}

namespace WIA
{
    using System.IO;

    /// <summary>
    /// A scanned page: blank A4 (210 x 297 mm) at the scan's resolution.
    /// </summary>
    public class ImageFile
    {
        private readonly int resolution;

        public ImageFile(int resolution)
        {
            this.resolution = resolution;
        }

        /// <summary>
        /// Writes the page as a bilevel TIFF, white, one PackBits-compressed strip.
        /// </summary>
        public void SaveFile(string fileName)
        {
            int width = (int)(210 / 25.4 * resolution);
            int height = (int)(297 / 25.4 * resolution);
            int rowBytes = (width + 7) / 8;

            // PackBits packs each row on its own: runs of at most 128 equal bytes, each a
            // header byte of 1 - n and the byte; all bits 0 are white (WhiteIsZero).
            var row = new MemoryStream();
            for (int left = rowBytes; left > 0; left -= 128)
            {
                int run = System.Math.Min(left, 128);
                row.WriteByte((byte)(1 - run));
                row.WriteByte(0);
            }
            byte[] packedRow = row.ToArray();
            int stripBytes = packedRow.Length * height;

            const int entries = 10;
            const int ifdOffset = 8;
            int resolutionOffset = ifdOffset + 2 + entries * 12 + 4;
            int stripOffset = resolutionOffset + 8;

            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                writer.Write(ifdOffset);
                writer.Write((short)entries);
                WriteEntry(writer, 256, 4, width);                // ImageWidth
                WriteEntry(writer, 257, 4, height);               // ImageLength
                WriteEntry(writer, 258, 3, 1);                    // BitsPerSample
                WriteEntry(writer, 259, 3, 32773);                // Compression: PackBits
                WriteEntry(writer, 262, 3, 0);                    // PhotometricInterpretation: WhiteIsZero
                WriteEntry(writer, 273, 4, stripOffset);          // StripOffsets
                WriteEntry(writer, 278, 4, height);               // RowsPerStrip
                WriteEntry(writer, 279, 4, stripBytes);           // StripByteCounts
                WriteEntry(writer, 282, 5, resolutionOffset);     // XResolution
                WriteEntry(writer, 283, 5, resolutionOffset);     // YResolution
                writer.Write(0);                                  // no further image
                writer.Write(resolution);
                writer.Write(1);
                for (int y = 0; y < height; y++)
                {
                    writer.Write(packedRow);
                }
            }
        }

        private static void WriteEntry(BinaryWriter writer, short tag, short type, int value)
        {
            writer.Write(tag);
            writer.Write(type);
            writer.Write(1);
            if (type == 3)
            {
                writer.Write((short)value);
                writer.Write((short)0);
            }
            else
            {
                writer.Write(value);
            }
        }
    }
}
