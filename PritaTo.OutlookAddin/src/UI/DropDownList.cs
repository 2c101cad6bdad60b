/*
 * Makes a combo box that only allows picking from its list and draws each item itself. Each
 * entry's ToString text, or "(null)" for a null item, is drawn over the standard background with
 * ClearType text in the item's foreground color.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin.UI
{
	public class DropDownList : ComboBox
	{
		public DropDownList()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();

			if (e.State == DrawItemState.Focus)
			{
				e.DrawFocusRectangle();
			}

			int index = e.Index;
			// The index is -1 when the box paints with no item to show, such as an empty
			// selection, so only the background and focus are drawn then.
			if ((index < 0) || (index >= Items.Count))
			{
				return;
			}

			object item = Items[index];
			string text = (item == null) ? "(null)" : item.ToString();
			using (Brush brush = new SolidBrush(e.ForeColor))
			{
				e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(text, e.Font, brush, e.Bounds);
			}
		}
	}
}
