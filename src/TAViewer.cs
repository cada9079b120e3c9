// Shows one archive file, a decoded script a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TextPet
{
	public class TAViewer : Form
	{
		TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
		/// <summary>
		/// Until a table is loaded, every byte is shown as [XX].
		/// </summary>
		Dictionary<byte, string> table = new Dictionary<byte, string>();
		string file;

		public TAViewer(string[] args)
		{
			var menu = new MenuStrip();
			menu.Items.Add("Open archive", null, (s, e) => Open(path => file = path));
			menu.Items.Add("Open table", null, (s, e) => Open(path => table = MainWindow.Table(path)));
			Controls.Add(box);
			Controls.Add(menu);
			// The first command-line argument, if any, is opened as the archive.
			file = args.FirstOrDefault();
			Draw();
		}

		/// <summary>
		/// The chosen path is loaded and the view redrawn, but only when the dialog is confirmed.
		/// </summary>
		void Open(Action<string> load)
		{
			using (var dialog = new OpenFileDialog())
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					load(dialog.FileName);
					Draw();
				}
		}

		void Draw()
		{
			if (file == null)
				return;
			Text = Path.GetFileName(file);
			// The whole file is parsed as one archive at offset 0, which is the layout of the .bin
			// files that BulkExtract writes.
			var scripts = MainWindow.Scripts(File.ReadAllBytes(file), 0);
			box.Lines = scripts == null ? new[] { "Not a text archive." } : scripts.Select(s => MainWindow.Decode(s, table)).ToArray();
		}
	}
}
