using System.IO;
using WF = System.Windows.Forms;

namespace OTK3.io
{
	/// <summary>
	/// Modal system open/save dialogs. filter is a pattern like "*.pbl"; name suggests the file
	/// (a bare name or a path). They return false when cancelled.
	/// </summary>
	class GenericFileDialogs
	{
		public bool openDlg(out string file, string name, string filter)
		{
			return show(new WF.OpenFileDialog(), out file, name, filter);
		}

		public bool saveDlg(out string file, string name, string filter)
		{
			return show(new WF.SaveFileDialog(), out file, name, filter);
		}

		bool show(WF.FileDialog dlg, out string file, string name, string filter)
		{
			using (dlg)
			{
				dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(name));
				dlg.FileName = Path.GetFileName(name);
				dlg.Filter = filter + "|" + filter;
				dlg.DefaultExt = Path.GetExtension(filter).TrimStart('.');
				bool ok = dlg.ShowDialog() == WF.DialogResult.OK;
				file = ok ? dlg.FileName : null;
				return ok;
			}
		}
	}
}
