using System;
using Garmerel.Extension;
using UnityEngine;

namespace Garmerel.Utils
{
    public static class Extensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Java time stamps count milliseconds since the Unix epoch; the result is UTC.
        /// </summary>
        public static DateTime JavaTimeStampToDateTime(this double javaTimeStamp)
        {
            return Epoch.AddMilliseconds(javaTimeStamp);
        }

        /// <summary>
        /// "rrggbb" or "rrggbbaa"; alpha defaults to 1 and bad input gives a transparent black.
        /// </summary>
        public static Color ToColor(this string hex)
        {
            Color32 color;
            ColorPF.HexToColor(hex, out color);
            return color;
        }

        public static Color ToColor(int r, int g, int b, int a)
        {
            return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
        }

        /// <summary>
        /// Unix time in whole seconds.
        /// </summary>
        public static int GetTimestamp()
        {
            return (int)(DateTime.UtcNow - Epoch).TotalSeconds;
        }
    }
}
