/*
 * One shared instance looks up strings by key in the Setup.Strings resources of this assembly.
 */
using System.Resources;

namespace Setup.Core
{
	public class Localizer
	{
		public static readonly Localizer Instance = new Localizer();
		private ResourceManager m_strings = new ResourceManager("Setup.Strings", typeof(Localizer).Assembly);

		public string GetText(string key)
		{
			return m_strings.GetString(key);
		}
	}
}
