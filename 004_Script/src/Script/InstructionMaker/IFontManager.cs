using System.Collections.Generic;
using UnityEngine;

namespace Script.InstructionMaker
{
	/// <summary>
	/// Every font lookup keys on family name plus FontStyle. Size defaults to 16 throughout.
	/// </summary>
	public interface IFontManager
	{
		List<string> FontFamilyList { get; }

		FontStyle GetFirstFontStyle(string fontFamily);

		/// <summary>
		/// Converts family + style -> font full name
		/// </summary>
		string GetFontName(string fontFamily, FontStyle fontStyle);

		/// <summary>
		/// Uses the same defaults as GetFont: Normal style at size 16.
		/// </summary>
		void ChangeFontForLabel(UILabel label, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);

		/// <summary>
		/// Gets a unity Font object based on fontFamily, fontStyle & fontSize
		/// </summary>
		Font GetFont(string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);

		/// <summary>
		/// Gets the length of a string (width) for a given font informations in pixels
		/// </summary>
		int GetTextWidth(string text, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);
	}

}
