/*
 * Lets a form ask the user for a folder through the designer-namespace FolderBrowser, starting at
 * the desktop; one browser instance is kept per object and reconfigured on each call.
 */
using System.Windows.Forms.Design;

namespace FensaTo.net
{
	/// <summary>
	/// BrowseFolder の概要の説明です。
	/// </summary>
	public class BrowseFolder : FolderNameEditor
	{
		///<summary>フォルダ選択ダイアログ。</summary>
		private FolderNameEditor.FolderBrowser fb = new FolderNameEditor.FolderBrowser();

		public BrowseFolder()
		{}

		/// <summary>
		/// フォルダ選択ダイアログを開きます。
		/// </summary>
		/// <param name="description">ダイアログの先頭に表示するフォルダの説明。</param>
		/// <param name="owner">親ウィンドウ。</param>
		/// <returns>フォルダ名。</returns>
		public string BrowseDialog(string description, System.Windows.Forms.Form owner)
		{
			fb.Description = description;
			fb.StartLocation = FolderNameEditor.FolderBrowserFolder.Desktop;
			fb.Style = FolderNameEditor.FolderBrowserStyles.RestrictToDomain;

			if(fb.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK) {
				return fb.DirectoryPath;
			}
			// Any result other than OK yields an empty string, never null.
			return string.Empty;
		}
	}
}
