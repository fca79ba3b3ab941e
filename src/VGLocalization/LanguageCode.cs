using System;
using UnityEngine;

namespace VGLocalization
{
	/// <summary>
	/// The spoken language of a table. None is 0, like CountryCode and PlatformCode.
	/// </summary>
	public enum LanguageCode
	{
		None = 0,
		EN,
		DE,
		FR,
		ES,
		PT,
		RU,
	}

	public static class LanguageCodeExtensions
	{
		/// <summary>
		/// Languages without a table give None, which GetSystemLanguage then resolves further.
		/// </summary>
		public static LanguageCode ToLanguageCode(this SystemLanguage a_Language)
		{
			switch(a_Language)
			{
				case SystemLanguage.English:
					return LanguageCode.EN;

				case SystemLanguage.German:
					return LanguageCode.DE;

				case SystemLanguage.French:
					return LanguageCode.FR;

				case SystemLanguage.Spanish:
					return LanguageCode.ES;

				case SystemLanguage.Portuguese:
					return LanguageCode.PT;

				case SystemLanguage.Russian:
					return LanguageCode.RU;

				default:
					return LanguageCode.None;
			}
		}

		/// <summary>
		/// Case-insensitive match of a two-letter ISO 639-1 code ("en", "DE") against the enum
		/// names. No match gives None.
		/// </summary>
		public static LanguageCode ToLanguageCode(this string a_TwoLetterIso)
		{
			string language = a_TwoLetterIso.ToUpper();

			foreach(LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
			{
				if(code != LanguageCode.None && code.ToString() == language)
				{
					return code;
				}
			}

			return LanguageCode.None;
		}
	}
}
