// Plain stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw.AxWebBrowser, SHDocVw, mshtml):
// a renderer, not rebuilt here. It shows the address navigated to, or the text written into its document
// with its tags taken out; navigation completes at once; printing writes to standard output (the printer's stand-in).
namespace AxSHDocVw
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;

	public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);

	public class DWebBrowserEvents2_StatusTextChangeEvent
	{
		public string text;

		public DWebBrowserEvents2_StatusTextChangeEvent(string text)
		{
			this.text = text;
		}
	}

	public class AxWebBrowser : System.Windows.Forms.Control, ISupportInitialize
	{
		private ContainerControl containingControl;
		private AxHost.State ocxState;
		private HTMLDocument document = new HTMLDocument(null);

		public event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;

		public ContainerControl ContainingControl
		{
			get { return containingControl; }
			set { containingControl = value; }
		}

		public AxHost.State OcxState
		{
			get { return ocxState; }
			set { ocxState = value; }
		}

		public SHDocVw.tagREADYSTATE ReadyState
		{
			// This stub always reports complete, whereas the real control passes through loading
			// states while a page loads.
			get { return SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE; }
		}

		public object Document
		{
			get { return document; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string url)
		{
			document = new HTMLDocument(this);
			document.url = url;
			if (StatusTextChange != null)
				StatusTextChange(this, new DWebBrowserEvents2_StatusTextChangeEvent(url));
			Invalidate();
		}

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			// This stub ignores flags, target frame, post data and headers, which the real control
			// applies to the request.
			Navigate(url);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			string shown = document.text.Length > 0 ? Regex.Replace(document.text, "<[^>]*>", "") : document.url;
			e.Graphics.Clear(Color.White);
			using (Brush b = new SolidBrush(Color.Black))
				e.Graphics.DrawString(shown, Font, b, ClientRectangle);
		}
	}

	internal class HTMLDocument : mshtml.IHTMLDocument2
	{
		private AxWebBrowser browser;
		internal string url = "";
		internal string text = "";

		internal HTMLDocument(AxWebBrowser browser)
		{
			this.browser = browser;
		}

		public void clear()
		{
			text = "";
		}

		public void writeln(params object[] psarray)
		{
			foreach (object o in psarray)
				text += o + "\n";
		}

		public void close()
		{
			if (browser != null)
				browser.Invalidate();
		}

		public bool execCommand(string cmdID, bool showUI, object value)
		{
			// This stub recognises only "Print", whereas the real control supports many other
			// command identifiers.
			if (cmdID != "Print")
				return false;
			Console.Out.WriteLine(text.Length > 0 ? text : url);
			return true;
		}
	}
}

namespace SHDocVw
{
	public enum tagREADYSTATE
	{
		READYSTATE_COMPLETE = 4
	}
}

namespace mshtml
{
	public interface IHTMLDocument2
	{
		void clear();
		void writeln(params object[] psarray);
		void close();
		bool execCommand(string cmdID, bool showUI, object value);
	}
}
