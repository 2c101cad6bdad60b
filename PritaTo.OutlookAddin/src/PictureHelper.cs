/*
 * Prepares bitmaps for Office pictures by splitting alpha into an opaque image and a separate
 * mask, and by wrapping a bitmap as an OLE IPictureDisp.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin
{
	public class PictureHelper
	{
		public static Bitmap RemoveMask(Bitmap bmp, Color matte)
		{
			Bitmap output = (Bitmap)bmp.Clone();
			for (int x = 0; x < bmp.Width; x++)
			{
				for (int y = 0; y < bmp.Height; y++)
				{
					Color pre = bmp.GetPixel(x, y);
					output.SetPixel(x, y, Color.FromArgb(255, pre.R, pre.G, pre.B));
				}
			}
			return output;
		}

		public static Bitmap GetMaskFromAlpha(Bitmap bmp)
		{
			Bitmap output = (Bitmap)bmp.Clone();
			for (int x = 0; x < bmp.Width; x++)
			{
				for (int y = 0; y < bmp.Height; y++)
				{
					Color pre = bmp.GetPixel(x, y);
					// Alpha becomes inverted grey: A=0 gives white (255), A=255 gives black (0),
					// A=128 gives 127.
					byte palpha = (byte)(255 - pre.A);
					output.SetPixel(x, y, Color.FromArgb(255, palpha, palpha, palpha));
				}
			}
			return output;
		}

		/// <summary>
		/// Deriving from AxHost gives access to its protected static GetIPictureDispFromPicture.
		/// </summary>
		class IPictureDispHelper : AxHost
		{
			public IPictureDispHelper()
				: base("")
			{
			}

			public static stdole.IPictureDisp ConvertToIPictureDisp(Bitmap bmp)
			{
				return (stdole.IPictureDisp)GetIPictureDispFromPicture(bmp);
			}
		}

		public static stdole.IPictureDisp ConvertToIPictureDisp(Bitmap bmp)
		{
			return IPictureDispHelper.ConvertToIPictureDisp(bmp);
		}
	}
}
