using System.Drawing;
using System.Windows.Forms;

namespace WebUtils
{
	/// <summary>
	/// Small window that shows one of the customer assistant's texts
	/// </summary>
	internal class CustomerAssistant : Form
	{
		public CustomerAssistant(string text)
		{
			Label label = new Label();
			label.Text = text;
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(label);
			Text = "Customer assistant";
			ClientSize = new Size(300, 100);
			ShowInTaskbar = false;
		}
	}
}
