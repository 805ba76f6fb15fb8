/*
 * Holds one shared I18n instance and lists two locales, en-US and pl-PL.
 */
using Assets.Scripts.Managers;

namespace Language {
	public class I18n : Mgl.I18n {
		protected static readonly I18n instance = new I18n();
		protected static string[] locales = {"en-US", "pl-PL"};
		public static I18n Instance { get { return instance; } }
	}
}
