/*
 * Hosts a settings window with an embedded web browser and turns the user's choices into
 * query-string fragments and flags that other code reads through the internal fields. Each combo
 * box, the language box and each checkbox updates its matching field in a change handler. Init
 * seeds defaults through the controls, so those handlers run and fill in the parameter strings.
 * Search terms come from the text box when the go button is pressed, or from a text file whose
 * non-empty lines are stored and cycled forward or backward. Closing only hides the window, so its
 * state survives for the next showing.
 */
namespace Elrorel
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using AxSHDocVw;

	/// <summary>
	/// Summary description for SearchAndSettings.
	/// </summary>
	public class SearchAndSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Capacity of searchTermLines; lines beyond this count in a loaded file are not read.
		/// </summary>
		private const int maxSearchLines = 100;
		private Form1 form1;
		internal System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label secs;
		internal AxSHDocVw.AxWebBrowser axWebBrowser1;
		private System.Windows.Forms.TextBox browserStatus;
		internal System.Windows.Forms.TextBox imageURL;
		internal System.Windows.Forms.Label pseudotitle;
		internal System.Windows.Forms.TextBox searchTermBox;
		internal string searchTerm;
		private System.Windows.Forms.ComboBox Filter;
		internal int filterVal;
		internal string filterParam;
		internal System.Windows.Forms.TextBox lang;
		internal string languageParam;
		internal string languageVal;
		private System.Windows.Forms.ComboBox imageSize;
		internal string imageSizeParam;
		internal int imageSizeVal;
		internal bool fetchMore;
		private System.Windows.Forms.Button goButton;
		internal System.Windows.Forms.TextBox fileNameEdit;
		private System.Windows.Forms.Button openFile;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		internal bool seeCaptions;
		internal bool seeControls;
		private System.Windows.Forms.NumericUpDown dwellUpDown;
		internal int dwelltime;
		private System.Windows.Forms.CheckBox fetchMoreCheckbox;
		private System.Windows.Forms.CheckBox seeCaptionsCheckbox;
		private System.Windows.Forms.CheckBox seeControlsCheckbox;
		/// <summary>
		/// Holds non-empty lines from the loaded file in order; only the first searchTermLinesCount
		/// entries are meaningful, and the rest are null.
		/// </summary>
		internal string[] searchTermLines = new string[maxSearchLines];
		private System.ComponentModel.Container components = null;

		public SearchAndSettings()
		{
			//
			// Required for Windows Form Designer support
			//

			InitializeComponent();

			pseudotitle.Text = "";
			searchTerm = "";
		}

		/// <summary>
		/// Must run before the go button is used, because goButton_Click dereferences form1.
		/// Setting SelectedIndex, Text and Checked raises the change handlers, so filterParam,
		/// languageParam ("&amp;hl=en") and imageSizeParam ("") are filled here as well as the
		/// value fields. dwelltime is assigned directly because the up-down already holds 1, and
		/// setting the same value raises no event.
		/// </summary>
		public void Init(Form1 parent)
		{
			form1=parent;
			searchTermBox.Text = searchTerm;
			Filter.SelectedIndex = filterVal = 2;	// "UNSAFE" - default on
			lang.Text = languageVal = "en";
			imageSize.SelectedIndex = imageSizeVal = 0;

			// controls
			dwellUpDown.Value = dwelltime = 1;

			// presentation
			seeCaptionsCheckbox.Checked = seeCaptions = true;
			seeControlsCheckbox.Checked = seeControls = true;

			// fetch more
			fetchMoreCheckbox.Checked = fetchMore = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SearchAndSettings));
			this.panel1 = new System.Windows.Forms.Panel();
			this.seeCaptionsCheckbox = new System.Windows.Forms.CheckBox();
			this.seeControlsCheckbox = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.fileNameEdit = new System.Windows.Forms.TextBox();
			this.openFile = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.dwellUpDown = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.imageURL = new System.Windows.Forms.TextBox();
			this.browserStatus = new System.Windows.Forms.TextBox();
			this.fetchMoreCheckbox = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.pseudotitle = new System.Windows.Forms.Label();
			this.imageSize = new System.Windows.Forms.ComboBox();
			this.secs = new System.Windows.Forms.Label();
			this.lang = new System.Windows.Forms.TextBox();
			this.Filter = new System.Windows.Forms.ComboBox();
			this.goButton = new System.Windows.Forms.Button();
			this.searchTermBox = new System.Windows.Forms.TextBox();
			this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.panel1.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.dwellUpDown)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit ();
			this.SuspendLayout ();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.AddRange (new System.Windows.Forms.Control[] {
																				  this.seeCaptionsCheckbox,
																				  this.seeControlsCheckbox,
																				  this.label10,
																				  this.fileNameEdit,
																				  this.openFile,
																				  this.label9,
																				  this.dwellUpDown,
																				  this.label8,
																				  this.label7,
																				  this.imageURL,
																				  this.browserStatus,
																				  this.fetchMoreCheckbox,
																				  this.label6,
																				  this.label5,
																				  this.label3,
																				  this.label2,
																				  this.pseudotitle,
																				  this.imageSize,
																				  this.secs,
																				  this.lang,
																				  this.Filter,
																				  this.goButton,
																				  this.searchTermBox,
																				  this.axWebBrowser1,
																				  this.label1,
																				  this.label4});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point (0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size (672, 584);
			this.panel1.TabIndex = 0;
			// 
			// seeCaptionsCheckbox
			// 
			this.seeCaptionsCheckbox.Location = new System.Drawing.Point (348, 308);
			this.seeCaptionsCheckbox.Name = "seeCaptionsCheckbox";
			this.seeCaptionsCheckbox.Size = new System.Drawing.Size (304, 24);
			this.seeCaptionsCheckbox.TabIndex = 26;
			this.seeCaptionsCheckbox.Text = "See captions below floating images";
			this.seeCaptionsCheckbox.CheckedChanged += new System.EventHandler (this.showCaps_CheckStateChanged);
			// 
			// seeControlsCheckbox
			// 
			this.seeControlsCheckbox.Location = new System.Drawing.Point (348, 284);
			this.seeControlsCheckbox.Name = "seeControlsCheckbox";
			this.seeControlsCheckbox.Size = new System.Drawing.Size (304, 24);
			this.seeControlsCheckbox.TabIndex = 25;
			this.seeControlsCheckbox.Text = "See play controls above floating images";
			this.seeControlsCheckbox.CheckedChanged += new System.EventHandler (this.seeControls_CheckStateChanged);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point (348, 216);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size (228, 20);
			this.label10.TabIndex = 24;
			this.label10.Text = "Load search term lines from file :";
			// 
			// fileNameEdit
			// 
			this.fileNameEdit.Location = new System.Drawing.Point (348, 236);
			this.fileNameEdit.Name = "fileNameEdit";
			this.fileNameEdit.Size = new System.Drawing.Size (272, 22);
			this.fileNameEdit.TabIndex = 23;
			this.fileNameEdit.Text = "";
			// 
			// openFile
			// 
			this.openFile.Font = new System.Drawing.Font ("Microsoft Sans Serif", 10.2F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.openFile.Location = new System.Drawing.Point (628, 240);
			this.openFile.Name = "openFile";
			this.openFile.Size = new System.Drawing.Size (32, 20);
			this.openFile.TabIndex = 22;
			this.openFile.Text = "...";
			this.openFile.Click += new System.EventHandler (this.openFile_Click);
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font ("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label9.Location = new System.Drawing.Point (344, 112);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size (316, 16);
			this.label9.TabIndex = 21;
			this.label9.Text = "Suffix to limit to one domain:  site:www.examplesite.edu";
			// 
			// dwellUpDown
			// 
			this.dwellUpDown.Location = new System.Drawing.Point (460, 332);
			this.dwellUpDown.Maximum = new System.Decimal (new int[] {
																		 99,
																		 0,
																		 0,
																		 0});
			this.dwellUpDown.Minimum = new System.Decimal (new int[] {
																		 1,
																		 0,
																		 0,
																		 0});
			this.dwellUpDown.Name = "dwellUpDown";
			this.dwellUpDown.Size = new System.Drawing.Size (36, 22);
			this.dwellUpDown.TabIndex = 20;
			this.dwellUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.dwellUpDown.Value = new System.Decimal (new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.dwellUpDown.ValueChanged += new System.EventHandler (this.dwellUpDown_ValueChanged);
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font ("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point (344, 92);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size (316, 16);
			this.label8.TabIndex = 19;
			this.label8.Text = "Advanced syntax: all1 all2 any1 OR any2 \"exact phrase\" -not1 -not2";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point (8, 400);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size (172, 20);
			this.label7.TabIndex = 18;
			this.label7.Text = "Image Anchor with URL:";
			// 
			// imageURL
			// 
			this.imageURL.Location = new System.Drawing.Point (10, 420);
			this.imageURL.Multiline = true;
			this.imageURL.Name = "imageURL";
			this.imageURL.ReadOnly = true;
			this.imageURL.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.imageURL.Size = new System.Drawing.Size (652, 120);
			this.imageURL.TabIndex = 17;
			this.imageURL.Text = "Image URL";
			// 
			// browserStatus
			// 
			this.browserStatus.Location = new System.Drawing.Point (8, 356);
			this.browserStatus.Multiline = true;
			this.browserStatus.Name = "browserStatus";
			this.browserStatus.ReadOnly = true;
			this.browserStatus.Size = new System.Drawing.Size (652, 40);
			this.browserStatus.TabIndex = 16;
			this.browserStatus.Text = "browserStatus";
			// 
			// fetchMoreCheckbox
			// 
			this.fetchMoreCheckbox.Location = new System.Drawing.Point (348, 180);
			this.fetchMoreCheckbox.Name = "fetchMoreCheckbox";
			this.fetchMoreCheckbox.Size = new System.Drawing.Size (236, 36);
			this.fetchMoreCheckbox.TabIndex = 15;
			this.fetchMoreCheckbox.Text = "Fetch \"[ More images... ]\" pages too       (shown after parent page)";
			this.fetchMoreCheckbox.CheckedChanged += new System.EventHandler (this.fetchMoreCheckbox_CheckedChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point (344, 44);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size (112, 20);
			this.label6.TabIndex = 14;
			this.label6.Text = "Search term(s) :";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point (348, 336);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size (116, 20);
			this.label5.TabIndex = 13;
			this.label5.Text = "Image dwell time:";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font ("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold 
				| System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point (348, 24);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size (308, 20);
			this.label3.TabIndex = 11;
			this.label3.Text = "Search Controls - press arrow button to apply";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font ("Microsoft Sans Serif", 7.8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold 
				| System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point (348, 264);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size (308, 20);
			this.label2.TabIndex = 10;
			this.label2.Text = "Presentation Controls - apply upon next image";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pseudotitle
			// 
			this.pseudotitle.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.pseudotitle.Font = new System.Drawing.Font ("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pseudotitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.pseudotitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.pseudotitle.Location = new System.Drawing.Point (8, 324);
			this.pseudotitle.Name = "pseudotitle";
			this.pseudotitle.Size = new System.Drawing.Size (312, 24);
			this.pseudotitle.TabIndex = 9;
			this.pseudotitle.Text = "pseudotitle";
			// 
			// imageSize
			// 
			this.imageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.imageSize.Items.AddRange (new object[] {
															"All sizes",
															"Large",
															"Medium",
															"Small"});
			this.imageSize.Location = new System.Drawing.Point (512, 128);
			this.imageSize.MaxDropDownItems = 4;
			this.imageSize.Name = "imageSize";
			this.imageSize.Size = new System.Drawing.Size (96, 24);
			this.imageSize.TabIndex = 6;
			this.imageSize.SelectedIndexChanged += new System.EventHandler (this.imageSize_SelectedIndexChanged);
			// 
			// secs
			// 
			this.secs.BackColor = System.Drawing.SystemColors.Control;
			this.secs.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.secs.Location = new System.Drawing.Point (504, 336);
			this.secs.Name = "secs";
			this.secs.Size = new System.Drawing.Size (32, 20);
			this.secs.TabIndex = 5;
			this.secs.Text = "secs";
			// 
			// lang
			// 
			this.lang.Location = new System.Drawing.Point (448, 152);
			this.lang.Name = "lang";
			this.lang.Size = new System.Drawing.Size (32, 22);
			this.lang.TabIndex = 3;
			this.lang.Text = "lang";
			this.lang.TextChanged += new System.EventHandler (this.lang_TextChanged);
			// 
			// Filter
			// 
			this.Filter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Filter.Items.AddRange (new object[] {
														 "Strict safe",
														 "Moderate safe",
														 "Unsafe",
														 "Unsafe only (2 pass)"});
			this.Filter.Location = new System.Drawing.Point (344, 128);
			this.Filter.MaxDropDownItems = 4;
			this.Filter.Name = "Filter";
			this.Filter.Size = new System.Drawing.Size (152, 24);
			this.Filter.TabIndex = 2;
			this.Filter.SelectedIndexChanged += new System.EventHandler (this.Filter_SelectedIndexChanged);
			// 
			// goButton
			// 
			this.goButton.BackColor = System.Drawing.SystemColors.Control;
			this.goButton.Image = ((System.Drawing.Image)(resources.GetObject ("goButton.Image")));
			this.goButton.Location = new System.Drawing.Point (628, 128);
			this.goButton.Name = "goButton";
			this.goButton.Size = new System.Drawing.Size (32, 24);
			this.goButton.TabIndex = 1;
			this.goButton.Click += new System.EventHandler (this.goButton_Click);
			// 
			// searchTermBox
			// 
			this.searchTermBox.Location = new System.Drawing.Point (344, 64);
			this.searchTermBox.Name = "searchTermBox";
			this.searchTermBox.Size = new System.Drawing.Size (316, 22);
			this.searchTermBox.TabIndex = 0;
			this.searchTermBox.Text = "";
			// 
			// axWebBrowser1
			// 
			this.axWebBrowser1.BackColor = System.Drawing.Color.Red;
			this.axWebBrowser1.ContainingControl = this;
			this.axWebBrowser1.Enabled = true;
			this.axWebBrowser1.Location = new System.Drawing.Point (8, 24);
			this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject ("axWebBrowser1.OcxState")));
			this.axWebBrowser1.Size = new System.Drawing.Size (312, 296);
			this.axWebBrowser1.TabIndex = 0;
			this.axWebBrowser1.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler (this.axWebBrowser1_StatusTextChange);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point (8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size (112, 24);
			this.label1.TabIndex = 2;
			this.label1.Text = "Micro-browser";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point (340, 156);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size (116, 20);
			this.label4.TabIndex = 12;
			this.label4.Text = "Caption language:";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.ShowReadOnly = true;
			// 
			// SearchAndSettings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size (6, 15);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size (672, 544);
			this.Controls.Add (this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject ("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SearchAndSettings";
			this.Text = "Search and Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler (this.SearchAndSettings_Closing);
			this.Activated += new System.EventHandler (this.SearchAndSettings_Activated);
			this.Deactivate += new System.EventHandler (this.SearchAndSettings_Deactivate);
			this.panel1.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize)(this.dwellUpDown)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit ();
			this.ResumeLayout (false);
		}
		#endregion

		void goButton_Click(object sender, System.EventArgs e)
		{
			searchTerm = searchTermBox.Text;
			// The parent form is told to start over with the new term rather than continue from
			// its previous results.
			form1.freshSearch = true; 

			// put the form in a presentation state for a while.
			form1.SetPlayState(PlayState.normalPlay);
		}

		public void PrintUrl(string url)
		{
			axWebBrowser1.Navigate(url);
			// Navigate returns before loading finishes, so the message loop is pumped until the
			// control reports complete; printing earlier would act on an unfinished document.
			while (axWebBrowser1.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE)
			{
				Application.DoEvents();
			}
			mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)axWebBrowser1.Document;
			// The true argument asks for the print dialog rather than printing silently.
			doc.execCommand("Print", true, 0);
		}

		public void PrintHtml(string html)
		{
			mshtml.IHTMLDocument2 doc = HtmlToDoc(html);
			doc.execCommand("Print", true, 0);
		}
		/// <summary>
		/// 通过HTML内容取得文档
		/// </summary>
		/// <param name="html"></param>
		/// <returns>Returns an IHTMLDocument2 from a html-content</returns>
		public mshtml.IHTMLDocument2 HtmlToDoc(string html)
		{
			// Missing.Value fills the optional COM arguments of Navigate that are not used.
			object o = System.Reflection.Missing.Value;

			axWebBrowser1.Navigate("about:blank", ref o, ref o, ref o, ref o);

			mshtml.IHTMLDocument2 doc = axWebBrowser1.Document as mshtml.IHTMLDocument2;

			// The finally block closes the write stream even if writing throws, which lets the
			// document finish loading so the wait loop below can end.
			try
			{
				doc.clear();
				doc.writeln(new object[] { html });
			}
			finally
			{
				doc.close();
			}

			while (axWebBrowser1.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE)
			{
				Application.DoEvents();
			}

			return (mshtml.IHTMLDocument2)axWebBrowser1.Document;
		}

		// called when no thumbnails:
		internal string ReportNoThumbs()
		{
			// Builds a small UTF-8 page shown in place of results when a search yields no
			// thumbnails.
			string strcap;
			strcap = ("<html><head>\n");
			strcap += ("<meta HTTP-EQUIV=\"content-type\" CONTENT=\"text/html; charset=UTF-8\">\n");
			strcap += ("<title>Elrorel - Fetching from Google Image Search</title>\n");
			strcap += ("</head>\n");
			strcap += ("<body bgcolor=#ffffff scroll=no topmargin=3 marginheight=3><center>\n");
			strcap += ("\n<br />\n");
			strcap += ("<b>No images found!</b>");
			strcap += ("\n</center></body></html>");
			return (strcap);
		}

		private void Filter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.filterVal = this.Filter.SelectedIndex;
			// Maps the dropdown index to a URL fragment: 0 gives "&safe=active", 1 gives an empty
			// string, and 2 gives "&safe=off". Index 3 stores a marker word instead of a fragment,
			// for the caller to interpret.
			switch (this.Filter.SelectedIndex)
			{
				case (0) :
					this.filterParam = "&safe=active";
					break;
				case (1) :
					this.filterParam = "";
					break;
				case (2) :
					this.filterParam = "&safe=off";
					break;
				case (3) :
					this.filterParam = "UNSAFEONLY";
					break;
			}
		}

		private void lang_TextChanged(object sender, System.EventArgs e)
		{
			// Only a two-letter entry is taken, so partial typing such as "e" leaves the previous
			// language and parameter unchanged.
			if (this.lang.Text.Length == 2)
			{
				this.languageVal = this.lang.Text;
				this.languageParam = "&hl=" + this.lang.Text;
			}
		}

		private void imageSize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.imageSizeVal = this.imageSize.SelectedIndex;
			// Index 2 joins several size values with '|' in one parameter, which covers everything
			// except the largest and icon sizes.
			switch (this.imageSize.SelectedIndex)
			{
				case (0) :
					this.imageSizeParam = "";
					break;
				case (1) :
					this.imageSizeParam = "&imgsz=xxlarge";
					break;
				case (2) :
					this.imageSizeParam = "&imgsz=small|medium|large|xlarge";
					break;
				case (3) :
					this.imageSizeParam = "&imgsz=icon";
					break;
			}
		}

		private void minimize_Click(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
		}

		private void showCaps_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (seeCaptionsCheckbox.CheckState == CheckState.Checked)
			{
				this.seeCaptions = true;
			}
			else
			{
				this.seeCaptions = false;
			}
		}

		private void seeControls_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (seeControlsCheckbox.CheckState == CheckState.Checked)
			{
				this.seeControls = true;
			}
			else
			{
				this.seeControls = false;
			}
		}

		/// <summary>
		/// Cancelling the close and hiding instead keeps the form alive, so its settings and loaded
		/// lines remain available when it is shown again.
		/// </summary>
		private void SearchAndSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Hide();
			e.Cancel = true;
		}

		private void fetchMoreCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (fetchMoreCheckbox.CheckState == CheckState.Checked)
			{
				this.fetchMore = true;
			}
			else
			{
				this.fetchMore = false;
			}
		}

		private void axWebBrowser1_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e)
		{
			browserStatus.Text = e.text;
		}

		/// <summary>
		/// Number of stored lines, and the index of the line now in use, for the two cycling
		/// methods below.
		/// </summary>
		internal int searchTermLinesCount, currentSearchTermLine;

		internal string TextFromFile(string filename)
		{
			// Resets the array and both counters before the existence check, so a missing file
			// leaves no lines from an earlier load.
			int i=0;
			// storing search terms that all get turned into lines of inquiry
			for (i = 0; i < maxSearchLines; i++)
			{
				searchTermLines[i] = null;
			}
			searchTermLinesCount = 0;
			currentSearchTermLine = 0;
			if (!System.IO.File.Exists(filename))
				return null;

			using(System.IO.StreamReader  sr = System.IO.File.OpenText(filename))
			{
				for (i = 0; i < maxSearchLines; i++)
				{
					searchTermLines[i] = sr.ReadLine();
					if (searchTermLines[i] == null)
						break;
					// An empty line decrements i so that the next read overwrites the same slot.
					// For the lines "cats", "", "dogs", the slots hold cats and dogs, and then i
					// is 2 when null ends the loop.
					if (searchTermLines[i].Length == 0)
						i--;
				}
				sr.Close();
			}
			// i is either the index where end of file was hit or maxSearchLines, so it equals the
			// number of stored lines.
			searchTermLinesCount = i;

			// Returns null for an empty file, because slot 0 then holds the null that ended the
			// reading.
			return searchTermLines[0];	// front with this
		}


		private void dwellUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			dwelltime = (int) (dwellUpDown.Value);
		}

		private void openFile_Click(object sender, System.EventArgs e)
		{
			this.openFileDialog1.DefaultExt = "txt";
			this.openFileDialog1.Filter = "Text files (*.txt)|*.txt";
			// A dialog that is cancelled or returns no name clears the file name, which turns off
			// line cycling in AnotherSearchAvailable.
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK && openFileDialog1.FileName.Length > 0) // clicked Cancel if empty
			{
				this.fileNameEdit.Text = this.openFileDialog1.FileName;
				this.searchTermBox.Text = TextFromFile(this.fileNameEdit.Text);
			}
			else
				this.fileNameEdit.Text = "";
		}

		internal bool AnotherSearchAvailable()
		{
			// Cycling needs a named file and at least two lines; otherwise it returns false and
			// leaves the current term alone.
			if(fileNameEdit.Text.Length == 0)
				return false;
			if(searchTermLinesCount == 0)
				return false;
			if(searchTermLinesCount == 1)	// no point in reloading the same info
				return false;
			// Advances with wrap-around: with 3 lines and the current index at 2, the index goes
			// back to 0.
			if(currentSearchTermLine+1 <  searchTermLinesCount)
				currentSearchTermLine++;
			else
				currentSearchTermLine = 0;
			searchTermBox.Text = searchTermLines[currentSearchTermLine];
			searchTerm = this.searchTermBox.Text;
			return true;
		}

		internal bool AnotherSearchAvailableReverse()
		{
			if(fileNameEdit.Text.Length == 0)
				return false;
			if(searchTermLinesCount == 0)
				return false;
			if(searchTermLinesCount == 1)	// no point in reloading the same info
				return false;
			// Steps backward with wrap-around: with the current index at 0 and 3 lines, the index
			// goes to 2.
			if(currentSearchTermLine > 0)
				currentSearchTermLine--;
            else
				currentSearchTermLine = searchTermLinesCount -1;
			searchTermBox.Text = searchTermLines[currentSearchTermLine];
			searchTerm = this.searchTermBox.Text;
			return true;
		}

		/// <summary>
		/// pseudotitle imitates a caption bar, so its colours follow the form's active and inactive
		/// state.
		/// </summary>
		private void SearchAndSettings_Activated(object sender, System.EventArgs e)
		{
			this.pseudotitle.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.pseudotitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
		}

		private void SearchAndSettings_Deactivate(object sender, System.EventArgs e)
		{
			this.pseudotitle.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.pseudotitle.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
		}
	}
}
