/*
 * Builds a Windows .ico file from square bitmaps. Adding an image validates it, copies its pixels
 * into a row-major array, optionally blends partly transparent pixels against a matte colour, and
 * stores the result with its target bit depth. Saving writes the icon header and one directory
 * entry per image, ordered by width, and then the image blocks. Each block is a 40-byte bitmap
 * info header followed by either a 256-colour palette with one index byte per pixel, or 4 bytes
 * per pixel. In both cases a 1-bit transparency mask follows. Saving does not change the stored
 * images, so it can be repeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// This class allows you to construct an icon from a set of bitmap images.  You can
    /// add images in various sizes and bits per pixel to the icon.  When you're finished,
    /// call the Save method to write the icon file to a stream. A matte (background
    /// color) can be given when the image has transparency because the Icon class doesn't support
    /// transparency or alpha blending for 32bpp images. Any partially transparent pixel
    /// is blended with the given matte color before it is written as an image into the icon
    /// file.
    /// </summary>
    internal class IconBuilder
    {

        /// <summary>
        /// Every accepted size is a multiple of 16. This keeps index rows free of padding and mask
        /// rows made of whole bytes.
        /// </summary>
        private readonly int[] ACCEPTABLE_SIZES = { 16, 32, 48, 64, 128, 256 };
        private readonly int[] ACCEPTABLE_BPP = { 8, 32 };

        /// <summary>
        /// Pixels holds Width×Width colours in row-major order, top row first, at index y*Width+x.
        /// </summary>
        private struct IconImage
        {
            public int BitsPerPixel { get; set; }
            public int Width { get; set; }
            public Color[] Pixels { get; set; }
        }

        /// <summary>
        /// Kept in insertion order; Save sorts by width when writing.
        /// </summary>
        private List<IconImage> _images = new List<IconImage>();

        public IconBuilder()
        {

        }

        /// <summary>
        /// Checks run in this order: width, bit depth, duplicate width-and-depth pair, then
        /// squareness. For example, a 20x20 image fails with "Invalid icon size", while a 32x16
        /// image passes the size check and fails with "Image must be square".
        /// </summary>
        public virtual void AddImage(Bitmap image, int bitsPerPixel, Color? matte)
        {

            if (!ACCEPTABLE_SIZES.Contains(image.Width))
                throw new ArgumentException("Invalid icon size: " + image.Width + "x" + image.Height);

            if (!ACCEPTABLE_BPP.Contains(bitsPerPixel))
                throw new ArgumentException("Invalid bits per pixel: " + bitsPerPixel);

            if (_images.Any(i => i.Width == image.Width && i.BitsPerPixel == bitsPerPixel))
                throw new ArgumentException("Icon already contains this image and bits per pixel.");

            if (image.Width != image.Height)
                throw new ArgumentException("Image must be square.");

            Color[] pixels = GetPixels(image);

            // A null matte leaves semi-transparent pixels with their original alpha.
            if (matte != null)
                pixels = MakePixelsMatted(pixels, (Color)matte);

            _images.Add(new IconImage()
            {
                BitsPerPixel = bitsPerPixel,
                Width = image.Width,
                Pixels = pixels
            });
        }

        /// <summary>
        /// Layout is a 6-byte header, one 16-byte directory entry per image, then the image blocks
        /// in the same order as the entries. The BinaryWriter is flushed but not disposed, so the
        /// stream stays open, positioned after the icon.
        /// </summary>
        public virtual void Save(Stream outputStream)
        {
            BinaryWriter writer = new BinaryWriter(outputStream);

            writer.Write((ushort)0); // Must be 0x0000

            writer.Write((ushort)1); // 1 means Icon

            writer.Write((ushort)_images.Count);

            // The first image block begins right after the directory. For example, with two images
            // the offset is 2*16+6 = 38, and the second block starts at 38 plus the first block's
            // length.
            int imageDataOffset = _images.Count * 16 + 6;

            List<byte[]> imageData = new List<byte[]>();
            // Each block is built before its entry is written because the entry needs the block's
            // length. OrderBy is stable, so images of equal width keep their insertion order.
            foreach (IconImage image in _images.OrderBy(i => i.Width))
            {
                byte[] newImageData = GetImageData(image);
                imageData.Add(newImageData);

                // A width of 256 cast to byte wraps to 0, which the icon format reads as 256.
                writer.Write((byte)image.Width);
                writer.Write((byte)image.Width);
                switch (image.BitsPerPixel)
                {
                    case 8:
                        writer.Write((byte)255);
                        break;
                    case 32:
                        writer.Write((byte)0);
                        break;
                    default:
                        throw new InvalidOperationException("Invalid bpp: " + image.BitsPerPixel);
                }

                // A reserved zero byte, then one colour plane and the bit depth.
                writer.Write((byte)0);

                writer.Write((ushort)1);

                writer.Write((ushort)image.BitsPerPixel);

                writer.Write(newImageData.Length);

                writer.Write(imageDataOffset);
                // The offset advances by this block's length, so the next entry points directly
                // after it.
                imageDataOffset += newImageData.Length;
            }

            // Blocks are written after all directory entries and in the same order, which keeps
            // the recorded offsets correct.
            foreach (byte[] data in imageData)
                writer.Write(data);

            writer.Flush();
        }

        /// <summary>
        /// Each block is built in its own MemoryStream so its length is known in advance; an
        /// unsupported bit depth throws.
        /// </summary>
        private byte[] GetImageData(IconImage image)
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(outputStream);

                switch (image.BitsPerPixel)
                {
                    case 8:
                        Write8bppImage(image, writer);
                        break;

                    case 32:
                        Write32bppImage(image, writer);
                        break;

                    default:
                        throw new InvalidOperationException("Unsupported bits per pixel: " + image.BitsPerPixel);
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Reduces the image to a 256-entry palette, maps every pixel to its nearest palette
        /// colour, and then writes the header, palette, index rows and mask.
        /// </summary>
        private void Write8bppImage(IconImage image, BinaryWriter writer)
        {
            int width = image.Width;

            Color[] palette = GetPalette(image.Pixels, 256);

            Color[] convertedPixels = MakePixelsUsePalette(image.Pixels, palette);

            byte[] xor = MakeXOR8bpp(convertedPixels, width, palette);
            // The mask reads alpha from the original pixels, because a pixel's palette colour is
            // chosen by RGB distance alone and may carry a different alpha.
            byte[] and = MakeAND8bpp(image.Pixels, width);

            // Info header
            writer.Write(40); // biSize
            writer.Write(width); // biWidth
            // The height is doubled because it covers both the colour rows and the mask rows, as
            // icon bitmaps require.
            writer.Write(width * 2); // biHeight
            writer.Write((short)1); // biPlanes
            writer.Write((short)8); // biBitCount
            writer.Write(0); // biCompression
            // Example for 16x16: 16 rows of 16 index bytes make 256 bytes, plus 16 mask rows of 4
            // bytes make 64, for a total of 320.
            writer.Write(xor.Length + and.Length); // biSizeImage
            writer.Write(0); // biXPelsPerMeter
            writer.Write(0); // biYPelsPerMeter
            writer.Write(0); // biClrUsed
            writer.Write(0); // biClrImportant

            // Palette
            foreach (Color color in palette)
            {
                // Palette entries are stored as blue, green, red and a zero byte, and alpha is not
                // kept. The 256 entries take 1024 bytes.
                writer.Write(color.B);
                writer.Write(color.G);
                writer.Write(color.R);
                writer.Write((byte)0);
            }

            writer.Write(xor);
            writer.Write(and);
        }

        /// <summary>
        /// Only pixels with alpha strictly between 0 and 255 are blended. Fully transparent pixels
        /// keep alpha 0, so they still set mask bits. For example, alpha 128 gives a blend factor
        /// of 128/255 ≈ 0.502.
        /// </summary>
        private Color[] MakePixelsMatted(Color[] pixels, Color matte)
        {
            Color[] returnValue = new Color[pixels.Length];

            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                if (c.A > 0 && c.A < 0xFF)
                {
                    double alpha = c.A / (double)0xFF;
                    Color color = ColorExtensions.Blend(c, matte, alpha);
                    returnValue[i] = color;
                }
                else
                {
                    returnValue[i] = c;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Counts each distinct colour, keeps the maxColors-2 most frequent, inserts black at index
        /// 0 and white at index 1, then pads with black up to maxColors. For example, a
        /// three-colour image yields black, white, its three colours and 251 more blacks. Colours
        /// are distinct by full ARGB value, so the same RGB with different alpha counts separately.
        /// With 256 entries at most 254 image colours survive; the rest are mapped to their nearest
        /// kept colour.
        /// </summary>
        private Color[] GetPalette(Color[] pixels, int maxColors)
        {
            System.Collections.Generic.Dictionary<Color, int> colorCounts =
                new System.Collections.Generic.Dictionary<Color, int>();

            foreach (Color c in pixels)
            {
                int count;
                if (colorCounts.TryGetValue(c, out count))
                {
                    count++;
                    colorCounts[c] = count;
                }
                else
                {
                    colorCounts[c] = 1;
                }
            }

            List<Color> colorList = colorCounts
                .OrderByDescending(kv => kv.Value)
                .Select(kv => kv.Key)
                .Take(maxColors - 2)
                .ToList();
            colorList.Insert(0, Color.Black);
            colorList.Insert(1, Color.White);

            while (colorList.Count < maxColors)
                colorList.Add(Color.Black);

            return colorList.ToArray();
        }

        /// <summary>
        /// Picks the palette entry with the smallest sum of absolute red, green and blue
        /// differences, ignoring alpha. For example, (10,20,30) is 60 from black and 705 from
        /// white. OrderBy is stable, so on a tie the earlier entry wins. The whole palette is
        /// sorted for every pixel.
        /// </summary>
        private Color[] MakePixelsUsePalette(Color[] pixels, Color[] palette)
        {
            Color[] returnValue = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color pixel = pixels[i];

                Color closestPixel =
                    palette.OrderBy(p => Math.Abs(pixel.R - p.R) + Math.Abs(pixel.G - p.G) + Math.Abs(pixel.B - p.B))
                    .First();

                returnValue[i] = closestPixel;
            }

            return returnValue;
        }

        private byte[] MakeXOR8bpp(Color[] pixels, int width, Color[] palette)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // One index byte per pixel, so the padding is width % 4, which is zero for
                    // every accepted size.
                    int packPerByte = 8 / 8;

                    int paddingBytes = width / packPerByte % 4;
                    if (paddingBytes > 0)
                        paddingBytes = 4 - paddingBytes;

                    // Rows are written from the bottom row up, the order bitmap data with a
                    // positive height uses.
                    for (int y = width - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            Color pixel = pixels[y * width + x];
                            // Exact Color equality finds the index, which works because every
                            // converted pixel is itself a palette entry. Repeated black entries
                            // resolve to the first, index 0.
                            int index = palette.IndexWhere(c => pixel == c);

                            if (index == -1)
                                throw new ArgumentException("Palette does not contain all the colors in the givin image.");

                            writer.Write((byte)index);
                        }

                        if (paddingBytes > 0)
                            writer.Write(new byte[paddingBytes]);
                    }

                    writer.Flush();

                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// One bit per pixel, most significant bit first, set where the pixel's alpha is 0. Rows go
        /// bottom-up and are padded to 4 bytes. For example, width 16 gives 2 bytes plus 2 padding,
        /// and width 48 gives 6 bytes plus 2 padding, for 8.
        /// </summary>
        private byte[] MakeAND8bpp(Color[] pixels, int width)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // We always return rows that are aligned on 32 bit boundaries.
                    int packPerByte = 8;

                    int paddingBytes = width / packPerByte % 4;
                    if (paddingBytes > 0)
                        paddingBytes = 4 - paddingBytes;

                    for (int y = width - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < width; x += 8)
                        {
                            byte b = 0;
                            // The bound on x + i handles widths that are not multiples of 8 by
                            // leaving the unused low bits clear; accepted sizes never hit that
                            // case.
                            for (int i = 0; i < 8 && (x + i) < width; i++)
                            {
                                Color pixel = pixels[y * width + x + i];

                                if (pixel.A == 0)
                                    b = (byte)(b | (1 << (7 - i)));
                            }
                            writer.Write(b);
                        }

                        if (paddingBytes > 0)
                            writer.Write(new byte[paddingBytes]);
                    }

                    writer.Flush();

                    return stream.ToArray();
                }
            }
        }

        private void Write32bppImage(IconImage image, BinaryWriter writer)
        {
            int width = image.Width;

            // This is a pixel count, not a byte count; biSizeImage multiplies it by 4.
            int dataLength = width * width; // 32-bits per color

            int andBytesPerRow = width / 8; // 1-bits per pixel

            // For example, width 16 gives 2 bytes, rounded up to 4; width 48 gives 6, rounded up
            // to 8.
            if (andBytesPerRow % 4 != 0)
                andBytesPerRow += (4 - andBytesPerRow % 4); // Make sure this is a multiple of 4

            // Info header
            writer.Write(40); // biSize
            writer.Write(width); // biWidth
            writer.Write(width * 2); // biHeight
            writer.Write((short)1); // biPlanes
            writer.Write((short)32); // biBitCount
            writer.Write(0); // biCompression
            // For example, width 32 gives 1024*4 + 4*32 = 4224.
            writer.Write(dataLength * 4 + (andBytesPerRow * width)); // biSizeImage
            writer.Write(new byte[16]); // The rest of the structure is not necessary for icons

            Color[] pixels = image.Pixels;

            // Write xor mask
            for (int y = width - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    Color pixel = pixels[y * width + x];
                    // ToArgb written little-endian lands as blue, green, red, alpha bytes, the
                    // order used for 32-bit bitmap pixels. A fully transparent pixel is written as
                    // zero whatever its RGB.
                    if (pixel.A > 0)
                        writer.Write(pixel.ToArgb());
                    else
                        writer.Write((uint)0); // Transparent
                }
            }

            // Write and mask
            for (int y = width - 1; y >= 0; y--)
            {
                for (int x = 0; x < width / 8; x++)
                {
                    byte b = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        Color pixel = pixels[y * width + x * 8 + i];
                        if (pixel.A == 0)
                            b = (byte)(b | (1 << (7 - i)));
                    }

                    writer.Write(b);
                }

                // For accepted sizes width/8 is 2, 4, 6, 8, 16 or 32, so the remainder is 0 or 2.
                // Adding that many zero bytes brings each mask row to a multiple of 4, matching
                // andBytesPerRow in the header.
                for (int i = 0; i < (width / 8) % 4; i++)
                    writer.Write((byte)0);
            }
        }

        /// <summary>
        /// Reads with GetPixel column by column but stores row-major at y*Width+x, the indexing
        /// every other method uses.
        /// </summary>
        private static Color[] GetPixels(Bitmap image)
        {
            Color[] returnValue = new Color[image.Width * image.Height];

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    returnValue[y * image.Width + x] = image.GetPixel(x, y);
                }
            }

            return returnValue;
        }
    }

    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Returns the zero-based position of the first element that satisfies the predicate,
        /// stopping there, or -1 if none does.
        /// </summary>
        public static int IndexWhere<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            IEnumerator<TSource> enumerator = source.GetEnumerator();

            int index = 0;

            while (enumerator.MoveNext())
            {
                TSource item = enumerator.Current;
                if (predicate(item))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Same as the other overload, except the predicate also receives each element's position.
        /// </summary>
        public static int IndexWhere<TSource>(this IEnumerable<TSource> source, Func<TSource, int, bool> predicate)
        {
            IEnumerator<TSource> enumerator = source.GetEnumerator();

            int index = 0;

            while (enumerator.MoveNext())
            {
                TSource item = enumerator.Current;
                if (predicate(item, index))
                    return index;
                index++;
            }

            return -1;
        }
    }
}
