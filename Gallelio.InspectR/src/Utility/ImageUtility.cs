/*
 * Re-encodes JPEG photos so their pixels are upright and their shorter side is no longer than a
 * given limit, carrying the original EXIF metadata over, and separately writes GPS tags into a
 * photo. The resize-and-orient methods read the EXIF properties first and then decode the pixels
 * with SkiaSharp. They shrink the pixels with ResizeMaintainingAspectRatio, bake the EXIF
 * orientation into them with AutoOrient, encode a new JPEG and attach the edited original metadata
 * to it. The async and sync variants take the same steps. Each stream-returning method gives back
 * a new MemoryStream positioned at 0 that the caller owns, and none of them closes the input
 * stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ExifLibrary;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Extensions;
using SkiaSharp;
using Xamarin.Essentials;

namespace Gallelio.InspectR.Utility
{
    public static class ImageUtility
    {
        /// <summary>
        /// Reads the EXIF data from the stream's current position, so the caller must position the
        /// stream at the start of the image.
        /// </summary>
        public static async Task<Stream> InjectLocationAsync(Stream imageStream, Location location)
        {
            ImageFile imageFile = await ImageFile.FromStreamAsync(imageStream);
            var finalStream = new MemoryStream();

            imageFile.SetGpsTagsFromLocation(location);

            await imageFile.SaveAsync(finalStream);

            // Rewinds after writing so the caller reads the result from the beginning; otherwise
            // the stream would sit at its end and read as empty.
            finalStream.Seek(0, SeekOrigin.Begin);

            return finalStream;
        }

        /// <summary>
        /// Needs a readable, seekable stream because it is read twice, once for metadata and once
        /// for pixels. maxShortestSideLength caps the shorter side in pixels, and
        /// compressionQuality goes to SkiaSharp's JPEG encoder, which takes 0 to 100.
        /// </summary>
        public static async Task<Stream> ResizeAndOrientImageAsync(Stream imageStream, int maxShortestSideLength, int compressionQuality)
        {
            ImageFile imageFile = await ImageFile.FromStreamAsync(imageStream);
            // Parsing the EXIF data consumed the stream, so it is rewound before SKCodec reads the
            // same bytes as pixels.
            imageStream.Seek(0, SeekOrigin.Begin);
            using (var codec = SKCodec.Create(imageStream))
            {
                // SKCodec.Create yields null for data it cannot decode, and the null-conditional
                // turns that into a format mismatch, so undecodable input and non-JPEG input both
                // raise UnsupportedImageFormatException.
                if (codec?.EncodedFormat != SKEncodedImageFormat.Jpeg)
                    throw new UnsupportedImageFormatException("Only JPEG images are supported");

                // Resize happens before rotation, so maxShortestSideLength is measured on the
                // stored pixels. For a 90 degree origin the width and height then swap, but the
                // short side keeps the same length.
                // The decoded and resized bitmaps hold native pixel buffers, so they are disposed
                // too; both are the same bitmap when no resize is needed.
                using (SKBitmap decoded = SKBitmap.Decode(codec))
                using (SKBitmap resized = decoded.ResizeMaintainingAspectRatio(maxShortestSideLength, SKFilterQuality.High))
                using (SKImage image = resized.AutoOrient(codec.EncodedOrigin))
                await using (var imgstream = new MemoryStream())
                using (SKData useableData = image.Encode(SKEncodedImageFormat.Jpeg, compressionQuality))
                {
                    // The re-encoded JPEG is copied into a stream and rewound so ExifLibrary can
                    // parse it as a file whose properties are replaced below.
                    useableData.SaveTo(imgstream);
                    imgstream.Seek(0, SeekOrigin.Begin);
                    
                    var finalStream = new MemoryStream();

                    var tempImageFile = await ImageFile.FromStreamAsync(imgstream);
                    
                    // The pixels are now upright, so the old orientation tags no longer apply;
                    // keeping them would make viewers rotate the image a second time. Orientation
                    // is then set to Normal explicitly.
                    imageFile.Properties.Remove(ExifTag.Orientation);
                    imageFile.Properties.Remove(ExifTag.ThumbnailOrientation);
                    imageFile.Properties.Set(ExifTag.Orientation, Orientation.Normal);
                    
                    // The EXIF size fields take the final image size, already swapped for
                    // quarter-turn origins; e.g. a 4000x3000 photo stored sideways and capped at
                    // 1080 ends up 1080 wide and 1440 tall.
                    imageFile.Properties.Set(ExifTag.ImageWidth, image.Width);
                    imageFile.Properties.Set(ExifTag.ImageLength, image.Height);
                    
                    // Copy metadata from original image to compressed image, which is missing it due to compression/resizing.
                    tempImageFile.Properties.ClearAnd().AddRange(imageFile.Properties);

                    // Writes the re-encoded pixels together with the copied metadata into a fresh
                    // stream, which is rewound before it is returned.
                    await tempImageFile.SaveAsync(finalStream);

                    finalStream.Seek(0, SeekOrigin.Begin);

                    return finalStream;
                }
            }
        }

        /// <summary>
        /// Blocking counterpart of ResizeAndOrientImageAsync with the same steps, requirements and
        /// result; a change to one needs the same change in the other.
        /// </summary>
        public static Stream ResizeAndOrientImage(Stream imageStream, int maxShortestSideLength, int compressionQuality)
        {
            ImageFile imageFile = ImageFile.FromStream(imageStream);
            imageStream.Seek(0, SeekOrigin.Begin);
            using (var codec = SKCodec.Create(imageStream))
            {
                if (codec?.EncodedFormat != SKEncodedImageFormat.Jpeg)
                    throw new UnsupportedImageFormatException("Only JPEG images are supported");

                using (SKBitmap decoded = SKBitmap.Decode(codec))
                using (SKBitmap resized = decoded.ResizeMaintainingAspectRatio(maxShortestSideLength, SKFilterQuality.High))
                using (SKImage image = resized.AutoOrient(codec.EncodedOrigin))
                using (var imgstream = new MemoryStream())
                using (SKData useableData = image.Encode(SKEncodedImageFormat.Jpeg, compressionQuality))
                {
                    useableData.SaveTo(imgstream);
                    imgstream.Seek(0, SeekOrigin.Begin);

                    var finalStream = new MemoryStream();

                    var tempImageFile = ImageFile.FromStream(imgstream);

                    imageFile.Properties.Remove(ExifTag.Orientation);
                    imageFile.Properties.Remove(ExifTag.ThumbnailOrientation);
                    imageFile.Properties.Set(ExifTag.Orientation, Orientation.Normal);

                    imageFile.Properties.Set(ExifTag.ImageWidth, image.Width);
                    imageFile.Properties.Set(ExifTag.ImageLength, image.Height);

                    // Copy metadata from original image to compressed image, which is missing it due to compression/resizing.
                    tempImageFile.Properties.ClearAnd().AddRange(imageFile.Properties);

                    tempImageFile.Save(finalStream);

                    finalStream.Seek(0, SeekOrigin.Begin);

                    return finalStream;
                }
            }
        }

        /// <summary>
        /// Returns the very same bitmap when either side is already at or below the limit, so
        /// callers cannot assume they get a new bitmap. Otherwise the shorter side becomes exactly
        /// maxShortestSideLength, and the longer side is scaled by the same factor and truncated to
        /// an integer.
        /// </summary>
        public static SKBitmap ResizeMaintainingAspectRatio(this SKBitmap bitmap, int maxShortestSideLength, SKFilterQuality quality)
        {
            // Don't resize if already small enough
            if (bitmap.Width <= maxShortestSideLength || bitmap.Height <= maxShortestSideLength)
                return bitmap;

            // Example: 4000x3000 with a limit of 1080 is landscape, the factor is 1080/3000 =
            // 0.36, and the result is 1440x1080. A 4000x1000 bitmap comes back unchanged because
            // its height is already within the limit.
            SKSizeI newSize;
            // Square bitmaps fall to the else branch, where scaling by height gives the same
            // result as scaling by width.
            if (bitmap.Width < bitmap.Height) // Portrait
            {
                var scaleFactor = (float)maxShortestSideLength / bitmap.Width;
                newSize = new SKSizeI(width: maxShortestSideLength, height: (int)(bitmap.Height * scaleFactor));
            }
            else // Landscape or square
            {
                var scaleFactor = (float)maxShortestSideLength / bitmap.Height;
                newSize = new SKSizeI(width: (int)(bitmap.Width * scaleFactor), height: maxShortestSideLength);
            }

            return bitmap.Resize(newSize, quality);
        }

        /// <summary>
        /// Draws the bitmap onto a new raster surface through the transform that undoes its EXIF
        /// origin and returns a snapshot, so the image reads upright. The mirror and 180 degree
        /// cases keep the size, while the four quarter-turn cases swap width and height. Origins
        /// without a case, TopLeft included, are drawn unchanged.
        /// </summary>
        public static SKImage AutoOrient(this SKBitmap original, SKEncodedOrigin encodedOrigin)
        {
            int newWidth = original.Width, newHeight = original.Height;
            Action<SKCanvas> transformer = canvas => { }; // default no transformation

            switch (encodedOrigin)
            {
                // Each transform pivots on the centre of the output surface, so flipped or rotated
                // content stays inside the canvas.
                case SKEncodedOrigin.TopRight:
                    transformer = canvas => canvas.Scale(-1, 1, newWidth / 2, newHeight / 2);
                    break;

                case SKEncodedOrigin.BottomRight:
                    transformer = canvas => canvas.RotateDegrees(180, newWidth / 2, newHeight / 2);
                    break;

                case SKEncodedOrigin.BottomLeft:
                    transformer = canvas => canvas.Scale(1, -1, newWidth / 2, newHeight / 2);
                    break;

                // In the quarter-turn cases DrawBitmap stretches the bitmap into the swapped
                // rectangle. Because canvas operations concatenate, the later Scale acts on the
                // drawing first and undoes that stretch, and then the 90 degree rotation applies;
                // the signs of the two factors choose which mirror is added. Example: 400x300
                // gives a 300x400 surface, drawn at x*0.75 and y*4/3, scaled by 400/300 and
                // 300/400 back to 400x300, then rotated into 300x400.
                case SKEncodedOrigin.LeftTop:
                    newWidth = original.Height;
                    newHeight = original.Width;
                    transformer = canvas =>
                    {
                        canvas.RotateDegrees(90, newWidth / 2, newHeight / 2);
                        canvas.Scale(newHeight * 1.0f / newWidth, -newWidth * 1.0f / newHeight, newWidth / 2, newHeight / 2);
                    };
                    break;

                case SKEncodedOrigin.RightTop:
                    newWidth = original.Height;
                    newHeight = original.Width;
                    transformer = canvas =>
                    {
                        canvas.RotateDegrees(90, newWidth / 2, newHeight / 2);
                        canvas.Scale(newHeight * 1.0f / newWidth, newWidth * 1.0f / newHeight, newWidth / 2, newHeight / 2);
                    };
                    break;

                case SKEncodedOrigin.RightBottom:
                    newWidth = original.Height;
                    newHeight = original.Width;
                    transformer = canvas =>
                    {
                        canvas.RotateDegrees(90, newWidth / 2, newHeight / 2);
                        canvas.Scale(-newHeight * 1.0f / newWidth, newWidth * 1.0f / newHeight, newWidth / 2, newHeight / 2);
                    };
                    break;

                case SKEncodedOrigin.LeftBottom:
                    newWidth = original.Height;
                    newHeight = original.Width;
                    transformer = canvas =>
                    {
                        canvas.RotateDegrees(90, newWidth / 2, newHeight / 2);
                        canvas.Scale(-newHeight * 1.0f / newWidth, -newWidth * 1.0f / newHeight, newWidth / 2, newHeight / 2);
                    };
                    break;
            }

            var info = new SKImageInfo(newWidth, newHeight);

            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High })
            {
                transformer(surface.Canvas);
                // info.Rect covers the whole output, so the bitmap is stretched to it and the
                // transform set above decides where its pixels land.
                surface.Canvas.DrawBitmap(original, info.Rect, paint);
                surface.Canvas.Flush();

                // The snapshot is taken before the surface is disposed at the end of the using
                // block; it is what the caller receives and must dispose.
                return surface.Snapshot();
            }
        }
    }
}
