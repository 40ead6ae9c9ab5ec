/*
 * Small string helpers: cached number-to-string conversion, enumeration of set flags, and a
 * URL-escaped Base64 encoding with its inverse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FloodedRenderEngine.GameScreens.UI;

namespace SharedClasses
{
	public static class StringHelper
	{
		/// <summary>
		/// The cache grows by one entry for each distinct number and is never cleared.
		/// </summary>
		private static Dictionary<int, string> nrMemos = new Dictionary<int, string>();

		public static string GetNrString(int nr)
		{
			string nrString;
			if (!StringHelper.nrMemos.TryGetValue(nr, out nrString))
			{
				nrString = nr.ToString();
				StringHelper.nrMemos[nr] = nrString;
			}
			return nrString;
		}
		
		/// <summary>
		/// A zero-valued enum member is always yielded, because HasFlag with no bits set returns
		/// true.
		/// </summary>
		public static IEnumerable<Enum> GetFlags(Enum _input)
		{
			foreach (Enum value in Enum.GetValues(_input.GetType()))
			{
				if (_input.HasFlag(value))
				{
					yield return value;
				}
			}
			yield break;
		}
		
		public static byte[] FromWebSafeBase64(string websafebase64string)
		{
			// Reverses ToWebSafeBase64 by turning + back into %20 before unescaping.
			return Convert.FromBase64String(Uri.UnescapeDataString(websafebase64string.Replace("+", "%20")));
		}

		public static string ToWebSafeBase64(byte[] data)
		{
			return Uri.EscapeDataString(Convert.ToBase64String(data)).Replace("%20", "+");
		}
	}
}
