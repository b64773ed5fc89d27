/*
 * Converts between Unity colors and hex text. ToHex drops alpha and returns "#RRGGBB" in
 * uppercase. HexToColor parses exactly six or eight hex digits.
 */
using System;
using System.Text.RegularExpressions;
using Garmerel.Extension;
using UnityEngine;

namespace Garmerel.Extension
{
	public static class ColorPF
    {
		private const String hexRegex = "^#?(?:[0-9a-fA-F]{3,4}){1,2}$";
		
		public static String ToHex(Color color)
		{
			// The cast clamps each 0–1 channel and scales it to a byte from 0 to 255.
			Color32 color32 = (Color32)color;
			String hex = "#"+color32.r.ToString("X2")+color32.g.ToString("X2")+color32.b.ToString("X2"); 
			return hex;
		}

		/// <summary>
		/// "rrggbb" or "rrggbbaa", '#' optional; alpha defaults to ff. False, with a transparent
		/// black, for anything else.
		/// </summary>
		public static bool HexToColor(String hex, out Color32 color)
		{
			color = new Color32();
			if (!Regex.IsMatch(hex, hexRegex))
			{
				return false;
			}
			hex = hex.TrimStart('#');
			// The pattern also lets through 3, 4 and 7 digit strings such as "#fff", which this
			// check rejects.
			if (hex.Length != 6 && hex.Length != 8)
			{
				return false;
			}
			byte a = hex.Length == 8 ? Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
			color = new Color32(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), a);
			return true;
		}
	}
}
