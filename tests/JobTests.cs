/*
 * Drives a real Form1, with its worker thread, through private click handlers and checks what the
 * window, captions and request log show. The static constructor makes blank PNGs in a fresh temp
 * folder: four cat images, so a More link appears, one dog and two owls, one of them named unsafe.
 * It then starts ImageSearch.Program.Main on a background thread at the port of App.config's
 * searchBase, with two results a page. Console output is captured, so tests can read the server's
 * request log and the print output. Until pumps Windows messages while it polls, which the
 * worker's Invoke calls need to run. Tests must run one at a time, since they share the console,
 * server and files.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elrorel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elrorel.Tests
{
    /// <summary>
    /// Each job of Elrorel through new Form1() as Main makes it, against the image-search stand-in
    /// started here on the address of App.config, over images made here, two results a page.
    /// </summary>
    public class JobTests
    {
        static readonly StringWriter log = new StringWriter();
        /// <summary>
        /// The server thread and the test thread both write here, so writes are synchronized.
        /// </summary>
        static readonly TextWriter output = TextWriter.Synchronized(log);

        static JobTests()
        {
            Console.SetOut(output);
            string folder = Path.Combine(Path.GetTempPath(), "elrorel-tests-" + Guid.NewGuid());
            MakeImage("www.cats.example", "cat-a.png", 40, 30);
            MakeImage("www.cats.example", "cat-b.png", 50, 40);
            MakeImage("www.cats.example", "cat-c.png", 60, 50);
            MakeImage("www.cats.example", "cat-d.png", 64, 48);
            MakeImage("www.dogs.example", "dog-1.png", 20, 20);
            MakeImage("www.owls.example", "owl-1.png", 70, 50);
            MakeImage("www.owls.example", "owl-unsafe.png", 30, 20);
            string searchBase = ConfigurationManager.AppSettings["searchBase"];
            // Main never returns; a background thread lets the test process end without it.
            Thread server = new Thread(() => ImageSearch.Program.Main(new string[] { folder, new Uri(searchBase).Port.ToString(), "2" }));
            server.IsBackground = true;
            server.Start();
            // The server prints this line once its listener has started, so no request comes
            // before it.
            Assert.True(Until(() => Log().Contains("ImageSearch: serving")));

            void MakeImage(string site, string name, int width, int height)
            {
                Directory.CreateDirectory(Path.Combine(folder, site));
                using (Bitmap b = new Bitmap(width, height))
                    b.Save(Path.Combine(folder, site, name), ImageFormat.Png);
            }
        }

        static string Log()
        {
            lock (output)
                return log.ToString();
        }

        /// <summary>
        /// Returns false on timeout instead of throwing; callers assert on the result or, like
        /// Step, ignore it.
        /// </summary>
        static bool Until(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // The worker's Invoke calls run on this thread, so without DoEvents they would
                // block and the condition would never come true.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void Click(object o, string handler)
        {
            // Calls the handler as a click would, with a null sender.
            o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
        }

        static Form1 Start()
        {
            Form1 f = new Form1();
            f.Show();
            // Run shows the settings page first, because no search has been made yet.
            Assert.True(Until(() => f.searchAndSettingsPage.Visible));
            return f;
        }

        static void Close(Form1 f)
        {
            f.searchAndSettingsPage.Dispose();
            f.Dispose();
        }

        static string Shown(Form1 f)
        {
            // The caption's first line is the file name, as the server writes it.
            return f.captionLabel.Text.Split('\n')[0];
        }

        /// <summary>searches term with the arrow button, waits for its first image, and pauses</summary>
        static void Search(Form1 f, string term, string firstImage)
        {
            // A 30-second dwell keeps the first image on screen while the test waits and pauses.
            Field<NumericUpDown>(f.searchAndSettingsPage, "dwellUpDown").Value = 30;
            f.searchAndSettingsPage.searchTermBox.Text = term;
            Click(f.searchAndSettingsPage, "goButton_Click");
            Assert.True(Until(() => Shown(f) == firstImage), Shown(f));
            // Pausing makes each later Next or Prev click move exactly one image.
            Click(f, "menuItemPause_Click");
        }

        /// <summary>clicks a play control and returns the image shown after it</summary>
        static string Step(Form1 f, string handler)
        {
            string status = f.Text;
            Click(f, handler);
            // The title changes with each new image, for example "image 1 of 2" to "image 2 of 2";
            // if it does not change, this waits the full 10 seconds.
            Until(() => f.Text != status);
            return Shown(f);
        }

        [Fact]
        public void StartShowsTheSettingsWindow()
        {
            Form1 f = Start();
            Assert.Equal("Elrorel", f.Text);
            // The form stays transparent until Display shows an image.
            Assert.Equal(0, f.Opacity);
            Close(f);
        }

        [Fact]
        public void SearchPlaysTheResultsWithCaptionAndUrl()
        {
            Form1 f = Start();
            Search(f, "owl", "owl-1.png");
            Assert.Equal(new Size(70, 50), f.pictureBox1.Image.Size);
            Assert.True(f.captionLabel.Visible);
            Assert.Equal("owl-1.png\n70 x 50 pixels - 1k\nwww.owls.example", f.captionLabel.Text);
            Assert.Equal("www.owls.example", f.upperPseudoTitle.Text);
            // Port 8091 comes from App.config's searchBase.
            Assert.EndsWith("\r\nhttp://127.0.0.1:8091/www.owls.example/owl-1.png", f.searchAndSettingsPage.imageURL.Text);
            Assert.Equal("owl - page 1, image 1 of 2", f.Text);
            Assert.Contains("/images?q=owl&safe=off&hl=en&start=0", Log());
            Assert.Equal(1, f.Opacity);
            Assert.Equal("owl-unsafe.png", Step(f, "menuItemNext_Click"));
            // Owl has two results and no Next page, so the search starts over at its first image.
            Assert.Equal("owl-1.png", Step(f, "menuItemNext_Click"));    // end of the results: the same search over
            Close(f);
        }

        [Fact]
        public void SearchControlsReachTheSearch()
        {
            Form1 f = Start();
            // Filter 3 gives safe=off then safe=active (UNSAFEONLY), and size 3 gives imgsz=icon,
            // which both owl images pass, being under 150 pixels.
            Field<ComboBox>(f.searchAndSettingsPage, "Filter").SelectedIndex = 3;
            Field<ComboBox>(f.searchAndSettingsPage, "imageSize").SelectedIndex = 3;
            f.searchAndSettingsPage.lang.Text = "de";
            Search(f, "owl", "owl-unsafe.png");    // owl-1 is found by the safe search too
            Assert.Contains("/images?q=owl&safe=off&hl=de&imgsz=icon&start=0", Log());
            Assert.Contains("/images?q=owl&safe=active&hl=de&imgsz=icon&start=0", Log());
            Close(f);
        }

        [Fact]
        public void PlayControlsStepHoldAndFastForward()
        {
            Form1 f = Start();
            Field<NumericUpDown>(f.searchAndSettingsPage, "dwellUpDown").Value = 1;
            f.searchAndSettingsPage.searchTermBox.Text = "cat";
            Click(f.searchAndSettingsPage, "goButton_Click");
            Assert.True(Until(() => Shown(f) == "cat-a.png"));
            Click(f, "menuItemPause_Click");
            // Waits longer than the 1-second dwell to show that a pause holds the image.
            Until(() => false, 1.5);
            Assert.Equal("cat-a.png", Shown(f));
            Assert.Equal("cat-b.png", Step(f, "menuItemNext_Click"));
            Assert.Equal("cat-a.png", Step(f, "menuItemPrev_Click"));

            // With a 30-second dwell, only fast forward can change the image within 3 seconds.
            Field<NumericUpDown>(f.searchAndSettingsPage, "dwellUpDown").Value = 30;
            Click(f, "menuItemFastForward_Click");
            Assert.True(Until(() => Shown(f) != "cat-a.png", 3));
            Close(f);
        }

        [Fact]
        public void PresentationSettingsApplyOnTheNextImage()
        {
            Form1 f = Start();
            Search(f, "owl", "owl-1.png");
            // These settings are read only by Display, so the current image keeps its caption and
            // controls until the next step.
            Field<CheckBox>(f.searchAndSettingsPage, "seeCaptionsCheckbox").Checked = false;
            Field<CheckBox>(f.searchAndSettingsPage, "seeControlsCheckbox").Checked = false;
            Assert.True(f.roundButtonExit.Visible);
            Step(f, "menuItemNext_Click");
            Assert.False(f.captionLabel.Visible);
            Assert.False(f.roundButtonExit.Visible);
            Assert.False(f.upperPseudoTitle.Visible);
            Close(f);
        }

        [Fact]
        public void NoImagesShowsTheNoImagesPage()
        {
            Form1 f = Start();
            f.searchAndSettingsPage.searchTermBox.Text = "zebra";
            Click(f.searchAndSettingsPage, "goButton_Click");
            // No file name or site contains zebra, so the term has no images.
            Assert.True(Until(() => f.Text == "zebra - No images found!"));
            ((mshtml.IHTMLDocument2)f.searchAndSettingsPage.axWebBrowser1.Document).execCommand("Print", true, 0);
            Assert.Contains("<b>No images found!</b>", Log());
            Close(f);
        }

        [Fact]
        public void RefreshFetchesThePageAgainAndShowsTheSameImage()
        {
            Form1 f = Start();
            Search(f, "dog", "dog-1.png");
            // The split count is one more than the number of results-page requests for dog made so
            // far.
            int requests = Log().Split(new string[] { "/images?q=dog&" }, StringSplitOptions.None).Length;
            Click(f, "menuItemRefresh_Click");
            Assert.True(Until(() => Log().Split(new string[] { "/images?q=dog&" }, StringSplitOptions.None).Length > requests));
            // After the page is fetched again, the image is downloaded again, so it is the last
            // request logged.
            Assert.True(Until(() => Log().EndsWith("/www.dogs.example/dog-1.png" + Environment.NewLine)));
            Assert.Equal("dog-1.png", Shown(f));
            Close(f);
        }

        [Fact]
        public void MorePagesPlayAfterTheirParentAndCanBeSkipped()
        {
            Form1 f = Start();
            // Page 1 of cat holds cat-a and cat-b and a More link, because the site has four cats
            // and only two are listed per site.
            Search(f, "cat", "cat-a.png");
            Assert.Equal("cat-b.png", Step(f, "menuItemNext_Click"));
            // the More page's first page holds only images of the parent page: its Next page follows
            Assert.Equal("cat-c.png", Step(f, "menuItemNext_Click"));
            Assert.Equal("cat - page 1 more 1, image 1 of 2", f.Text);
            // The skip passes over the rest of the More pages; the parent has no Next page, so the
            // search restarts at cat-a, and that new parent page clears the skip.
            Assert.Equal("cat-a.png", Step(f, "menuItemSkipMore_Click"));
            Assert.False(f.skipRestOfTheseMorePages);

            Field<CheckBox>(f.searchAndSettingsPage, "fetchMoreCheckbox").Checked = false;
            // With More pages off, cat-b ends the results and the search restarts at cat-a.
            Assert.Equal("cat-b.png", Step(f, "menuItemNext_Click"));
            Assert.Equal("cat-a.png", Step(f, "menuItemNext_Click"));
            Close(f);
        }

        [Fact]
        public void TermLinesFromAFileAreSearchedInTurn()
        {
            Form1 f = Start();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "dog\n\nowl\n");
            f.searchAndSettingsPage.fileNameEdit.Text = file;
            f.searchAndSettingsPage.searchTermBox.Text = f.searchAndSettingsPage.TextFromFile(file);
            Search(f, f.searchAndSettingsPage.searchTermBox.Text, "dog-1.png");
            // Dog has one result, so Next ends it and the search moves to the file's next
            // non-empty line.
            Assert.Equal("owl-1.png", Step(f, "menuItemNext_Click"));
            Assert.Equal("owl", f.searchAndSettingsPage.searchTermBox.Text);
            Assert.Equal("dog-1.png", Step(f, "menuItemPrev_Click"));
            Close(f);
        }

        [Fact]
        public void SetPlayStateShowsTheControlsOfEachState()
        {
            Form1 f = Start();
            // state, then Pause, Next, Prev, Normal Play, Fast Forward shown, and forward
            object[][] rules =
            {
                new object[] { PlayState.rewind, true, false, false, true, true, false },
                new object[] { PlayState.playBackwards, true, false, false, true, true, false },
                new object[] { PlayState.paused, false, true, true, true, true, true },
                new object[] { PlayState.normalPlay, true, false, false, false, true, true },
                new object[] { PlayState.fastForward, true, false, false, true, false, true },
            };
            string[] buttons = { "roundButtonPause", "roundButtonNext", "roundButtonPrev", "roundButtonNormalPlay", "roundButtonFastForward" };
            string[] menuItems = { "menuItemPause", "menuItemNext", "menuItemPrev", "menuItemNormalPlay", "menuItemFastForward" };
            foreach (object[] rule in rules)
            {
                f.SetPlayState((PlayState)rule[0]);
                for (int k = 0; k < buttons.Length; k++)
                {
                    // Each control's visibility and each menu item's enabled state must match the
                    // row's column for that state.
                    Assert.True((bool)rule[k + 1] == Field<Control>(f, buttons[k]).Visible, rule[0] + " " + buttons[k]);
                    Assert.True((bool)rule[k + 1] == Field<MenuItem>(f, menuItems[k]).Enabled, rule[0] + " " + menuItems[k]);
                }
                Assert.Equal((bool)rule[6], f.forward);
                if (PlayState.normalPlay != (PlayState)rule[0] && PlayState.fastForward != (PlayState)rule[0])
                    Assert.False(f.roundButtonSkipMore.Visible || f.menuItemSkipMore.Enabled);
            }
            Close(f);
        }

        [Fact]
        public void PrintingGoesThroughTheMicroBrowser()
        {
            Form1 f = Start();
            f.searchAndSettingsPage.PrintHtml("<p>printed page</p>");
            Assert.Contains("<p>printed page</p>", Log());
            f.searchAndSettingsPage.PrintUrl("http://127.0.0.1:8091/printed-url");
            Assert.Contains("http://127.0.0.1:8091/printed-url", Log());
            Close(f);
        }
    }
}
