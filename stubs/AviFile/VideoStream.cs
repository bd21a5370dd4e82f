// Stands in for the AviFile library (a wrapper of the Windows AVI functions); writes Motion-JPEG only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace AviFile
{
    public class VideoStream
    {
        // The headers take the first 224 bytes, the last four of them the 'movi' tag.
        private const int HeaderSize = 224;
        private const int MoviTag = HeaderSize - 4;

        private readonly BinaryWriter writer;
        private readonly double frameRate;
        private readonly int width;
        private readonly int height;
        // Each frame's chunk offset from the 'movi' tag and its size, for the idx1 index.
        private readonly List<int> offsets = new List<int>();
        private readonly List<int> sizes = new List<int>();

        internal VideoStream(BinaryWriter writer, double frameRate, Bitmap firstFrame)
        {
            this.writer = writer;
            this.frameRate = frameRate;
            width = firstFrame.Width;
            height = firstFrame.Height;
            // Room for the headers, written by Finish once the frame count is known.
            writer.Write(new byte[HeaderSize]);
            AddFrame(firstFrame);
        }

        public void AddFrame(Bitmap frame)
        {
            using (var jpeg = new MemoryStream())
            {
                frame.Save(jpeg, ImageFormat.Jpeg);
                offsets.Add((int)writer.BaseStream.Position - MoviTag);
                sizes.Add((int)jpeg.Length);
                Put("00dc", (int)jpeg.Length);
                writer.Write(jpeg.ToArray());
                // Chunks start on even offsets.
                if (jpeg.Length % 2 == 1)
                {
                    writer.Write((byte)0);
                }
            }
        }

        // Writes the idx1 index after the frames, then the headers before them.
        internal void Finish()
        {
            int moviEnd = (int)writer.BaseStream.Position;
            int largest = sizes.Max();
            Put("idx1", 16 * sizes.Count);
            for (int i = 0; i < sizes.Count; i++)
            {
                // 0x10: AVIIF_KEYFRAME, as every JPEG stands alone.
                Put("00dc", 0x10, offsets[i], sizes[i]);
            }
            int fileEnd = (int)writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            Put("RIFF", fileEnd - 8, "AVI ", "LIST", 192, "hdrl");
            // avih: 0x10 is AVIF_HASINDEX.
            Put("avih", 56, (int)Math.Round(1000000 / frameRate), (int)(largest * frameRate), 0, 0x10,
                sizes.Count, 0, 1, largest, width, height, 0, 0, 0, 0);
            Put("LIST", 116, "strl");
            Put("strh", 56, "vids", "MJPG", 0, 0, 0, 1000, (int)Math.Round(frameRate * 1000), 0,
                sizes.Count, largest, -1, 0, (short)0, (short)0, (short)width, (short)height);
            // strf: a BITMAPINFOHEADER with 24 bits a pixel once decoded.
            Put("strf", 40, 40, width, height, (short)1, (short)24, "MJPG", width * height * 3, 0, 0, 0, 0);
            Put("LIST", moviEnd - MoviTag, "movi");
        }

        // A string is written as a four-character code, a short as 16 bits, an int as 32 bits.
        private void Put(params object[] values)
        {
            foreach (var value in values)
            {
                if (value is string code)
                {
                    writer.Write(Encoding.ASCII.GetBytes(code));
                }
                else if (value is short half)
                {
                    writer.Write(half);
                }
                else
                {
                    writer.Write((int)value);
                }
            }
        }
    }
}
