/*
 * Drives the Browser control against real temporary folders. Each test fills a fresh root with
 * Make and opens it through FileServices. Reload then waits for the Browser to raise
 * RefreshOrdered, and Names reads the listing back by walking the selection. Errors captures what
 * Log writes to standard error, and SelectedRowTop renders DrawContent into a bitmap. The tests
 * share Console.Error and the ResourceManager singleton, so the assembly turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controls.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Resources;
using Xunit;
using FileInfo = DRAVEVIO.Robotics.Paint.IO.FileServices.FileInfo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrowserTests
{
    /// <summary>
    /// Each test shows a Browser docked in a form, as the example does, on a folder of its own.
    /// </summary>
    public class BrowserTests : IDisposable
    {
        /// <summary>
        /// A new GUID under the temp folder gives each test instance its own root, so entries from
        /// one test never show in another's listing.
        /// </summary>
        private readonly string _root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Form _form = new Form { ClientSize = new Size(300, 200) };
        private readonly Browser _browser = new Browser { Dock = DockStyle.Fill };

        public BrowserTests()
        {
            Directory.CreateDirectory(_root);
            _form.Controls.Add(_browser);
            // Showing the form gives the docked Browser its real size, from which it works out its
            // visible rows, as the example's Shown handler notes.
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
            // The delete is recursive, so it also removes the nested folders that Make created.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Makes files under the root; a name ending in "/" makes a folder.
        /// </summary>
        private void Make(params string[] names)
        {
            foreach (string name in names)
            {
                string path = System.IO.Path.Combine(_root, name);
                // Folders must be listed before entries inside them, as in "sub/", "sub/sub/";
                // each file gets its own name as its content.
                if (name.EndsWith("/"))
                    Directory.CreateDirectory(path);
                else
                    File.WriteAllText(path, name);
            }
        }

        /// <summary>
        /// Runs the action and pumps messages until the reload it starts has been repainted.
        /// </summary>
        private void Reload(Action action)
        {
            bool done = false;
            // The handler is attached before the action runs, so a reload that finishes during the
            // action is still seen. The loop then pumps messages every 5 ms for up to 10 seconds,
            // and fails the assert instead of hanging.
            Handler<Browser> handler = delegate { done = true; };
            _browser.RefreshOrdered += handler;
            action();
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!done && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            _browser.RefreshOrdered -= handler;
            Assert.True(done);
        }

        private void Open()
        {
            Reload(() => _browser.SetFileServices(new FileServices(), _root));
        }

        /// <summary>
        /// The names of the listing, read by moving the selection from the top to the bottom.
        /// </summary>
        private List<string> Names()
        {
            // Names relies on Down keeping the selection at the bottom row and on names being
            // unique. It also needs at least one row, since an empty listing leaves Selection
            // null.
            List<string> names = new List<string>();
            _browser.Navigate(NavigationDirection.Top);
            do
            {
                names.Add(_browser.Selection.Name);
                _browser.Navigate(NavigationDirection.Down);
            } while (_browser.Selection.Name != names[names.Count - 1]);
            return names;
        }

        /// <summary>
        /// What the action writes to standard error.
        /// </summary>
        private static string Errors(Action action)
        {
            StringWriter error = new StringWriter();
            TextWriter old = Console.Error;
            Console.SetError(error);
            // The finally block restores the old writer even when the action throws, for example
            // from Reload's assert.
            try
            {
                action();
            }
            finally
            {
                Console.SetError(old);
            }
            return error.ToString();
        }

        /// <summary>
        /// The first row of the drawn listing that is painted in the cursor colour, or -1.
        /// </summary>
        private int SelectedRowTop(Bitmap bitmap)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
                _browser.DrawContent(graphics, new Rectangle(0, 0, bitmap.Width, bitmap.Height));

            // Scans column 150 from the top and compares ARGB values, so only an exact match with
            // CursorColor counts.
            for (int y = 0; y < bitmap.Height; y++)
                if (bitmap.GetPixel(150, y).ToArgb() == _browser.CursorColor.ToArgb())
                    return y;
            return -1;
        }

        [Fact]
        public void ListsTheRootSortedWithFoldersFirstAndTheFirstRowSelected()
        {
            Make("b.txt", "A.txt", "zdir/", "Cdir/");
            List<int> threads = new List<int>();
            // The test expects exactly one SelectionChanged during the reload, raised on the
            // test's own thread.
            _browser.SelectionChanged += delegate { threads.Add(Thread.CurrentThread.ManagedThreadId); };
            Open();

            Assert.Equal("Cdir", _browser.Selection.Name);
            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, threads);
            Assert.Equal(new[] { "Cdir", "zdir", "A.txt", "b.txt" }, Names());
        }

        [Fact]
        public void ARootThatDoesNotExistLeavesTheListEmptyAndLogsTheError()
        {
            // DirectoryInfo throws DirectoryNotFoundException for the missing root, and
            // Log.Exception prints the type name. Reload still expects RefreshOrdered, and after
            // Bottom on the empty list Selection stays null.
            string errors = Errors(() => Reload(() => _browser.SetFileServices(new FileServices(), _root + "/missing")));

            Assert.Contains("DirectoryNotFoundException", errors);
            _browser.Navigate(NavigationDirection.Bottom);
            Assert.Null(_browser.Selection);
        }

        [Fact]
        public void NavigateMovesTheSelectionOncePerChangeAndStopsAtBothEnds()
        {
            // Twenty-five entries make the list longer than one page, which is why page must land
            // below f24.
            for (int i = 0; i < 25; i++)
                Make("f" + i.ToString("00"));
            Open();
            List<string> changes = new List<string>();
            _browser.SelectionChanged += delegate(Browser sender, FileInfo value) { changes.Add(value.Name); };

            // Starting at f00, Up and PageUp change nothing. With page 10 the events run f10, f11,
            // f10, f24, f14, f00. Down at the bottom and PageDown at the bottom raise nothing. The
            // test expects assigning a new FileInfo named f05 to leave f00 selected with no event.
            _browser.Navigate(NavigationDirection.Up);
            _browser.Navigate(NavigationDirection.PageUp);
            _browser.Navigate(NavigationDirection.PageDown);
            int page = int.Parse(_browser.Selection.Name.Substring(1));
            Assert.InRange(page, 2, 23);
            _browser.Navigate(NavigationDirection.Down);
            _browser.Navigate(NavigationDirection.Up);
            _browser.Navigate(NavigationDirection.Bottom);
            _browser.Navigate(NavigationDirection.Down);
            _browser.Navigate(NavigationDirection.PageDown);
            _browser.Navigate(NavigationDirection.PageUp);
            _browser.Navigate(NavigationDirection.Top);
            _browser.Selection = new FileInfo(_browser.FileServices, "f05", false, 0, DateTime.Now);

            Assert.Equal(new[] { "f" + page.ToString("00"), "f" + (page + 1).ToString("00"), "f" + page.ToString("00"),
                "f24", "f" + (24 - page).ToString("00"), "f00" }, changes);
            Assert.Equal("f00", _browser.Selection.Name);
        }

        [Fact]
        public void EnterOpensAFolderAndEnterOnParentOrLevelUpGoesBack()
        {
            Make("sub/", "sub/sub/", "file.txt");
            List<string> paths = new List<string>();
            _browser.PathChanged += delegate(Browser sender, string path) { paths.Add(path); };
            // PathChanged reports paths relative to the root: "" at the root and "/sub" inside it.
            // Enter on "sub" gives "/sub", Enter on ".." gives "", Enter on "sub" again gives
            // "/sub", and LevelUp gives "". Enter on file.txt adds no path.
            Reload(() => _browser.SetFileServices(new FileServices(), _root + "/"));

            Reload(() => _browser.Navigate(NavigationDirection.Enter));
            Assert.Equal("..", _browser.Selection.Name);
            Assert.Equal(new[] { "..", "sub" }, Names());

            _browser.Navigate(NavigationDirection.Top);
            Reload(() => _browser.Navigate(NavigationDirection.Enter));
            Assert.Equal(new[] { "sub", "file.txt" }, Names());

            _browser.Navigate(NavigationDirection.Top);
            Reload(() => _browser.Navigate(NavigationDirection.Enter));
            Reload(() => _browser.Navigate(NavigationDirection.LevelUp));
            Assert.Equal(new[] { "", "/sub", "", "/sub", "" }, paths);

            _browser.Navigate(NavigationDirection.Bottom);
            _browser.Navigate(NavigationDirection.Enter);
            Assert.Equal(5, paths.Count);
            Assert.Equal("file.txt", _browser.Selection.Name);
        }

        [Fact]
        public void FiltersKeepFilesEndingWithAnExtensionInAnyCaseAndEveryFolder()
        {
            Make("dir/", "a.PNG", "b.png", "c.txt");
            Open();
            // Filter "png" keeps a.PNG and b.png but drops c.txt, while the folder stays. The
            // listing changes only after RefreshContent.
            _browser.AddFilter(new Filter("png", null));
            Reload(() => _browser.RefreshContent());

            Assert.Equal(new[] { "dir", "a.PNG", "b.png" }, Names());
        }

        [Fact]
        public void RefreshKeepsTheSelectedEntryOrSelectsTheFirstRowWhenItIsGone()
        {
            Make("a.txt", "b.txt", "c.txt");
            Open();
            // This selects b.txt. The later d.txt shows up only after RefreshContent, which keeps
            // b.txt selected.
            _browser.Navigate(NavigationDirection.Down);
            Make("d.txt");

            Reload(() => _browser.RefreshContent());
            Assert.Equal("b.txt", _browser.Selection.Name);
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt", "d.txt" }, Names());

            // Names left d.txt selected at the bottom, so deleting it makes the next refresh
            // select the first row, a.txt.
            File.Delete(System.IO.Path.Combine(_root, "d.txt"));
            Reload(() => _browser.RefreshContent());
            Assert.Equal("a.txt", _browser.Selection.Name);
        }

        [Fact]
        public void LabelsComeFromBrowserResxAndAreLoadedAgainWhenTheLanguageIsSet()
        {
            // The private label is cleared through reflection, so the test can see that setting
            // the language loads it again.
            FieldInfo label = typeof(Browser).GetField("_labelDate", BindingFlags.NonPublic | BindingFlags.Instance);
            label.SetValue(_browser, null);
            Language before = ResourceManager.Instance.Language;
            Language raised = null;
            Handler<ResourceManager, Language> handler = delegate(ResourceManager sender, Language value) { raised = value; };
            ResourceManager.Instance.LanguageChanged += handler;

            string errors = Errors(() => ResourceManager.Instance.Language = new Language("de"));
            // The handler is detached before the old language is restored, so raised still holds
            // "de".
            ResourceManager.Instance.LanguageChanged -= handler;
            ResourceManager.Instance.Language = before;

            Assert.Equal("de", raised.Name);
            Assert.Equal("Date", label.GetValue(_browser));
            Assert.Equal("", errors);
            // The test assembly embeds no resources for this type, so LoadResources returns null.
            Assert.Null(ResourceManager.Instance.LoadResources(typeof(BrowserTests)));
        }

        [Fact]
        public void DrawContentDrawsTheSelectedRowInTheCursorColorAndTheBorderWhileSet()
        {
            for (int i = 0; i < 25; i++)
                Make("f" + i.ToString("00"));
            Open();
            // Red makes the selected row findable. A top above zero means something is drawn above
            // the first row, and the black pixel at (0,0) is the border.
            _browser.CursorColor = Color.Red;
            Bitmap bitmap = new Bitmap(300, 200);

            int top = SelectedRowTop(bitmap);
            Assert.True(top > 0);
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            _browser.Navigate(NavigationDirection.Bottom);
            int bottom = SelectedRowTop(bitmap);
            Assert.True(bottom > top);
            // A taller control shows more rows, so the bottom row is drawn lower in the 400-pixel
            // bitmap.
            _form.ClientSize = new Size(300, 400);
            Assert.True(SelectedRowTop(new Bitmap(300, 400)) > bottom);

            _browser.Border = false;
            // The same bitmap is drawn over again, so pixel (0,0) changes only when the border is
            // no longer drawn there.
            SelectedRowTop(bitmap);
            Assert.NotEqual(Color.Black.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
        }
    }
}
