// Stands in for the AviFile library (a wrapper of the Windows AVI functions); writes Motion-JPEG only.
using System.Drawing;
using System.IO;

namespace AviFile
{
    public class AviManager
    {
        private readonly BinaryWriter writer;
        private VideoStream stream;

        // Only a new file is written: open (the program passes false) is not read.
        public AviManager(string fileName, bool open)
        {
            writer = new BinaryWriter(File.Create(fileName));
        }

        // Every frame is stored as a JPEG, the compression that isCompressed asks for.
        public VideoStream AddVideoStream(bool isCompressed, double frameRate, Bitmap firstFrame)
        {
            stream = new VideoStream(writer, frameRate, firstFrame);
            return stream;
        }

        public void Close()
        {
            stream.Finish();
            writer.Close();
        }
    }
}
