using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controls.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrowserTests
{
    /// <summary>
    /// Each test shows a Browser docked in a form, as the example does, on a folder of its own.
    /// </summary>
    public class BrowserTests : IDisposable
    {
        private readonly string _root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Form _form = new Form { ClientSize = new Size(300, 200) };
        private readonly Browser _browser = new Browser { Dock = DockStyle.Fill };

        public BrowserTests()
        {
            Directory.CreateDirectory(_root);
            _form.Controls.Add(_browser);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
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
            Handler<Browser> handler = delegate { done = true; };
            _browser.RefeshOrdered += handler;
            action();
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!done && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            _browser.RefeshOrdered -= handler;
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
            List<string> names = new List<string>();
            _browser.Navigate(NavigationDirection.Top);
            do
            {
                names.Add(_browser.Selection.Name);
                _browser.Navigate(NavigationDirection.Down);
            } while (_browser.Selection.Name != names[names.Count - 1]);
            return names;
        }

        [Fact]
        public void ListsTheRootSortedWithFoldersFirstAndTheFirstRowSelected()
        {
            Make("b.txt", "A.txt", "zdir/", "Cdir/");
            Open();

            Assert.Equal("Cdir", _browser.Selection.Name);
            Assert.Equal(new[] { "Cdir", "zdir", "A.txt", "b.txt" }, Names());
        }
    }
}
