using System;

namespace Gallelio.InspectR.Exceptions
{
    /// <summary>
    /// Thrown when an image is not in a format the app can read.
    /// </summary>
    public class UnsupportedImageFormatException : Exception
    {
        public UnsupportedImageFormatException(string message)
            : base(message)
        {
        }
    }
}
