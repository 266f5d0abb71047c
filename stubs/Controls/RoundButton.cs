// Small working replacement for the outside round-button control library (AdvButton.RoundButton)
// that Form1's designer uses: only the members Form1 sets.
namespace AdvButton
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.Windows.Forms;

	/// <summary>
	/// A round button filled with a gradient from its BackColor, showing its ImageList image in its middle.
	/// </summary>
	public class RoundButton : System.Windows.Forms.Button
	{
		private byte colorGradient;
		private byte colorStepGradient;
		private bool fadeOut;
		private Color hoverColor;
		private Point textStartPoint;
		private bool hover = false;

		/// <summary>number of rings of the gradient, each lighter than the one around it</summary>
		public byte ColorGradient
		{
			get { return colorGradient; }
			set { colorGradient = value; Invalidate(); }
		}

		/// <summary>width in pixels of each ring of the gradient</summary>
		public byte ColorStepGradient
		{
			get { return colorStepGradient; }
			set { colorStepGradient = value; Invalidate(); }
		}

		/// <summary>the hover colour goes when the mouse leaves</summary>
		public bool FadeOut
		{
			get { return fadeOut; }
			set { fadeOut = value; }
		}

		public Color HoverColor
		{
			get { return hoverColor; }
			set { hoverColor = value; Invalidate(); }
		}

		public Point TextStartPoint
		{
			get { return textStartPoint; }
			set { textStartPoint = value; Invalidate(); }
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			GraphicsPath path = new GraphicsPath();
			path.AddEllipse(0, 0, Width, Height);
			Region = new Region(path);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			hover = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (fadeOut)
			{
				hover = false;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(Parent == null ? BackColor : Parent.BackColor);
			if (hover)
			{
				using (Brush b = new SolidBrush(hoverColor))
					g.FillEllipse(b, 0, 0, Width - 1, Height - 1);
			}
			else
			{
				for (int i = 0; i <= colorGradient; i++)
				{
					int inset = i * colorStepGradient;
					if (2 * inset >= Math.Min(Width, Height))
						break;
					using (Brush b = new SolidBrush(Lighter(BackColor, i * 6)))
						g.FillEllipse(b, inset, inset, Width - 1 - 2 * inset, Height - 1 - 2 * inset);
				}
			}
			if (ImageList != null && ImageIndex >= 0 && ImageIndex < ImageList.Images.Count)
			{
				Size s = ImageList.ImageSize;
				ImageAttributes keyed = new ImageAttributes();
				keyed.SetColorKey(ImageList.TransparentColor, ImageList.TransparentColor);
				g.DrawImage(ImageList.Images[ImageIndex], new Rectangle((Width - s.Width) / 2, (Height - s.Height) / 2, s.Width, s.Height),
					0, 0, s.Width, s.Height, GraphicsUnit.Pixel, keyed);
			}
			if (Text.Length > 0)
			{
				using (Brush b = new SolidBrush(ForeColor))
					g.DrawString(Text, Font, b, textStartPoint);
			}
		}

		private static Color Lighter(Color c, int by)
		{
			return Color.FromArgb(Math.Min(255, c.R + by), Math.Min(255, c.G + by), Math.Min(255, c.B + by));
		}
	}
}
