/*
 * Holds two shared instances that the static constructor creates before either property is first
 * read.
 */
namespace Zallenia
{

	public static class Globals
	{

		#region Constructors

		static Globals()
		{
			ThisAddIn = new _ThisAddIn();
			UIManager = new UIManager();
		}

		#endregion

		#region Properties and Indexers

		public static _ThisAddIn ThisAddIn { get; private set; }
		public static UIManager UIManager { get; private set; }

		#endregion
	}
}
