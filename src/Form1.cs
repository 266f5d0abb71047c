/*
 * Shows images one at a time in a borderless window, with playback controls on round buttons and
 * in a context menu. The constructor builds the controls, sets normal play and creates the
 * SearchAndSettings window. It then starts a background thread running GoogImg.Run, which is
 * handed this form. The handlers here only set the internal flags (next, prev, refresh,
 * skipRestInit) and playState/forward, which GoogImg can read through its reference to this form.
 * Images come in through ShowImage, and the window is dragged by any of its labels or the picture.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using mshtml;
using SHDocVw;
using AxSHDocVw;

namespace Elrorel
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Worker thread started at the end of the constructor and aborted in Dispose.
        /// </summary>
        Thread thrd;
        /// <summary>
        /// Set by SetPlayState: false for rewind and playBackwards, true for paused, normalPlay and
        /// fastForward.
        /// </summary>
        internal bool forward = true;
        /// <summary>
        /// Last state passed to SetPlayState; ShowPlayBar replays it to rebuild the button layout.
        /// </summary>
        internal PlayState playState = PlayState.normalPlay;
        /// <summary>
        /// next and prev are only ever set to true in this form, by the Next and Prev handlers.
        /// </summary>
        internal bool next = false;
        internal bool prev = false;
        internal bool prev_assist = false;
        internal bool refresh = false;
        internal bool skipRestOfTheseMorePages = false;
        /// <summary>
        /// menuItemSkipMore_Click sets skipRestInit only while neither this nor
        /// skipRestOfTheseMorePages is set, so clicks during a pending skip are ignored.
        /// </summary>
        internal bool skipRestInit = false;
        internal int currentGroupMorePagesAtSkipRequest = 0;
        internal bool freshSearch;

        /// <summary>
        /// True from a left button down until the left button is released; MouseDownX/Y hold the
        /// press point relative to the control that was pressed.
        /// </summary>
        private bool blnMoving = false;
        private int MouseDownX;
        private int MouseDownY;

        internal System.Windows.Forms.Label upperPseudoTitle;
        private AdvButton.RoundButton roundButtonPrev;
        internal AdvButton.RoundButton roundButtonPause;
        private AdvButton.RoundButton roundButtonNext;
        private AdvButton.RoundButton roundButtonNormalPlay;
        private AdvButton.RoundButton roundButtonFastForward;
        internal AdvButton.RoundButton roundButtonSkipMore;
        internal AdvButton.RoundButton roundButtonMinimize;
        internal AdvButton.RoundButton roundButtonExit;
        private System.Windows.Forms.ImageList imageList1;
        internal System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.PictureBox pictureBox1;
        internal System.Windows.Forms.Label captionLabel;
        internal System.Windows.Forms.Label pseudotitle;
        private System.Windows.Forms.MenuItem menuItemSearchAndSettings;
        internal System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItemPause;
        private System.Windows.Forms.MenuItem menuItemNormalPlay;
        private System.Windows.Forms.MenuItem menuItemFastForward;
        internal System.Windows.Forms.MenuItem menuItemPrev;
        internal System.Windows.Forms.MenuItem menuItemNext;
        internal System.Windows.Forms.MenuItem menuItemSkipMore;
        private System.Windows.Forms.MenuItem menuItemMinimize;
        private System.Windows.Forms.MenuItem menuItemRefresh;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemPlayControls;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Must exist before PropagateInfo runs, because PropagateInfo writes into its pseudotitle.
        /// </summary>
        internal SearchAndSettings searchAndSettingsPage = null;

        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            freshSearch = false;
            // Needs the controls from InitializeComponent, so it must follow that call.
            SetPlayState(PlayState.normalPlay);

            //init our search and settings window
            searchAndSettingsPage = new SearchAndSettings();
            searchAndSettingsPage.Init(this);

            // Runs after searchAndSettingsPage is built, since it dereferences it.
            PropagateInfo("Elrorel");

            GoogImg gimg = new GoogImg(this);
            // Started last, so the thread only ever sees a fully constructed form.
            thrd = new Thread(new ThreadStart(gimg.Run));
            thrd.Start();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Runs before the disposing check, so the worker is aborted on every Dispose path.
            thrd.Abort();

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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
            this.panel1 = new System.Windows.Forms.Panel();
            this.roundButtonSkipMore = new AdvButton.RoundButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.roundButtonExit = new AdvButton.RoundButton();
            this.roundButtonMinimize = new AdvButton.RoundButton();
            this.roundButtonFastForward = new AdvButton.RoundButton();
            this.roundButtonNormalPlay = new AdvButton.RoundButton();
            this.roundButtonPrev = new AdvButton.RoundButton();
            this.captionLabel = new System.Windows.Forms.Label();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemSearchAndSettings = new System.Windows.Forms.MenuItem();
            this.menuItemPlayControls = new System.Windows.Forms.MenuItem();
            this.menuItemPause = new System.Windows.Forms.MenuItem();
            this.menuItemNormalPlay = new System.Windows.Forms.MenuItem();
            this.menuItemFastForward = new System.Windows.Forms.MenuItem();
            this.menuItemNext = new System.Windows.Forms.MenuItem();
            this.menuItemPrev = new System.Windows.Forms.MenuItem();
            this.menuItemMinimize = new System.Windows.Forms.MenuItem();
            this.menuItemSkipMore = new System.Windows.Forms.MenuItem();
            this.menuItemRefresh = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pseudotitle = new System.Windows.Forms.Label();
            this.roundButtonNext = new AdvButton.RoundButton();
            this.upperPseudoTitle = new System.Windows.Forms.Label();
            this.roundButtonPause = new AdvButton.RoundButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Red;
            this.panel1.Controls.Add(this.roundButtonSkipMore);
            this.panel1.Controls.Add(this.roundButtonExit);
            this.panel1.Controls.Add(this.roundButtonMinimize);
            this.panel1.Controls.Add(this.roundButtonFastForward);
            this.panel1.Controls.Add(this.roundButtonNormalPlay);
            this.panel1.Controls.Add(this.roundButtonPrev);
            this.panel1.Controls.Add(this.captionLabel);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.pseudotitle);
            this.panel1.Controls.Add(this.roundButtonNext);
            this.panel1.Controls.Add(this.upperPseudoTitle);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(280, 352);
            this.panel1.TabIndex = 0;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // roundButtonSkipMore
            // 
            this.roundButtonSkipMore.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonSkipMore.ColorGradient = ((System.Byte)(12));
            this.roundButtonSkipMore.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonSkipMore.FadeOut = true;
            this.roundButtonSkipMore.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonSkipMore.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonSkipMore.ImageIndex = 5;
            this.roundButtonSkipMore.ImageList = this.imageList1;
            this.roundButtonSkipMore.Location = new System.Drawing.Point(162, 4);
            this.roundButtonSkipMore.Name = "roundButtonSkipMore";
            this.roundButtonSkipMore.Size = new System.Drawing.Size(24, 24);
            this.roundButtonSkipMore.TabIndex = 5;
            this.roundButtonSkipMore.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonSkipMore.Click += new System.EventHandler(this.menuItemSkipMore_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Red;
            // 
            // roundButtonExit
            // 
            this.roundButtonExit.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonExit.ColorGradient = ((System.Byte)(12));
            this.roundButtonExit.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonExit.FadeOut = true;
            this.roundButtonExit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonExit.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonExit.ImageIndex = 7;
            this.roundButtonExit.ImageList = this.imageList1;
            this.roundButtonExit.Location = new System.Drawing.Point(212, 4);
            this.roundButtonExit.Name = "roundButtonExit";
            this.roundButtonExit.Size = new System.Drawing.Size(24, 24);
            this.roundButtonExit.TabIndex = 7;
            this.roundButtonExit.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // roundButtonMinimize
            // 
            this.roundButtonMinimize.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonMinimize.ColorGradient = ((System.Byte)(12));
            this.roundButtonMinimize.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonMinimize.FadeOut = true;
            this.roundButtonMinimize.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonMinimize.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonMinimize.ImageIndex = 6;
            this.roundButtonMinimize.ImageList = this.imageList1;
            this.roundButtonMinimize.Location = new System.Drawing.Point(187, 4);
            this.roundButtonMinimize.Name = "roundButtonMinimize";
            this.roundButtonMinimize.Size = new System.Drawing.Size(24, 24);
            this.roundButtonMinimize.TabIndex = 6;
            this.roundButtonMinimize.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonMinimize.Click += new System.EventHandler(this.menuItemMinimize_Click);
            // 
            // roundButtonFastForward
            // 
            this.roundButtonFastForward.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonFastForward.ColorGradient = ((System.Byte)(12));
            this.roundButtonFastForward.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonFastForward.FadeOut = true;
            this.roundButtonFastForward.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonFastForward.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonFastForward.ImageIndex = 4;
            this.roundButtonFastForward.ImageList = this.imageList1;
            this.roundButtonFastForward.Location = new System.Drawing.Point(137, 4);
            this.roundButtonFastForward.Name = "roundButtonFastForward";
            this.roundButtonFastForward.Size = new System.Drawing.Size(24, 24);
            this.roundButtonFastForward.TabIndex = 4;
            this.roundButtonFastForward.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonFastForward.Click += new System.EventHandler(this.menuItemFastForward_Click);
            // 
            // roundButtonNormalPlay
            // 
            this.roundButtonNormalPlay.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonNormalPlay.ColorGradient = ((System.Byte)(12));
            this.roundButtonNormalPlay.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonNormalPlay.FadeOut = true;
            this.roundButtonNormalPlay.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonNormalPlay.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonNormalPlay.ImageIndex = 0;
            this.roundButtonNormalPlay.ImageList = this.imageList1;
            this.roundButtonNormalPlay.Location = new System.Drawing.Point(113, 4);
            this.roundButtonNormalPlay.Name = "roundButtonNormalPlay";
            this.roundButtonNormalPlay.Size = new System.Drawing.Size(24, 24);
            this.roundButtonNormalPlay.TabIndex = 3;
            this.roundButtonNormalPlay.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonNormalPlay.Click += new System.EventHandler(this.menuItemNormalPlay_Click);
            // 
            // roundButtonPrev
            // 
            this.roundButtonPrev.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonPrev.ColorGradient = ((System.Byte)(12));
            this.roundButtonPrev.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonPrev.FadeOut = true;
            this.roundButtonPrev.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonPrev.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonPrev.ImageIndex = 2;
            this.roundButtonPrev.ImageList = this.imageList1;
            this.roundButtonPrev.Location = new System.Drawing.Point(41, 4);
            this.roundButtonPrev.Name = "roundButtonPrev";
            this.roundButtonPrev.Size = new System.Drawing.Size(24, 24);
            this.roundButtonPrev.TabIndex = 1;
            this.roundButtonPrev.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonPrev.Click += new System.EventHandler(this.menuItemPrev_Click);
            // 
            // captionLabel
            // 
            this.captionLabel.BackColor = System.Drawing.Color.DimGray;
            this.captionLabel.ContextMenu = this.contextMenu1;
            this.captionLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.captionLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.captionLabel.Location = new System.Drawing.Point(0, 188);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(280, 64);
            this.captionLabel.TabIndex = 8;
            this.captionLabel.Text = "captionLabel";
            this.captionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.captionLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseUp);
            this.captionLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseMove);
            this.captionLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseDown);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.menuItemSearchAndSettings,
                                                                                         this.menuItemPlayControls,
                                                                                         this.menuItemNext,
                                                                                         this.menuItemPrev,
                                                                                         this.menuItemMinimize,
                                                                                         this.menuItemSkipMore,
                                                                                         this.menuItemRefresh,
                                                                                         this.menuItemExit});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // menuItemSearchAndSettings
            // 
            this.menuItemSearchAndSettings.DefaultItem = true;
            this.menuItemSearchAndSettings.Index = 0;
            this.menuItemSearchAndSettings.Text = "Search and Settings";
            this.menuItemSearchAndSettings.Click += new System.EventHandler(this.menuItemSearchAndSettings_Click);
            // 
            // menuItemPlayControls
            // 
            this.menuItemPlayControls.Index = 1;
            this.menuItemPlayControls.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                 this.menuItemPause,
                                                                                                 this.menuItemNormalPlay,
                                                                                                 this.menuItemFastForward});
            this.menuItemPlayControls.Text = "Play controls";
            // 
            // menuItemPause
            // 
            this.menuItemPause.Index = 0;
            this.menuItemPause.Text = "Pause";
            this.menuItemPause.Click += new System.EventHandler(this.menuItemPause_Click);
            // 
            // menuItemNormalPlay
            // 
            this.menuItemNormalPlay.Index = 1;
            this.menuItemNormalPlay.Text = "Normal Play";
            this.menuItemNormalPlay.Click += new System.EventHandler(this.menuItemNormalPlay_Click);
            // 
            // menuItemFastForward
            // 
            this.menuItemFastForward.Index = 2;
            this.menuItemFastForward.Text = "Fast Forward";
            this.menuItemFastForward.Click += new System.EventHandler(this.menuItemFastForward_Click);
            // 
            // menuItemNext
            // 
            this.menuItemNext.Enabled = false;
            this.menuItemNext.Index = 2;
            this.menuItemNext.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuItemNext.Text = "Next (when paused)";
            this.menuItemNext.Click += new System.EventHandler(this.menuItemNext_Click);
            // 
            // menuItemPrev
            // 
            this.menuItemPrev.Enabled = false;
            this.menuItemPrev.Index = 3;
            this.menuItemPrev.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuItemPrev.Text = "Prev (when paused)";
            this.menuItemPrev.Click += new System.EventHandler(this.menuItemPrev_Click);
            // 
            // menuItemMinimize
            // 
            this.menuItemMinimize.Index = 4;
            this.menuItemMinimize.Text = "Minimize";
            this.menuItemMinimize.Click += new System.EventHandler(this.menuItemMinimize_Click);
            // 
            // menuItemSkipMore
            // 
            this.menuItemSkipMore.Index = 5;
            this.menuItemSkipMore.Text = "Skip rest of \"More\" pages";
            this.menuItemSkipMore.Click += new System.EventHandler(this.menuItemSkipMore_Click);
            // 
            // menuItemRefresh
            // 
            this.menuItemRefresh.Index = 6;
            this.menuItemRefresh.Text = "Refresh";
            this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 7;
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.ContextMenu = this.contextMenu1;
            this.pictureBox1.Location = new System.Drawing.Point(32, 33);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(216, 152);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseUp);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseMove);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseDown);
            // 
            // pseudotitle
            // 
            this.pseudotitle.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.pseudotitle.ContextMenu = this.contextMenu1;
            this.pseudotitle.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pseudotitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.pseudotitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.pseudotitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pseudotitle.Location = new System.Drawing.Point(0, 252);
            this.pseudotitle.Name = "pseudotitle";
            this.pseudotitle.Size = new System.Drawing.Size(280, 100);
            this.pseudotitle.TabIndex = 9;
            this.pseudotitle.Text = "pseudotitle";
            this.pseudotitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseUp);
            this.pseudotitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseMove);
            this.pseudotitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseDown);
            // 
            // roundButtonNext
            // 
            this.roundButtonNext.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonNext.ColorGradient = ((System.Byte)(12));
            this.roundButtonNext.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonNext.FadeOut = true;
            this.roundButtonNext.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonNext.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonNext.ImageIndex = 3;
            this.roundButtonNext.ImageList = this.imageList1;
            this.roundButtonNext.Location = new System.Drawing.Point(89, 4);
            this.roundButtonNext.Name = "roundButtonNext";
            this.roundButtonNext.Size = new System.Drawing.Size(24, 24);
            this.roundButtonNext.TabIndex = 2;
            this.roundButtonNext.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonNext.Click += new System.EventHandler(this.menuItemNext_Click);
            // 
            // upperPseudoTitle
            // 
            this.upperPseudoTitle.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.upperPseudoTitle.ContextMenu = this.contextMenu1;
            this.upperPseudoTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.upperPseudoTitle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.upperPseudoTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.upperPseudoTitle.Location = new System.Drawing.Point(32, 12);
            this.upperPseudoTitle.Name = "upperPseudoTitle";
            this.upperPseudoTitle.Size = new System.Drawing.Size(216, 12);
            this.upperPseudoTitle.TabIndex = 0;
            this.upperPseudoTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseUp);
            this.upperPseudoTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseMove);
            this.upperPseudoTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonDragMouseDown);
            // 
            // roundButtonPause
            // 
            this.roundButtonPause.BackColor = System.Drawing.Color.LightSteelBlue;
            this.roundButtonPause.ColorGradient = ((System.Byte)(12));
            this.roundButtonPause.ColorStepGradient = ((System.Byte)(1));
            this.roundButtonPause.FadeOut = true;
            this.roundButtonPause.ForeColor = System.Drawing.SystemColors.ControlText;
            this.roundButtonPause.HoverColor = System.Drawing.SystemColors.ControlDark;
            this.roundButtonPause.ImageIndex = 1;
            this.roundButtonPause.ImageList = this.imageList1;
            this.roundButtonPause.Location = new System.Drawing.Point(64, 4);
            this.roundButtonPause.Name = "roundButtonPause";
            this.roundButtonPause.Size = new System.Drawing.Size(24, 24);
            this.roundButtonPause.TabIndex = 1;
            this.roundButtonPause.TextStartPoint = new System.Drawing.Point(50, 26);
            this.roundButtonPause.Click += new System.EventHandler(this.menuItemPause_Click);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(280, 272);
            this.ContextMenu = this.contextMenu1;
            this.Controls.Add(this.roundButtonPause);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Opacity = 0;
            this.Text = "Elrorel";
            this.TransparencyKey = System.Drawing.Color.Red;
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.Deactivate += new System.EventHandler(this.Form1_Deactivate);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Form1 f = new Form1();
            Application.Run(f);
        }

        internal void SetPlayState(PlayState s)
        {
            // Stored first; if s matches none of the branches below, only this assignment happens.
            playState = s;

            // The rewind and playBackwards branches do the same thing: unpaused layout, SkipMore
            // hidden, forward false.
            if (PlayState.rewind == s)
            {
                SetPaused(false);
                roundButtonNormalPlay.Visible
                    = menuItemNormalPlay.Enabled
                    = true;
                roundButtonFastForward.Visible
                    = menuItemFastForward.Enabled
                    = true;
                roundButtonSkipMore.Visible
                    = menuItemSkipMore.Enabled
                    = false;
                forward = false;
                roundButtonPause.Focus();
            }
            else if (PlayState.playBackwards == s)
            {
                SetPaused(false);
                roundButtonNormalPlay.Visible
                    = menuItemNormalPlay.Enabled
                    = true;
                roundButtonFastForward.Visible
                    = menuItemFastForward.Enabled
                    = true;
                roundButtonSkipMore.Visible
                    = menuItemSkipMore.Enabled
                    = false;
                forward = false;
                roundButtonPause.Focus();
            }
            else if (PlayState.paused == s)
            {
                // Pause hides itself, so focus moves to the Normal Play button instead.
                SetPaused(true);
                roundButtonNormalPlay.Visible
                    = menuItemNormalPlay.Enabled
                    = true;
                roundButtonFastForward.Visible
                    = menuItemFastForward.Enabled
                    = true;
                roundButtonSkipMore.Visible
                    = menuItemSkipMore.Enabled
                    = false;
                forward = true;
                roundButtonNormalPlay.Focus();
            }
            else if (PlayState.normalPlay == s)
            {
                // Neither this branch nor fastForward touches SkipMore, so it keeps its last
                // visibility; after paused, a switch to normalPlay leaves it hidden.
                SetPaused(false);
                roundButtonNormalPlay.Visible
                    = menuItemNormalPlay.Enabled
                    = false;
                roundButtonFastForward.Visible
                    = menuItemFastForward.Enabled
                    = true;
                forward = true;
                roundButtonPause.Focus();
            }
            else if (PlayState.fastForward == s)
            {
                SetPaused(false);
                roundButtonNormalPlay.Visible
                    = menuItemNormalPlay.Enabled
                    = true;
                roundButtonFastForward.Visible
                    = menuItemFastForward.Enabled
                    = false;
                forward = true;
                roundButtonPause.Focus();
            }
        }

        /// <summary>
        /// Each chained assignment sets the button's Visible and the menu item's Enabled together.
        /// Pause is available only while playing, and Next/Prev only while paused.
        /// </summary>
        private void SetPaused(bool b)
        {
            roundButtonPause.Visible = menuItemPause.Enabled = !b;
            roundButtonNext.Visible = menuItemNext.Enabled = b;
            roundButtonPrev.Visible = menuItemPrev.Enabled = b;
        }

        /// <summary>
        /// Turns off both the buttons and their menu items, so the shortcuts Ctrl+N and Ctrl+P stop
        /// working too.
        /// </summary>
        internal void HideAll()
        {            
            roundButtonNormalPlay.Visible = menuItemNormalPlay.Enabled = false;
            roundButtonFastForward.Visible = menuItemFastForward.Enabled = false;
            roundButtonPause.Visible = menuItemPause.Enabled = false;
            roundButtonNext.Visible = menuItemNext.Enabled = false;
            roundButtonPrev.Visible = menuItemPrev.Enabled = false;
            roundButtonSkipMore.Visible = menuItemSkipMore.Enabled = false;
        }

        /// <summary>
        /// Changes visibility only: the menu items keep their Enabled state, and the Minimize/Exit
        /// buttons and the upper title are hidden as well.
        /// </summary>
        internal void HidePlayBar()
        {
            upperPseudoTitle.Visible = false;
            roundButtonMinimize.Visible = false;
            roundButtonExit.Visible = false;
            roundButtonNormalPlay.Visible = false;
            roundButtonFastForward.Visible = false;
            roundButtonPause.Visible = false;
            roundButtonNext.Visible = false;
            roundButtonPrev.Visible = false;
            roundButtonSkipMore.Visible = false;
        }

        internal void ShowPlayBar()
        {
            // Restores the chrome that HidePlayBar hid, then lets SetPlayState decide which play
            // buttons reappear.
            upperPseudoTitle.Visible = true;
            roundButtonMinimize.Visible = true;
            roundButtonExit.Visible = true;

            SetPlayState(playState);
        }

        #region move
        private void CommonDragMouseDown(
            object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                blnMoving = true;
                MouseDownX = e.X;
                MouseDownY = e.Y;
            }
        }
        private void CommonDragMouseUp(
            object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                blnMoving = false;
            }
        }
        /// <summary>
        /// Shared by the labels and the picture box, which stand in for a title bar because the
        /// form has no border.
        /// </summary>
        private void CommonDragMouseMove(
            object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            if (blnMoving)
            {
                System.Drawing.Point newLocation = new System.Drawing.Point();
                // e.X is relative to the control, and the control moves with the form, so each
                // event applies only the new offset: pressed at (10,5), moved to (14,8), the form
                // shifts by (4,3).
                newLocation.X = this.Location.X + (e.X - MouseDownX);
                newLocation.Y = this.Location.Y + (e.Y - MouseDownY);
                this.Location = newLocation;
            }
        }
        #endregion

        internal void ShowImage(Image img)
        {
            // A null image is ignored and the current picture stays.
            if (null == img)
            { return; }

            // The context menu is detached and the box hidden while the image is swapped; both are
            // restored afterwards.
            pictureBox1.ContextMenu = null;
            pictureBox1.Visible = false;
            pictureBox1.Image = img;
            // AutoSize makes the box match the image, so this centres it: form width 280 and image
            // width 200 give Left = 140 - 100 = 40.
            pictureBox1.Left = this.Width / 2 - pictureBox1.Image.Width / 2;
            pictureBox1.Visible = true;
            pictureBox1.ContextMenu = this.contextMenu1;
            this.panel1.Invalidate();
        }

        #region menuHandlers
        /// <summary>
        /// The handlers below only raise flags or show windows; they do not advance images
        /// themselves.
        /// </summary>
        private void menuItemNext_Click(object sender, System.EventArgs e)
        {
            next = true;
        }

        private void menuItemPrev_Click(object sender, System.EventArgs e)
        {
            prev = true;
        }

        private void menuItemRefresh_Click(object sender, System.EventArgs e)
        {
            refresh = true;
        }

        private void menuItemSearchAndSettings_Click(object sender, System.EventArgs e)
        {
            this.searchAndSettingsPage.Show();
        }

        private void menuItemMinimize_Click(object sender, System.EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void menuItemExit_Click(object sender, System.EventArgs e)
        {
            // Closing the main form ends Application.Run; disposing the form then reaches Dispose,
            // which aborts the worker.
            Close();
        }
        #endregion

        private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            
        }

        internal void ForceRefresh()
        {
            // Repaints the panel, which holds the picture and the labels.
            panel1.Invalidate();
        }


        public void PropagateInfo(string s)
        {
            // One call sets the form caption, the bottom label and the settings window's label to
            // the same text.
            Text = this.pseudotitle.Text = s;
            this.searchAndSettingsPage.pseudotitle.Text = s;
        }

        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {
            // Search and Settings is greyed out while that window is already open.
            this.menuItemSearchAndSettings.Enabled
                = !this.searchAndSettingsPage.Visible;
        }

        private void menuItemPause_Click(object sender, System.EventArgs e)
        {
            SetPlayState(PlayState.paused);
        }

        private void menuItemNormalPlay_Click(object sender, System.EventArgs e)
        {
            SetPlayState(PlayState.normalPlay);
        }

        private void menuItemFastForward_Click(object sender, System.EventArgs e)
        {
            SetPlayState(PlayState.fastForward);
        }

        private void menuItemSkipMore_Click(object sender, System.EventArgs e)
        {
            if (this.skipRestInit || this.skipRestOfTheseMorePages)
            {
                return;
            }

            skipRestInit = true;
        }

        private void Form1_Activated(object sender, System.EventArgs e)
        {
            // With no border, these labels mimic a title bar by taking the system active-caption
            // colours, and the inactive ones on Deactivate.
            upperPseudoTitle.BackColor = SystemColors.ActiveCaption;
            pseudotitle.BackColor = SystemColors.ActiveCaption;
            pseudotitle.ForeColor = SystemColors.ActiveCaptionText;
        }

        private void Form1_Deactivate(object sender, System.EventArgs e)
        {
            upperPseudoTitle.BackColor = SystemColors.InactiveCaption;
            pseudotitle.BackColor = SystemColors.InactiveCaption;
            pseudotitle.ForeColor = SystemColors.InactiveCaptionText;
        }
    }
}
