/*
 * Plays an image search as a slideshow from a worker thread. Run polls form1's flags and calls
 * Play for each non-empty search term. Play keeps a history of results pages and an image index,
 * and asks Following which page comes next: a parent page, then its More pages, then the parent's
 * Next page. Load fetches and parses each page through Get, Parse and Subtract. Show downloads one
 * image and passes it to Display on the UI thread through the shown* and status fields, which it
 * sets before the blocking Invoke. Wait then turns form1's play flags into a step code that tells
 * Play where to go.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Elrorel
{
    /// <summary>
    /// The engine: searches the image search, fetches its results pages and images, and plays them in Form1.
    /// Runs on its own thread; every touch of a control goes through form1.Invoke.
    /// </summary>
    public class GoogImg
    {
        /// <summary>
        /// Lets Invoke run one-string methods such as Navigate and PropagateInfo on the UI thread.
        /// </summary>
        private delegate void StringInvoker(string s);
        /// <summary>
        /// Lets Invoke run the settings page's bool methods; their result comes back as an object
        /// and must be cast.
        /// </summary>
        private delegate bool BoolInvoker();

        /// <summary>one results page: a page of the search ("parent"), or one of a parent's "More" pages</summary>
        private class Page
        {
            /// <summary>
            /// Absolute address fetched by Load and, for UNSAFEONLY, fetched again with safe=active
            /// in place of safe=off.
            /// </summary>
            internal string url;
            internal int number;            // the parent page's number: the group of its More pages
            internal Page parent;           // null for a parent page
            internal int moreIndex;         // which of the parent's More links this page comes from
            internal ArrayList results;     // of Result; null until fetched
            /// <summary>
            /// Absolute More links of this page, in page order and without duplicates (Parse checks
            /// Contains); Following reads this list only on parent pages.
            /// </summary>
            internal ArrayList more = new ArrayList();
            /// <summary>
            /// Absolute address of this page's Next link, or null when it has none; on a More page
            /// it leads to that More page's own following page.
            /// </summary>
            internal string next;
        }

        private class Result
        {
            /// <summary>
            /// Unescaped image address; Subtract matches results by this string, compared exactly.
            /// </summary>
            internal string imgUrl;
            /// <summary>
            /// The whole matched link-and-thumbnail markup, shown with imgUrl in the settings
            /// page's imageURL box.
            /// </summary>
            internal string anchor;
            /// <summary>
            /// Text between the thumbnail and the site, with &lt;br&gt; turned into newlines and
            /// tags stripped, followed by the site.
            /// </summary>
            internal string caption;
            internal string site;
        }

        /// <summary>
        /// Group 1 is the link with its thumbnail, group 2 the imgurl value up to the next &amp; or
        /// quote, group 3 the text after the &lt;br&gt;, and group 4 the site in the green font;
        /// Singleline lets .*? cross lines, and the lazy match stops at the nearest green font.
        /// </summary>
        private static Regex resultRx = new Regex(
            "(<a href=\"/imgres\\?imgurl=([^&\"]*)&[^\"]*\"><img[^>]*></a>)<br>(.*?)<font color=#008000>(.*?)</font>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only the first such link between one result and the next is taken as that result's More
        /// link, because Parse limits the search range.
        /// </summary>
        private static Regex moreRx = new Regex("<a class=fl href=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches only a link whose whole text is Next; the first one in the page wins.
        /// </summary>
        private static Regex nextRx = new Regex("<a href=\"([^\"]*)\">Next</a>", RegexOptions.IgnoreCase);

        private Form1 form1;
        /// <summary>
        /// The settings page, whose fields give the term, filter, language, size, dwell time and
        /// display options.
        /// </summary>
        private SearchAndSettings page;
        /// <summary>
        /// Prefix of every search address and of root-relative links in fetched pages.
        /// </summary>
        private string searchBase;
        /// <summary>
        /// Term of the latest First, used in every status message.
        /// </summary>
        private string term;
        /// <summary>
        /// Direction of the last step, 1 or -1; Show returns it for an image that fails to load, so
        /// play passes over that image the same way.
        /// </summary>
        private int dir = 1;

        // what the UI thread shows next
        private Page shownPage;
        private Result shown;
        private Image shownImage;
        /// <summary>
        /// Title text that Display passes to PropagateInfo.
        /// </summary>
        private string status;

        /// <summary>
        /// Takes the settings page from form1, so searchAndSettingsPage must be set before this
        /// runs.
        /// </summary>
        public GoogImg(Form1 form1)
        {
            this.form1 = form1;
            this.page = form1.searchAndSettingsPage;
            // Falls back to the default host when App.config has no searchBase key.
            searchBase = ConfigurationManager.AppSettings["searchBase"];
            if (searchBase == null)
            {
                searchBase = "http://images.google.com";
            }
        }

        /// <summary>
        /// Never returns; polls form1 every 100 ms.
        /// </summary>
        public void Run()
        {
            // Control.Invoke needs the form's window handle, so nothing is invoked before the form
            // exists.
            while (!form1.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
            // The settings page is shown once at start, and again after any search with an empty
            // term.
            bool showSettings = true;
            for (;;)
            {
                if (form1.freshSearch)
                {
                    form1.freshSearch = false;
                    showSettings = page.searchTerm.Length == 0;
                    if (!showSettings)
                    {
                        // Play returns only when Wait sees freshSearch; the flag stays set, so the
                        // next pass of this loop clears it and starts the new term.
                        Play();
                    }
                }
                if (showSettings)
                {
                    showSettings = false;
                    form1.Invoke(new MethodInvoker(page.Show));
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Plays the search term's pages in turn until a new search is asked for.
        /// </summary>
        private void Play()
        {
            // Clears clicks left over from the last search so they do not act on the new one.
            form1.next = form1.prev = form1.refresh = form1.prev_assist = false;
            form1.skipRestInit = form1.skipRestOfTheseMorePages = false;
            dir = 1;
            ArrayList history = new ArrayList();    // the pages played, in order, for stepping back
            history.Add(First());
            // h indexes the current page in history and i the current image in that page.
            int h = 0, i = 0;
            // Whether any page since the last First gave images; an empty end of results then
            // means no images at all.
            bool found = false;
            for (;;)
            {
                Page cur = (Page)history[h];
                int d = dir;
                // Only pages without results are fetched, so stepping back reuses pages already
                // loaded; a failed load waits held, so only a refresh or a new search gets out.
                if (cur.results == null && !Load(cur))
                {
                    d = Wait(cur, true);
                }
                else
                {
                    // Set when stepping back into an earlier page, so play starts at that page's
                    // last image.
                    if (form1.prev_assist)
                    {
                        form1.prev_assist = false;
                        i = cur.results.Count - 1;
                    }
                    // A page left empty, for example a More page holding only its parent's images,
                    // shows nothing; d keeps dir, so play moves on the same way.
                    if (cur.results.Count > 0)
                    {
                        found = true;
                        // A refresh can refetch fewer results than before; this keeps i inside the
                        // new list.
                        i = Math.Min(i, cur.results.Count - 1);
                        d = Show(cur, i);
                    }
                }
                if (2 == d)
                {
                    return;
                }
                if (0 == d)
                {
                    // Refresh: dropping the results makes the next pass fetch the page again and
                    // show the same index, clamped.
                    cur.results = null;
                    continue;
                }
                if (3 == d)
                {
                    // Skip: i = Count, then i += 1, puts i past the end, so Following is called at
                    // once and sees the skip flag that Wait set.
                    i = cur.results.Count;
                    d = 1;
                }
                dir = d;
                i += d;
                if (i >= cur.results.Count)
                {
                    // Pages after h were reached before a step back; they are dropped and worked
                    // out again by Following.
                    history.RemoveRange(h + 1, history.Count - h - 1);
                    Page n = Following(cur);
                    if (null == n)
                    {
                        if (!found)
                        {
                            // Shows the no-images report, then waits held: a new search returns,
                            // and a refresh starts the term over.
                            form1.Invoke(new MethodInvoker(NoImages));
                            if (2 == Wait(cur, true))
                            {
                                return;
                            }
                        }
                        found = false;
                        // AnotherSearchAvailable runs on the UI thread and its result is ignored;
                        // First reads page.searchTerm again, so any term it sets takes effect.
                        form1.Invoke(new BoolInvoker(page.AnotherSearchAvailable));
                        history.Clear();
                        // h is -1 here, so h++ below makes the new first page index 0.
                        h = -1;
                        n = First();
                    }
                    if (null == n.parent)
                    {
                        // Reaching a new parent page ends any skip, so the next group's More pages
                        // play.
                        form1.skipRestOfTheseMorePages = false;
                    }
                    history.Add(n);
                    h++;
                    i = 0;
                }
                else if (i < 0)
                {
                    i = 0;
                    if (h > 0)
                    {
                        // Goes back one page; prev_assist makes the next pass start at that page's
                        // last image instead of i = 0.
                        h--;
                        form1.prev_assist = true;
                    }
                    else
                    {
                        dir = 1;    // nothing before the term's first page: on from there
                        // Before the term's first image: if the reverse search is available the
                        // play restarts from First, else the same first image is shown again.
                        if ((bool)form1.Invoke(new BoolInvoker(page.AnotherSearchAvailableReverse)))
                        {
                            found = false;
                            history.Clear();
                            history.Add(First());
                        }
                    }
                }
            }
        }

        /// <summary>the first page of the search term as the settings stand now</summary>
        private Page First()
        {
            term = page.searchTerm;
            // UNSAFEONLY is fetched as safe=off, and Load later subtracts what safe=active finds;
            // any other filter value goes into the address as it is.
            string filter = page.filterParam == "UNSAFEONLY" ? "&safe=off" : page.filterParam;
            Page p = new Page();
            // With filter "&safe=off", language "&hl=en" and an empty size, term owl gives
            // searchBase + "/images?q=owl&safe=off&hl=en&start=0".
            p.url = searchBase + "/images?q=" + Uri.EscapeDataString(term) + filter + page.languageParam + page.imageSizeParam + "&start=0";
            p.number = 1;
            return p;
        }

        /// <summary>the page played after p: its More pages (when fetched) come after their parent page</summary>
        private Page Following(Page p)
        {
            // Every page of a group, the parent and its More pages, works from the parent's More
            // list and Next link.
            Page parent = p.parent == null ? p : p.parent;
            // A skip applies only to the group whose number was current when it was asked for.
            bool skip = form1.skipRestOfTheseMorePages && form1.currentGroupMorePagesAtSkipRequest == parent.number;
            Page n = new Page();
            n.parent = parent;
            n.number = parent.number;
            // Leaving a parent page opens its first More link; fetchMore is checked only here, so
            // turning it off takes effect at the next parent page.
            if (null == p.parent && page.fetchMore && p.more.Count > 0 && !skip)
            {
                n.url = (string)p.more[0];
            }
            else if (null != p.parent && null != p.next && !skip)
            {
                // A More page's own Next page stays in the same More series, keeping its
                // moreIndex.
                n.url = p.next;
                n.moreIndex = p.moreIndex;
            }
            else if (null != p.parent && p.moreIndex + 1 < parent.more.Count && !skip)
            {
                // Once a More series ends, the parent's next More link starts a new series; for
                // example, moreIndex 0 of 3 links goes to link 1.
                n.moreIndex = p.moreIndex + 1;
                n.url = (string)parent.more[n.moreIndex];
            }
            else if (null != parent.next)
            {
                // After the last More series, or on a skip, the parent's Next page starts the next
                // group with number + 1.
                n.url = parent.next;
                n.parent = null;
                n.number = parent.number + 1;
            }
            else
            {
                // null means the term's results are over, and Play starts them again from First.
                return null;
            }
            return n;
        }

        /// <summary>fetches and parses a results page; false, with the error in the status, when it fails</summary>
        private bool Load(Page p)
        {
            // Shows the results page in the settings page's browser before it is fetched here.
            form1.Invoke(new StringInvoker(page.axWebBrowser1.Navigate), new object[] { p.url });
            try
            {
                // Parse also fills p.more and p.next from the same HTML.
                p.results = Parse(Get(p.url), p);
                if (page.filterParam == "UNSAFEONLY")
                {
                    // second pass: only what the safe search does not find
                    Subtract(p.results, Parse(Get(p.url.Replace("&safe=off", "&safe=active")), new Page()));
                }
                if (null != p.parent)
                {
                    // A More page drops the images its parent already showed; the parent always
                    // plays first, so its results are normally loaded.
                    Subtract(p.results, p.parent.results);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, whether network or parsing, leaves results null, so the next
                // refresh fetches the page again.
                p.results = null;
                Status(term + " - " + e.Message);
                return false;
            }
        }

        private string Get(string url)
        {
            // A new WebClient for each fetch, disposed at once; an HTTP error throws, and Load
            // catches it.
            using (WebClient wc = new WebClient())
            {
                return wc.DownloadString(url);
            }
        }

        private string Absolute(string link)
        {
            // Root-relative links such as "/images?q=..." get searchBase in front; any other link
            // is kept as it is.
            return link.StartsWith("/") ? searchBase + link : link;
        }

        private ArrayList Parse(string html, Page p)
        {
            ArrayList results = new ArrayList();
            MatchCollection ms = resultRx.Matches(html);
            for (int k = 0; k < ms.Count; k++)
            {
                Match m = ms[k];
                Result r = new Result();
                r.imgUrl = Uri.UnescapeDataString(m.Groups[2].Value);
                r.anchor = m.Groups[1].Value;
                r.site = m.Groups[4].Value;
                r.caption = Regex.Replace(m.Groups[3].Value.Replace("<br>", "\n") + r.site, "<[^>]*>", "").Trim();
                results.Add(r);

                int after = m.Index + m.Length;
                // The More link is looked for only between this result's end and the next result's
                // start, or the end of the HTML, so it belongs to this result.
                int end = k + 1 < ms.Count ? ms[k + 1].Index : html.Length;
                Match more = moreRx.Match(html, after, end - after);
                string link = more.Success ? Absolute(more.Groups[1].Value) : null;
                if (null != link && !p.more.Contains(link))
                {
                    p.more.Add(link);
                }
            }
            Match next = nextRx.Match(html);
            // A page without a Next link gets null, which ends its series or group in Following.
            p.next = next.Success ? Absolute(next.Groups[1].Value) : null;
            return results;
        }

        /// <summary>takes out of results the images that others hold</summary>
        private void Subtract(ArrayList results, ArrayList others)
        {
            foreach (Result o in others)
            {
                // Going backwards keeps RemoveAt from skipping the element after a removed one;
                // every copy of a matching address is removed.
                for (int k = results.Count - 1; k >= 0; k--)
                {
                    if (((Result)results[k]).imgUrl == o.imgUrl)
                    {
                        results.RemoveAt(k);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads and shows image i of p, then waits as the play state says.
        /// Returns the step: 1 next, -1 previous, 0 refresh, 2 new search, 3 skip the rest of these More pages.
        /// </summary>
        private int Show(Page p, int i)
        {
            Result r = (Result)p.results[i];
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // The whole image is read into memory before decoding; a failed download or
                    // data that is not an image throws here.
                    shownImage = Image.FromStream(new MemoryStream(wc.DownloadData(r.imgUrl)));
                }
            }
            catch (Exception e)
            {
                Status(term + " - " + r.imgUrl + ": " + e.Message);
                // Returns without waiting, so Play steps over the broken image in the current
                // direction.
                return dir;
            }
            // Set before Invoke, which blocks until Display has run, so Display sees this image's
            // values.
            shownPage = p;
            shown = r;
            // For example, "owl - page 1, image 1 of 2", or "cat - page 1 more 1, image 1 of 2" on
            // the first More series (moreIndex 0).
            status = term + " - page " + p.number + (null == p.parent ? "" : " more " + (p.moreIndex + 1))
                + ", image " + (i + 1) + " of " + p.results.Count;
            form1.Invoke(new MethodInvoker(Display));
            return Wait(p, false);
        }

        private void Display()
        {
            form1.captionLabel.Text = shown.caption;
            form1.captionLabel.Visible = page.seeCaptions;
            if (page.seeControls)
            {
                form1.ShowPlayBar();
            }
            else
            {
                form1.HidePlayBar();
            }
            // Skipping More pages is offered only on a More page, while playing forward, not
            // paused, and with no skip pending.
            bool more = null != shownPage.parent && form1.forward && PlayState.paused != form1.playState
                && !form1.skipRestOfTheseMorePages;
            form1.menuItemSkipMore.Enabled = more;
            form1.roundButtonSkipMore.Visible = more && page.seeControls;
            form1.upperPseudoTitle.Text = shown.site;
            page.imageURL.Text = shown.anchor + "\r\n" + shown.imgUrl;

            // fit the window to the image and the caption under it
            int width = Math.Max(280, shownImage.Width);
            int bottom = form1.pictureBox1.Top + shownImage.Height;
            form1.captionLabel.Top = bottom + 3;
            form1.captionLabel.Width = width;
            if (page.seeCaptions)
            {
                // With captions hidden, the caption's height is left out of the window size.
                bottom = form1.captionLabel.Bottom;
            }
            // Leaves 20 pixels below the image or caption, and the panel extends 80 pixels past
            // the client area.
            form1.ClientSize = new Size(width, bottom + 20);
            form1.panel1.Height = form1.ClientSize.Height + 80;
            form1.ShowImage(shownImage);
            form1.PropagateInfo(status);
            // The form starts transparent; the first shown image makes it visible.
            form1.Opacity = 1;
        }

        private void NoImages()
        {
            page.HtmlToDoc(page.ReportNoThumbs());
            form1.PropagateInfo(term + " - No images found!");
        }

        private void Status(string s)
        {
            // Called from the worker thread, so the title goes through Invoke.
            form1.Invoke(new StringInvoker(form1.PropagateInfo), new object[] { s });
        }

        /// <summary>
        /// Waits as the play state says; held, only for a refresh or a new search.
        /// Returns the step as Show does.
        /// </summary>
        private int Wait(Page p, bool held)
        {
            // The dwell time counts from the start of this wait; flags are polled every 50 ms, in
            // order: new search, refresh, skip, then play state.
            DateTime end = DateTime.Now.AddSeconds(page.dwelltime);
            for (;;)
            {
                if (form1.freshSearch)
                {
                    return 2;
                }
                if (form1.refresh)
                {
                    form1.refresh = false;
                    return 0;
                }
                if (!held)
                {
                    // On a parent page the skip is only recorded and waiting goes on; Following
                    // then passes over this group's More pages when play leaves the parent.
                    if (form1.skipRestInit)
                    {
                        form1.currentGroupMorePagesAtSkipRequest = p.number;
                        form1.skipRestOfTheseMorePages = true;
                        form1.skipRestInit = false;
                        if (null != p.parent)
                        {
                            return 3;
                        }
                    }
                    // While paused, only a Next or Prev click moves on, and each click is
                    // consumed.
                    if (PlayState.paused == form1.playState)
                    {
                        if (form1.next)
                        {
                            form1.next = false;
                            return 1;
                        }
                        if (form1.prev)
                        {
                            form1.prev = false;
                            return -1;
                        }
                    }
                    else if (PlayState.fastForward == form1.playState)
                    {
                        // Fast forward and rewind step at once, so each image stays only as long
                        // as its download and display take.
                        return 1;
                    }
                    else if (PlayState.rewind == form1.playState)
                    {
                        return -1;
                    }
                    else if (DateTime.Now >= end)
                    {
                        return form1.forward ? 1 : -1;
                    }
                }
                Thread.Sleep(50);
            }
        }
    }
}
