// Stands in for Silverlight's System.Windows.Media and .Imaging: colours, brushes, images (kept by
// source, not decoded) and VisualTreeHelper, which the host walks the screen with.
using System;
using System.IO;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }

        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }

        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return ((FrameworkElement)reference).Kids.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).Kids[childIndex];
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Keeps its UriSource, or the bytes that SetSource reads.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        /// <summary>
        /// The host's view of a picture set from a stream.
        /// </summary>
        public byte[] Bytes { get; private set; }

        public void SetSource(Stream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Bytes = copy.ToArray();
        }
    }
}
