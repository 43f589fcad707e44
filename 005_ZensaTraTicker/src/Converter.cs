/*
 * Turns bitmaps into per-universe channel data using the pixel list of an output patch. Each
 * patched pixel names a universe, a start channel, an LED type and a bitmap position. Callers
 * either allocate arrays with CreateStreamFrameBuffer and refill them each frame with
 * FillFrameBuffer, or let WriteBitmapToStream build each universe's channels and pass them to a
 * StreamingFileWriter. Every path first copies the bitmap into a ByteBitmap, a 24-bit snapshot
 * addressed at Y * Stride + X * 3. It then reads each pixel's colour bytes in the order its LED
 * type requires, and single-channel types get a weighted grey value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ZensaTra.StreamingFile;
using sspatch = ZensaTra.Patch;

namespace ZensaTra.Ticker
{
    public class BitmapToStreamConverter
    {
        private sspatch.OutputPatch _patch;

        public BitmapToStreamConverter(string patchFile, string patchName, Size resolution)
        {
            _patch = sspatch.PatchFile.GetPatch(patchFile, patchName, resolution.Width, resolution.Height);
        }

        public BitmapToStreamConverter(string patchFile, sspatch.OutputPatchInfo patch)
        {
            _patch = sspatch.PatchFile.GetPatch(patchFile, patch);
        }

        public BitmapToStreamConverter(sspatch.OutputPatch patch)
        {
            _patch = patch;
        }

        /// <summary>
        /// Allocates one zeroed byte array per universe, keyed by universe number, for use with
        /// FillFrameBuffer. Pixels must be grouped by universe, because a universe that reappears
        /// after another one is added a second time and Dictionary.Add throws. With no pixels at
        /// all, the result holds a single entry for universe -1 of length 1.
        /// </summary>
        public Dictionary<int, byte[]> CreateStreamFrameBuffer()
        {
            Dictionary<int, byte[]> buffer = new Dictionary<int, byte[]>();
            int lastuniverse = -1;
            int maxChannel = 0;
            foreach (var pixel in _patch.Pixels)
            {
                // A change of universe closes the previous one, whose array is sized from the
                // highest channel seen so far; the last universe is added after the loop.
                if (pixel.Universe != lastuniverse)
                {
                    if (lastuniverse != -1)
                    {
                        buffer.Add(lastuniverse, new byte[maxChannel + 1]);
                    }
                    lastuniverse = pixel.Universe;
                }
                // maxChannel keeps at least the highest index a fill method writes for this pixel,
                // so an array length of maxChannel + 1 holds it.
                switch (pixel.Type)
                {
                    case sspatch.LEDType.RGB:
                        maxChannel = Math.Max(maxChannel, pixel.Channel + 2);
                        break;
                    case sspatch.LEDType.BGR:
                        maxChannel = Math.Max(maxChannel, pixel.Channel + 3);
                        break;
                    default:
                        maxChannel = Math.Max(maxChannel, pixel.Channel);
                        break;
                }
            }
            // Only the final universe is capped here, at index 513 and a 514-byte array. For
            // example, an RGB pixel at channel 510 gives maxChannel 512 and a 513-byte array.
            maxChannel = Math.Min(maxChannel, 513);
            buffer.Add(lastuniverse, new byte[maxChannel + 1]);
            return buffer;
        }

        /// <summary>
        /// Writes the colours of bmp into arrays already present in buffer, such as those from
        /// CreateStreamFrameBuffer; a patched universe missing from buffer makes the indexer throw
        /// KeyNotFoundException. Channels of pixels that lie outside the bitmap are not touched and
        /// keep their previous values.
        /// </summary>
        public void FillFrameBuffer(Dictionary<int, byte[]> buffer, Bitmap bmp)
        {
            ByteBitmap bmpData = ByteBitmap.CreateFromBitmap(bmp);
            int lastuniverse = -1;
            byte[] bufferuni = null;
            int width = bmp.Width;
            int height = bmp.Height;
            foreach (var pixel in _patch.Pixels)
            {
                // The current universe's array is looked up only when the universe changes, so a
                // run of pixels in one universe reuses it.
                if (pixel.Universe != lastuniverse)
                {
                    lastuniverse = pixel.Universe;
                    bufferuni = buffer[lastuniverse];
                }
                // Patch positions at or beyond the bitmap's width or height are skipped rather
                // than read.
                if (pixel.Position.X < width && pixel.Position.Y < height)
                {
                    // Rows are Stride bytes apart, which can include padding, and each pixel takes
                    // three bytes; X 4, Y 2 and Stride 48 give offset 2 * 48 + 4 * 3 = 108.
                    int bmppos = pixel.Position.Y * bmpData.Stride + pixel.Position.X * 3;
                    // In a Format24bppRgb snapshot each pixel's bytes lie in memory as blue,
                    // green, red, so offset + 2 is red. The limits on Channel keep every write at
                    // index 512 or below: RGB writes up to Channel + 2, BGR up to Channel + 2 with
                    // a lower limit, and single channels up to 512.
                    if (pixel.Type == sspatch.LEDType.RGB && pixel.Channel < 511) {   //igrnore faulty values
                        // Bytes are written as R, G, B; the BGR branch writes B, G, R.
                        bufferuni[pixel.Channel] = bmpData.Data[bmppos + 2];
		                bufferuni[pixel.Channel + 1] = bmpData.Data[bmppos + 1];
		                bufferuni[pixel.Channel + 2] = bmpData.Data[bmppos];
	                } else if(pixel.Type == sspatch.LEDType.BGR && pixel.Channel < 510) {
                        bufferuni[pixel.Channel] = bmpData.Data[bmppos];
		                bufferuni[pixel.Channel + 1] = bmpData.Data[bmppos + 1];
		                bufferuni[pixel.Channel + 2] = bmpData.Data[bmppos + 2];
	                } else if(pixel.Channel < 513) {
		                bufferuni[pixel.Channel] = ConvertRGBToMonochrome(bmpData.Data, bmppos);
	                }
                }
            }
        }

        /// <summary>
        /// Same mapping as the dictionary overload, but it indexes buffer by universe number
        /// directly. buffer must hold an array at every patched universe index, each long enough
        /// for that universe's channels, and pixels need not be grouped by universe.
        /// </summary>
        public void FillFrameBuffer(byte[][] buffer, Bitmap bmp)
        {
            ByteBitmap bmpData = ByteBitmap.CreateFromBitmap(bmp);
            int width = bmp.Width;
            int height = bmp.Height;
            foreach (var pixel in _patch.Pixels)
            {
                if (pixel.Position.X < width && pixel.Position.Y < height)
                {
                    int bmppos = pixel.Position.Y * bmpData.Stride + pixel.Position.X * 3;
                    if (pixel.Type == sspatch.LEDType.RGB && pixel.Channel < 511) {   //igrnore faulty values
                        buffer[pixel.Universe][pixel.Channel] = bmpData.Data[bmppos + 2];
		                buffer[pixel.Universe][pixel.Channel + 1] = bmpData.Data[bmppos + 1];			
		                buffer[pixel.Universe][pixel.Channel + 2] = bmpData.Data[bmppos];
	                } else if(pixel.Type == sspatch.LEDType.BGR && pixel.Channel < 510) {
                        buffer[pixel.Universe][pixel.Channel] = bmpData.Data[bmppos];
		                buffer[pixel.Universe][pixel.Channel + 1] = bmpData.Data[bmppos + 1];			
		                buffer[pixel.Universe][pixel.Channel + 2] = bmpData.Data[bmppos + 2];
	                } else if(pixel.Channel < 513) {
		                buffer[pixel.Universe][pixel.Channel] = ConvertRGBToMonochrome(bmpData.Data, bmppos);
	                }
                }
            }
        }

        public void WriteBitmapToStream(uint time, System.Drawing.Bitmap bmp, StreamingFileWriter streamWriter, bool singleUniverse)
        {
            WriteBitmapToStream(time, ByteBitmap.CreateFromBitmap(bmp), streamWriter, singleUniverse);
        }

        /// <summary>
        /// Fills one 513-byte scratch array per universe and passes it to writeDMXData with start 1
        /// and the highest index written. This happens when the universe changes and once more
        /// after the loop for the last universe. With singleUniverse set, only the first universe's
        /// pixels are mapped: the loop stops at the first change and the data goes out under
        /// universe number 0xFFFF.
        /// </summary>
        internal void WriteBitmapToStream(uint time, ByteBitmap bmp, StreamingFileWriter streamWriter, bool singleUniverse)
        {
            byte[] values = new byte[513];
            int lastuniverse = -1;
            int maxChannel = 0;
            foreach (var pixel in _patch.Pixels)
            {
                if (pixel.Universe != lastuniverse)
                {
                    if (lastuniverse != -1)
                    {
                        if (singleUniverse)
                        {
                            break;
                        }
                        streamWriter.writeDMXData(time, (ushort)lastuniverse, values, 1, maxChannel);
                    }
                    // Clearing between universes keeps the previous universe's channel values out
                    // of the next one's data.
                    Array.Clear(values, 0, values.Length);
                    lastuniverse = pixel.Universe;
                }
                if (pixel.Position.X < bmp.Width && pixel.Position.Y < bmp.Height)
                {
                    int pos = pixel.Position.Y * bmp.Stride + pixel.Position.X * 3;
                    if (pixel.Type == sspatch.LEDType.RGB && pixel.Channel < 511) //igrnore faulty values
                    {
                        values[pixel.Channel] = bmp.Data[pos + 2];
                        values[pixel.Channel + 1] = bmp.Data[pos + 1];
                        values[pixel.Channel + 2] = bmp.Data[pos];
                        maxChannel = Math.Max(maxChannel, pixel.Channel + 2);
                    }
                    else if (pixel.Type == sspatch.LEDType.BGR && pixel.Channel < 510)
                    {
                        values[pixel.Channel] = bmp.Data[pos];
                        values[pixel.Channel + 1] = bmp.Data[pos + 1];
                        values[pixel.Channel + 2] = bmp.Data[pos + 2];
                        maxChannel = Math.Max(maxChannel, pixel.Channel + 3);
                    }
                    else if (pixel.Channel < 513)
                    {
                        values[pixel.Channel] = ConvertRGBToMonochrome(bmp.Data, pos);
                        maxChannel = Math.Max(maxChannel, pixel.Channel);
                    }
                }
            }
            streamWriter.writeDMXData(time, (ushort)(singleUniverse ? 0xFFFF : lastuniverse), values, 1, maxChannel);
        }

        /// <summary>
        /// Weighted grey from one 24-bit pixel: the blue, green and red bytes get weights 29, 150
        /// and 76, which sum to 255, and the shift divides by 256. White gives 255 * 255 &gt;&gt; 8
        /// = 254.
        /// </summary>
        private static byte ConvertRGBToMonochrome(byte[] frameBuffer, int pos)
        {
            return (byte)((frameBuffer[pos + 0] * 29 + frameBuffer[pos + 1] * 150 + frameBuffer[pos + 2] * 76) >> 8);
        }            
    }

    /// <summary>
    /// Managed copy of a bitmap's pixels, with the stride and size needed to address them, so the
    /// mapping loops read a plain array instead of locked memory.
    /// </summary>
    internal class ByteBitmap
    {
        private byte[] _imgData;
        private int _stride;
        private int _width;
        private int _height;

        public byte[] Data { get { return _imgData; } }
        public int Stride { get { return _stride; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }

        internal ByteBitmap(byte[] data, int stride, int width, int height)
        {
            _imgData = data;
            _stride = stride;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Locks the whole bitmap as 24 bits per pixel, which makes GDI+ convert other pixel
        /// formats, then copies Stride * Height bytes and unlocks. Because the bytes are copied,
        /// the returned object does not depend on the bitmap afterwards.
        /// </summary>
        internal static ByteBitmap CreateFromBitmap(Bitmap bmp)
        {
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(new System.Drawing.Point(0, 0), bmp.Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            IntPtr imgPtr = data.Scan0;
            int size = data.Stride * bmp.Height;
            byte[] imgData = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(imgPtr, imgData, 0, size);

            ByteBitmap ret = new ByteBitmap(imgData, data.Stride, bmp.Width, bmp.Height);
            bmp.UnlockBits(data);
            return ret;
        }

    }
}
