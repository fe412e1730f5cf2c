using System;
using System.Windows;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class PipeExtensions
    {
        /// <summary>
        /// Hands the value on to func: value.Pipe(f) is f(value), so calls read left to right.
        /// </summary>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> func)
        {
            return func(value);
        }

    }

    public static class RectExtensions
    {
        public static Point GetCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// The rectangle rounded to whole pixels.
        /// </summary>
        public static System.Drawing.Rectangle ToRectangle(this Rect rect)
        {
            return new System.Drawing.Rectangle((int)Math.Round(rect.X), (int)Math.Round(rect.Y), (int)Math.Round(rect.Width), (int)Math.Round(rect.Height));
        }
    }
}
