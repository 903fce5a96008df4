using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quadconverter
{
	// main window: shows every log line while the converter runs, closes when it is done
	class Form1 : Form
	{
		public static Form1 form;
		private ListBox myList;

		public Form1()
		{
			Text = "Quadtransfer " + CConfig.Version;
			Size = new Size(700, 400);
			myList = new ListBox();
			myList.Dock = DockStyle.Fill;
			Controls.Add(myList);
		}

		// _type: 0 info, 1 warning, 2 fatal
		public void writeStr(string _msg, int _type)
		{
			myList.Items.Add(_msg);
			myList.TopIndex = myList.Items.Count - 1;
			Application.DoEvents();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Program.run();
			Close();
		}
	}
}
