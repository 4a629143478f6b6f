// Replacement for the maker's toolkit language translation, which this library cannot have: it
// holds no translations, so every text is its own translation.
namespace Torrimex.Toolkit.LanguageTranslation
{
	public static class LT
	{
		/// <summary>The text in the current language.</summary>
		public static string Get(string text)
		{
			return text;
		}
	}
}
