using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controls.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IO.FileServices;

namespace Example
{
    /// <summary>
    /// Shows the folder named by the first argument in a Browser; each further argument is an
    /// extension that files are filtered by.
    /// </summary>
    public class ExampleForm : Form
    {
        private static readonly Dictionary<Keys, NavigationDirection> _keys = new Dictionary<Keys, NavigationDirection>
        {
            { Keys.Up, NavigationDirection.Up },
            { Keys.Down, NavigationDirection.Down },
            { Keys.Home, NavigationDirection.Top },
            { Keys.End, NavigationDirection.Bottom },
            { Keys.PageUp, NavigationDirection.PageUp },
            { Keys.PageDown, NavigationDirection.PageDown },
            { Keys.Enter, NavigationDirection.Enter },
            { Keys.Back, NavigationDirection.LevelUp }
        };

        private Browser _browser = new Browser();

        /// <summary>
        /// Constructor
        /// </summary>
        public ExampleForm(string[] args)
        {
            ClientSize = new System.Drawing.Size(400, 300);
            _browser.Dock = DockStyle.Fill;
            Controls.Add(_browser);

            _browser.PathChanged += delegate(Browser sender, string path) { Text = path; };
            _browser.SelectionChanged += delegate(Browser sender, FileInfo value) { Console.WriteLine(value.Name); };

            // Browser works out its visible rows from its size, so it gets its files once shown.
            Shown += delegate
            {
                for (int i = 1; i < args.Length; i++)
                    _browser.AddFilter(new Filter(args[i], null));
                _browser.SetFileServices(new FileServices(), args[0]);
            };
        }

        /// <summary>
        /// Maps the keys to Navigate.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            NavigationDirection direction;
            if (!_keys.TryGetValue(keyData, out direction))
                return base.ProcessCmdKey(ref msg, keyData);

            _browser.Navigate(direction);
            _browser.Invalidate();
            return true;
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args));
        }
    }
}
