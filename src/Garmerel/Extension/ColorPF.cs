using System;
using Garmerel.Extension;
using UnityEngine;

namespace Garmerel.Extension
{
	public static class ColorPF
    {
		private const String hexRegex = "^#?(?:[0-9a-fA-F]{3,4}){1,2}$";
		
		public static String ToHex(Color color)
		{
			Color32 color32 = (Color32)color;
			// Alpha is dropped. Color(1, 0.5, 0) becomes "#FF8000" after rounding to bytes.
			String hex = "#"+color32.r.ToString("X2")+color32.g.ToString("X2")+color32.b.ToString("X2"); 
			return hex;
		}
	}
}
