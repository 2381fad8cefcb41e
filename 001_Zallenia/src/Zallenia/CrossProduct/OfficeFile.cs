using System;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Zallenia.CrossProduct
{
	/// <summary>
	/// A Word document, an Excel workbook or a PowerPoint presentation
	/// </summary>
	public class OfficeFile
	{
		private readonly object file;
		private readonly int currentWordMode;

		/// <param name="version">The product's version, "15.0": Word's current compatibility mode is its major version, 15 at most</param>
		public OfficeFile(object file, string version)
		{
			this.file = file;
			currentWordMode = Math.Min(15, int.Parse(version.Split('.')[0]));
		}

		public string FullName()
		{
			if (file is Word.Document) return ((Word.Document)file).FullName;
			if (file is Excel.Workbook) return ((Excel.Workbook)file).FullName;
			return ((PowerPoint.Presentation)file).FullName;
		}

		/// <summary>
		/// True when the file is open in the format of an older version
		/// </summary>
		public bool IsCompatibilityMode()
		{
			if (file is Word.Document) return ((Word.Document)file).CompatibilityMode < currentWordMode;
			if (file is Excel.Workbook) return ((Excel.Workbook)file).Excel8CompatibilityMode;
			return FullName().EndsWith(".ppt", StringComparison.OrdinalIgnoreCase);
		}
	}

	public class ApplicationEventArgs : EventArgs
	{
		public OfficeFile File { get; private set; }

		public ApplicationEventArgs(OfficeFile file)
		{
			File = file;
		}
	}
}
