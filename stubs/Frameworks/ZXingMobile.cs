// Stand-in for ZXing.Net.Mobile (not served here): the camera's frame is the binary PGM (P5) file
// named by the environment variable ALROLIN_SCAN, decoded by ZXing.Net.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>The code read from the frame, or null when nothing decodes or there is no frame.</summary>
        public Task<Result> Scan()
        {
            var path = Environment.GetEnvironmentVariable("ALROLIN_SCAN");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return Task.FromResult<Result>(null);
            var bytes = File.ReadAllBytes(path);
            int position = 0;
            if (Token(bytes, ref position) != "P5") return Task.FromResult<Result>(null);
            int width = int.Parse(Token(bytes, ref position));
            int height = int.Parse(Token(bytes, ref position));
            Token(bytes, ref position);
            position++;
            var pixels = new byte[width * height];
            Array.Copy(bytes, position, pixels, 0, pixels.Length);
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            return Task.FromResult(reader.Decode(source));
        }

        static string Token(byte[] bytes, ref int position)
        {
            while (char.IsWhiteSpace((char)bytes[position]) || bytes[position] == '#')
            {
                if (bytes[position] == '#')
                    while (bytes[position] != '\n') position++;
                position++;
            }
            var token = new StringBuilder();
            while (!char.IsWhiteSpace((char)bytes[position])) token.Append((char)bytes[position++]);
            return token.ToString();
        }
    }
}
