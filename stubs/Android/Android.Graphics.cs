// Stand-in for Android.Graphics: colours and drawables; decoding, rotating and compressing bitmaps hand on to ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public static Color Transparent => new Color(0);
        public static Color Black => Rgb(0, 0, 0);
        public static Color Green => Rgb(0, 128, 0);
        public static Color DarkGray => Rgb(169, 169, 169);

        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);

        public static implicit operator int(Color color) => color.argb;
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
    }

    public enum TypefaceStyle { Normal }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Degrees { get; private set; }

        public void SetRotate(float degrees) => Degrees = degrees;
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg }

        readonly Image image;

        internal Bitmap(Image image) { this.image = image; }

        public int Width => image.Width;
        public int Height => image.Height;

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) =>
            new Bitmap(source.image.Clone(c => c.Crop(new Rectangle(x, y, width, height)).Rotate(m?.Degrees ?? 0)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            image.SaveAsJpeg(stream, new JpegEncoder { Quality = quality });
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Null when the file cannot be decoded, or when only its size was asked for.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            try
            {
                if (opts?.InJustDecodeBounds == true)
                {
                    var info = Image.Identify(pathName);
                    (opts.OutWidth, opts.OutHeight) = (info.Width, info.Height);
                    return null;
                }
                var image = Image.Load(pathName);
                var sample = Math.Max(opts?.InSampleSize ?? 1, 1);
                // Divides by the exact sample size, so 3 gives a third; Android rounds it down to
                // a power of two, so 3 acts as 2.
                if (sample > 1)
                    image.Mutate(c => c.Resize(image.Width / sample, image.Height / sample));
                if (opts != null)
                    (opts.OutWidth, opts.OutHeight) = (image.Width, image.Height);
                return new Bitmap(image);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType { Rectangle }

    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation { LeftRight, RightLeft }

        public GradientDrawable() { }
        public GradientDrawable(Orientation orientation, int[] colors) { }

        /// <summary>
        /// Empty bodies store nothing, whereas Android applies the radius, stroke and shape.
        /// </summary>
        public void SetCornerRadius(float radius) { }
        public void SetStroke(int width, int color) { }
        public void SetShape(ShapeType shape) { }
    }
}
