/*
 * Lists the folders and files under a path on a file-services object and paints them as a
 * three-column table (name, size, date), with the selected row highlighted. SetFileServices stores
 * the root and service, then assigns Path. The Path setter calls RefreshContent, which clears the
 * list, marks the control busy and starts a background thread. That thread refills _content under
 * a lock, sorts it, restores or picks a selection, and passes control back to the UI thread
 * through _Refresh. OnPaint draws only the rows between _firstVisibleIndex and _lastVisibleIndex,
 * and Navigate moves the selection and shifts that window through SetVisibleIndexes. Filters added
 * with AddFilter restrict which files are listed and pick icons by extension.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Drawing;
using FileInfo = DRAVEVIO.Robotics.Paint.IO.FileServices.FileInfo;
using DRAVEVIO.Robotics.Paint.Resources;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controls.IO.FileServices
{

    /// <summary>
    /// NavigationDirection enumeration.
    /// </summary>
    public enum NavigationDirection
    {
        /// <summary>
        /// Up.
        /// </summary>
        Up,

        /// <summary>
        /// Down.
        /// </summary>
        Down,

        /// <summary>
        /// Top.
        /// </summary>
        Top,

        /// <summary>
        /// Bottom.
        /// </summary>
        Bottom,

        /// <summary>
        /// LevelUp.
        /// </summary>
        LevelUp,

        /// <summary>
        /// Enter.
        /// </summary>
        Enter,

        /// <summary>
        /// PageUp.
        /// </summary>
        PageUp,

        /// <summary>
        /// PageDown.
        /// </summary>
        PageDown
    }

    /// <summary>
    /// Browser is the component that shows content from a path on a file services.
    /// </summary>
    public class Browser : UserControl
    {
        #region Events
        /// <summary>
        /// SelectionChanged event.
        /// </summary>
        public event Handler<Browser, FileInfo> SelectionChanged;

        /// <summary>
        /// PathChanged event.
        /// </summary>
        public event Handler<Browser, string> PathChanged;

        /// <summary>
        /// Raised by _Refresh on the UI thread after each reload has finished and the control has
        /// been repainted.
        /// </summary>
        internal event Handler<Browser> RefreshOrdered;
        #endregion

        #region private constants
        /// <summary>
        /// Number of header rows. The header height is (_lineHeight + _Spacing) * _rowsHeader +
        /// _Spacing pixels.
        /// </summary>
        private const int _rowsHeader = 1;
        /// <summary>
        /// Padding in pixels around text inside each cell. A list row takes _lineHeight + 2 *
        /// _Spacing pixels, for example 14 + 4 = 18.
        /// </summary>
        private const int _Spacing = 2;
        /// <summary>
        /// Fixed pixel widths of the size and date columns. The name column gets whatever width
        /// remains.
        /// </summary>
        private const int _WidthSize = 50;
        private const int _WidthDate = 80;
        #endregion

        #region private variables
        /// <summary>
        /// Column titles and the loading text. Instance_LanguageChanged fills these for the current
        /// language.
        /// </summary>
        private string _labelName;
        private string _labelSize;
        private string _labelDate;
        private string _labelLoading;
        private System.Drawing.Pen _silverPen;
        private System.Drawing.Brush _blackBrush;
        private System.Drawing.Pen _blackPen;
        /// <summary>
        /// Fill brush for the selected row. It is rebuilt whenever CursorColor is set.
        /// </summary>
        private System.Drawing.Brush _brushSelection;
        private System.Drawing.Color _cursorColor;
        /// <summary>
        /// Static, so each new Browser replaces the instance that every Browser draws with. It
        /// makes magenta icon pixels transparent.
        /// </summary>
        private static ImageAttributes _imageAttributes;
        private static StringFormat _formatRightAlign;
        /// <summary>
        /// Height in pixels of one text line in the current font, rounded up. The row height and
        /// the visible-row count are derived from it.
        /// </summary>
        private int _lineHeight;
        /// <summary>
        /// Prefix joined in front of _currentPath by GetPath. _currentPath is the part that
        /// navigation changes and that PathChanged reports.
        /// </summary>
        private string _root;
        private string _currentPath;
        private DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices _fileServices;
        private List<Filter> _filters;
        /// <summary>
        /// Current directory listing. It also serves as the lock object shared by the reload
        /// thread, ClearContent and Navigate.
        /// </summary>
        private List<FileInfo> _content;
        private FileInfo _selection;
        /// <summary>
        /// Position of _selection in _content, or 0 when nothing is selected. The Selection setter
        /// keeps it in step, and Up, Down, PageUp and PageDown step from it.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Number of list rows that fit below the header in the current client height.
        /// </summary>
        private int _visibleLines;
        /// <summary>
        /// Window of _content that DrawContent paints: first is inclusive, last is exclusive.
        /// </summary>
        private int _firstVisibleIndex;
        private int _lastVisibleIndex;
        private bool _border;
        /// <summary>
        /// Both flags start true. Together they choose between one GetDir call and separate
        /// GetDirectories and GetFiles calls in _RefreshContent.
        /// </summary>
        private bool _files;
        private bool _folders;
        /// <summary>
        /// True from RefreshContent until _Refresh runs on the UI thread. While it is set, painting
        /// shows a gray background and the loading text instead of rows.
        /// </summary>
        private bool _busy;
        private IContainer components;
        private ImageList images;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public Browser()
        {
            // Fills the image list used by DrawContent: index 0 is the folder icon and index 1 is
            // the plain document icon.
            InitializeComponent();

            _busy = false;

            _formatRightAlign = new StringFormat();
            _formatRightAlign.Alignment = StringAlignment.Far;

            _imageAttributes = new ImageAttributes();
            _imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);

            _files = true;
            _folders = true;

            _content = new List<FileInfo>();
            _filters = new List<Filter>();

            Graphics graphics = CreateGraphics();
            // Measures "|" to get one text line's height. Ceiling rounds it up, so a height of
            // 13.4 becomes 14.
            _lineHeight = (int)System.Math.Ceiling(Drawing.Drawing.MeasureStringEx(graphics, "|", Font).Height);
            graphics.Dispose();

            _silverPen = new Pen(Color.Silver);
            _blackPen = new Pen(Color.Black);
            _blackBrush = new SolidBrush(Color.Black);
            // Set through the property so that _brushSelection is created together with the color.
            CursorColor = Color.LightSteelBlue;

            _fileServices = null;
            _border = true;

            // Subscribes to language changes and fills the labels at once, so the header has text
            // on the first paint.
            LoadResources();
        }
        #endregion

        #region member accesors
        /// <summary>
        /// Root
        /// </summary>
        public string Root
        {
            get
            {
                return _root;
            }
            set
            {
                _root = value;
            }
        }

        /// <summary>
        /// Path
        /// </summary>
        public string Path
        {
            get
            {
                return _currentPath;
            }
            set
            {
                // Stored before RefreshContent, because the reload thread reads _currentPath
                // through GetPath. PathChanged fires right after the thread starts, usually before
                // the listing is filled.
                _currentPath = value;

                RefreshContent();

                Fire_PathChanged();
            }
        }

        /// <summary>
        /// Font
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;

                // Recomputes the line height for the new font. _visibleLines is derived from it
                // only in SetFileServices and OnResize.
                Graphics graphics = CreateGraphics();
                _lineHeight = (int)System.Math.Ceiling(Drawing.Drawing.MeasureStringEx(graphics, "|", Font).Height);
                graphics.Dispose();
            }
        }

        /// <summary>
        /// Border
        /// </summary>
        public bool Border
        {
            get
            {
                return _border;
            }
            set
            {
                _border = value;

                // Repaints immediately so the frame appears or disappears.
                Refresh();
            }
        }

        /// <summary>
        /// Selection
        /// </summary>
        public FileInfo Selection
        {
            get
            {
                return _selection;
            }
            set
            {
                // Assigning the current value does nothing and raises no event.
                if (_selection == value) return;

                // A value that is not in the current list is ignored. Null clears the selection.
                if (value != null && !_content.Contains(value)) return;

                _selection = value;

                if (_selection != null)
                {
                    // Finds the new selection's position so that keyboard navigation can step from
                    // it. Falls back to 0 if it is not found.
                    int index = _content.FindIndex(delegate(FileInfo x)
                                                       {
                                                           return x == Selection;
                                                       });
                    _selectedIndex = (index == -1) ? 0 : index;
                }
                else
                {
                    _selectedIndex = 0;
                }

                // Raised only when the selection really changes, and always on the UI thread. A
                // change made by the background reload is handed over through BeginInvoke.
                if (SelectionChanged != null)
                    if (InvokeRequired)
                        BeginInvoke(SelectionChanged, this, _selection);
                    else
                        SelectionChanged(this, _selection);
            }
        }

        /// <summary>
        /// FileServices
        /// </summary>
        public DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices FileServices
        {
            get
            {
                return _fileServices;
            }
        }

        /// <summary>
        /// Returns or sets the current cursor color.
        /// </summary>
        public Color CursorColor
        {
            get
            {
                return _cursorColor;
            }
            set
            {
                _cursorColor = value;
                // The selected-row fill uses the new color from the next paint onward.
                _brushSelection = new SolidBrush(_cursorColor);
            }
        }
        #endregion

        #region resources
        private void LoadResources()
        {
            // Dispose removes this handler again.
            ResourceManager.Instance.LanguageChanged += new Handler<ResourceManager, Language>(Instance_LanguageChanged);

            // Runs the handler once with the current language so the labels are set before
            // anything is painted.
            Instance_LanguageChanged(ResourceManager.Instance, ResourceManager.Instance.Language);
        }

        /// <summary>
        /// Called when the language is changed from somewhere within the AppServer
        /// </summary>
        /// <param name="sender">The resource manager singleton</param>
        /// <param name="value">The new language</param>
        protected void Instance_LanguageChanged(ResourceManager sender, Language value)
        {
            //load the resources
            DRAVEVIO.Robotics.Paint.Resources.Resources resourceStrings = sender.LoadResources(typeof(Browser));
            // A null result means no resource set exists for this type. The labels then fall back
            // to fixed English text, and an error is logged.
            if (resourceStrings != null)
            {
                _labelName = resourceStrings.GetString("Name");
                _labelSize = resourceStrings.GetString("Size");
                _labelDate = resourceStrings.GetString("Date");
                _labelLoading = resourceStrings.GetString("Loading");
            }
            else //using the default materials
            {
                _labelName = "Name";
                _labelSize = "Size";
                _labelDate = "Date";
                _labelLoading = "Loading...";
                DRAVEVIO.Robotics.Paint.Logging.Log.Msg(Logging.Log.Severity.Error, GetType().ToString() + "::Instance_LanguageChanged(...): no resources found");
            }
        }
        #endregion

        #region methods
        private string GetPath()
        {
            // Joins root and path and collapses a doubled slash at the join. Root "/home/" plus
            // path "/jobs" gives "/home//jobs", which becomes "/home/jobs".
            string path = (_root + _currentPath).Replace("//", "/");
            // When both root and path are empty, the service is asked for "/".
            return (path.Length > 0) ? path : "/";
        }

        /// <summary>
        /// Sets the file services to browse.
        /// </summary>
        /// <param name="fileServices">The file services.</param>
        /// <param name="root">The root.</param>
        public void SetFileServices(DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices fileServices, string root)
        {
            // Root and service must be set before Path, because the Path setter immediately starts
            // a reload that uses both. Clearing Selection first makes the reload select the first
            // item.
            Root = root;
            _fileServices = fileServices;
            Selection = null;
            Path = "";
            // Rows that fit below a header one row tall. With a height of 200, _lineHeight 14 and
            // _Spacing 2, this is (200 - 18) / 18 = 10.
            _visibleLines = (ClientRectangle.Height - (_lineHeight + 2 * _Spacing)) / (_lineHeight + 2 * _Spacing);
            // The reload may still be running here, so this only resets the window.
            // _RefreshContent sets it again once the list is filled.
            SetVisibleIndexes(0);
        }

        /// <summary>
        /// Refreshes the content.
        /// </summary>
        public void RefreshContent()
        {
            // Without a file service nothing is loaded and the current list stays.
            if (_fileServices == null) return;

            // The list is emptied and painted gray with the loading text synchronously, before the
            // worker starts.
            _busy = true;
            ClearContent();
            this.Refresh();

            // A background thread does not keep the process alive. Each call starts a new thread,
            // and the threads queue on the _content lock.
            Thread thread = new Thread(_RefreshContent) { Name = "RefreshContent", IsBackground = true };
            thread.Start();
        }

        private void ClearContent()
        {
            // Waits for a running reload to release the list before clearing it.
            lock (_content)
            {
                _content.Clear();
            }//lock

        }


        private void _RefreshContent()
        {
            // The whole rebuild, including the selection fix-up, runs while holding the list lock.
            lock (_content)
            {
                try
                {
                    _content.Clear();

                    // Combined mode uses a single GetDir call. Directories always pass, and files
                    // pass if any filter's IsPartOf matches their name.
                    if (_folders && _files)
                    {
                        foreach (FileInfo fi in _fileServices.GetDir(GetPath()))
                        {
                            // The service's own "." and ".." entries are dropped. A synthetic ".."
                            // entry is added instead, below the root only.
                            if (!fi.Name.Equals(".") && !fi.Name.Equals(".."))
                                if (_filters.Count == 0 || fi.IsDirectory)
                                {
                                    _content.Add(fi);
                                }
                                else
                                {
                                    foreach (Filter filter in _filters)
                                    {
                                        if (filter.IsPartOf(fi.Name))
                                        {
                                            _content.Add(fi);
                                            break;
                                        }
                                    }
                                }
                        }

                        // A ".." entry is added only when the path holds something besides
                        // slashes. "" and "/" get none; "/jobs" gets one.
                        if (_currentPath.Trim('/').Length > 0)
                            _content.Insert(0, new FileInfo(_fileServices, "..", true, 0, DateTime.Now));
                    }
                    else
                    {
                        // In folders-only or files-only mode, directories and files come from
                        // separate calls, and only the enabled kind is listed.
                        if (_folders)
                        {
                            foreach (FileInfo fi in _fileServices.GetDirectories(GetPath()))
                            {
                                if (!fi.Name.Equals(".") && !fi.Name.Equals(".."))
                                    _content.Add(fi);
                            }

                            if (_currentPath.Trim('/').Length > 0)
                                _content.Insert(0, new FileInfo(_fileServices, "..", true, 0, DateTime.Now));
                        }

                        if (_files)
                        {
                            foreach (FileInfo fi in _fileServices.GetFiles(GetPath(), string.Empty))
                            {
                                if (_filters.Count == 0 || fi.IsDirectory)
                                {
                                    _content.Add(fi);
                                }
                                else
                                {
                                    foreach (Filter filter in _filters)
                                    {
                                        // Same case-insensitive suffix test as Filter.IsPartOf.
                                        // The first matching filter adds the file once.
                                        if (fi.Name.EndsWith(filter.Extension, StringComparison.OrdinalIgnoreCase))
                                        {
                                            _content.Add(fi);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Ordering comes from FileInfo's own comparison, so the inserted ".." ends up
                    // wherever that comparison puts it.
                    _content.Sort();
                    // With the last index at 0, SetVisibleIndexes always takes the passed value,
                    // so the window restarts at the top.
                    ClearVisibleIndexes();
                    SetVisibleIndexes(0);
                    // Selection still holds an object from the previous list. It is matched by
                    // FullPath because the reload created new FileInfo objects.
                    FileInfo current = Selection;
                    //fix to keep selection
                    if (current != null)
                    {
                        int id = _content.FindIndex(delegate(FileInfo x)
                                                        {
                                                            return x.FullPath.Equals(current.FullPath);
                                                        });
                        if (id != -1)
                        {
                            // Assigning from the worker thread raises SelectionChanged through
                            // BeginInvoke.
                            Selection = _content[id];
                            // Scrolls so the kept item is visible. With 30 items, 10 visible rows
                            // and id 25, first becomes 25, last 35 is trimmed to 30, and first
                            // moves back to 20.
                            SetVisibleIndexes(id);
                        }
                        else
                        {
                            SetSelectionToFirstItem();
                        }
                    }
                    else
                    {
                        SetSelectionToFirstItem();
                    }
                }
                catch (System.Exception e)
                {
                    // A failing listing is logged and leaves whatever was added. _Refresh still
                    // runs afterwards, so busy mode ends.
                    Log.Exception(e);
                }
            }
            // Called after the lock is released, so the UI thread can take the lock again while
            // repainting and navigating.
            _Refresh();
        }//_RefreshContent

        private void SetSelectionToFirstItem()
        {
            // An empty listing leaves the selection unchanged.
            if (_content.Count > 0)
            {
                Selection = _content[0];
            }
        }
        
        private void _Refresh()
        {
            // When called from the reload thread, this re-posts itself to the UI thread and
            // returns.
            if (InvokeRequired)
            {
                BeginInvoke(new Handler(_Refresh));
                return;
            }

            // Cleared before Refresh so that this repaint draws the rows instead of the loading
            // text.
            _busy = false;

            Refresh();

            try
            {
                // Exceptions thrown by listeners are logged and do not propagate.
                if (RefreshOrdered != null)
                    RefreshOrdered(this);
            }
            catch (System.Exception e)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
            }

        }
        #endregion

        #region overrides
        /// <summary>
        /// Called when the control needs to be rendered
        /// </summary>
        /// <param name="e">The OnPaint event arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Always redraws the whole client rectangle, whatever the clip region.
            DrawContent(e.Graphics, ClientRectangle);
        }
        #endregion

        #region public methods
        /// <summary>
        /// InitializeBrowser.
        /// </summary>
        public void InitializeBrowser()
        {
            // Empties the list and paints the loading text directly, without changing _busy. The
            // next OnPaint draws according to _busy.
            ClearContent();
            Graphics graphics = CreateGraphics();
            graphics.Clear(Color.Gray);
            DrawWorkingString(graphics);
            graphics.Dispose();
        }


        private void DrawWorkingString(Graphics graphics)
        {
            // Centered horizontally. Vertically, with Height 62, _lineHeight 14 and a text height
            // of 14, y is (62 - 14) / 2 + 7 = 31.
            graphics.DrawString(_labelLoading, Font, _blackBrush,
                (Width - graphics.MeasureString(_labelLoading, Font).Width) / 2,
                (Height - _lineHeight) / 2 + (graphics.MeasureString(_labelLoading, Font).Height) / 2
                );
        }


        /// <summary>
        /// Draws the content.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="rcClient">The RC client.</param>
        public void DrawContent(Graphics graphics, Rectangle rcClient)
        {
            // Gray while a reload runs, white once the list is ready.
            if (_busy)
            {
                graphics.Clear(Color.Gray);
            }
            else
            {
                graphics.Clear(Color.White);
            }

            // Shrinks the rectangle by one pixel so the right and bottom edges of the border stay
            // inside the client area.
            rcClient.Width -= 1;
            rcClient.Height -= 1;

            if (_border)
            {
                graphics.DrawRectangle(_blackPen, rcClient);

                // The header and rows are then laid out one pixel inside the border.
                rcClient.X += 1;
                rcClient.Y += 1;
                rcClient.Width -= 1;
                rcClient.Height -= 1;
            }

            Rectangle rcHeader = rcClient;

            Rectangle rc = rcHeader;
            // Name column width is the remainder after the two fixed columns. For an inner width
            // of 300, that is 300 - 80 - 50 = 170.
            rc.Width = rcHeader.Width - _WidthDate - _WidthSize;

            // Shades the name column over the full height. The size and date columns stay white.
            if (!_busy)
                graphics.FillRectangle(Brushes.WhiteSmoke, rc);

            // Header height with one row, _lineHeight 14 and _Spacing 2: (14 + 2) * 1 + 2 = 18,
            // the same as one list row.
            rcHeader.Height = (_lineHeight + _Spacing) * _rowsHeader + _Spacing;
            graphics.FillRectangle(Brushes.LightGray, rcHeader);

            graphics.DrawLine(_silverPen, rcHeader.Left, rcHeader.Bottom, rcHeader.Right - 1, rcHeader.Bottom);

            rc = rcHeader;
            rc.Width = rcHeader.Width - _WidthDate - _WidthSize;
            // Column dividers stop 4 pixels short of the header's top and bottom.
            graphics.DrawLine(_silverPen, rc.Right, rc.Top + 4, rc.Right, rc.Bottom - 4);
            rc.Y += _Spacing;
            rc.Height -= 2 * _Spacing;
            rc.X += _Spacing;
            rc.Width -= 2 * _Spacing;
            graphics.DrawString(_labelName, Font, _blackBrush, rc);

            Rectangle rcSize = rcHeader;
            // The size column starts where the name column ends.
            rcSize.X = rcHeader.Left + (rcHeader.Width - _WidthDate - _WidthSize);
            rcSize.Width = _WidthSize;
            graphics.DrawLine(_silverPen, rcSize.Right, rcSize.Top + 4, rcSize.Right, rcSize.Bottom - 4);
            rcSize.Y += _Spacing;
            rcSize.Height -= 2 * _Spacing;
            rcSize.X += _Spacing;
            rcSize.Width -= 2 * _Spacing;

            graphics.DrawString(_labelSize, Font, _blackBrush, rcSize, _formatRightAlign);

            Rectangle rcDate = rcHeader;
            rcDate.X = rcHeader.Left + rcHeader.Width - _WidthDate;
            rcDate.Width = _WidthDate;
            rcDate.Y += _Spacing;
            rcDate.Height -= 2 * _Spacing;
            rcDate.X += _Spacing;
            // The date text runs from its padded left edge to the right edge of the inner area.
            rcDate.Width = rcClient.Width - rcDate.Left;

            graphics.DrawString(_labelDate, Font, _blackBrush, rcDate, _formatRightAlign);

            // rcIcon keeps the name cell's position. The name text then moves right by the icon
            // width plus one pixel.
            Rectangle rcIcon = rc;
            rc.X += 1 + images.ImageSize.Width;
            rc.Width -= 1 + images.ImageSize.Width;

            rcIcon.Width = images.ImageSize.Width;
            // Moves the icon down by half the difference between the cell height and the icon
            // width; >> 1 halves it.
            rcIcon.Y += (rcIcon.Height - images.ImageSize.Width) >> 1;
            rcIcon.Height = images.ImageSize.Height;

            // During a reload, only the header and the loading text are drawn.
            if (_busy)
            {
                DrawWorkingString(graphics);
                return;
            }

            if (_content == null || _content.Count == 0)
            {
                return;
            }

            // Trims the window's end when the list is shorter than the window.
            UpdateVisibleIndexes();

            for (int i = _firstVisibleIndex; i < _lastVisibleIndex; i++)
            {
                FileInfo fi = _content[i];

                if (fi != null)
                {
                    // Each row first moves all four cells down one row height, so the first row
                    // lands just below the header.
                    rcIcon.Y += _lineHeight + 2 * _Spacing;
                    rc.Y += _lineHeight + 2 * _Spacing;
                    rcSize.Y += _lineHeight + 2 * _Spacing;
                    rcDate.Y += _lineHeight + 2 * _Spacing;
                    // Rows that would start below the control are not drawn.
                    if (rcIcon.Top > Height) return;

                    // The highlight spans the full inner width, behind the icon and text.
                    if (Selection == fi)
                    {
                        graphics.FillRectangle(_brushSelection, new Rectangle(rcClient.Left, rcIcon.Top, rcClient.Width, rcIcon.Height));
                    }

                    if (fi.IsDirectory)
                    {
                        graphics.DrawImage(images.Images[0], rcIcon, 0, 0, images.ImageSize.Width, images.ImageSize.Height,
                            GraphicsUnit.Pixel, _imageAttributes);
                        graphics.DrawString(fi.Name, Font, _blackBrush, rc);
                    }
                    else if (_filters.Count == 0)
                    {
                        graphics.DrawImage(images.Images[1], rcIcon, 0, 0, images.ImageSize.Width, images.ImageSize.Height,
                            GraphicsUnit.Pixel, _imageAttributes);
                        graphics.DrawString(fi.Name, Font, _blackBrush, rc);
                    }
                    else
                    {
                        bool found = false;

                        // The first filter whose extension matches supplies the icon; the plain
                        // icon is used when that filter has none.
                        foreach (Filter filter in _filters)
                        {
                            if (fi.Name.EndsWith(filter.Extension, StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                                if (filter.Icon != null)
                                {
                                    graphics.DrawImage(filter.Icon, rcIcon, 0, 0,
                                        images.ImageSize.Width, images.ImageSize.Height,
                                        GraphicsUnit.Pixel, _imageAttributes);
                                }
                                else
                                {
                                    graphics.DrawImage(images.Images[1], rcIcon, 0, 0,
                                        images.ImageSize.Width, images.ImageSize.Height,
                                        GraphicsUnit.Pixel, _imageAttributes);
                                }

                                // Removes the extension plus one separator character. With
                                // extension "pnt", "job.pnt" shows as "job", and "pnt" as nothing.
                                graphics.DrawString(fi.Name.Substring(0, System.Math.Max(0, fi.Name.Length - filter.Extension.Length - 1)),
                                    Font, _blackBrush, rc);
                                break;
                            }
                        }

                        // A file that matches no filter is drawn as in the unfiltered case.
                        if (!found)
                        {
                            graphics.DrawImage(images.Images[1], rcIcon, 0, 0, images.ImageSize.Width, images.ImageSize.Height,
                                GraphicsUnit.Pixel, _imageAttributes);
                            graphics.DrawString(fi.Name, Font, _blackBrush, rc);
                        }
                    }

                    if (!fi.IsDirectory)
                    {
                        // Thresholds are strict and the shifts truncate. 1536 bytes shows as "1k",
                        // while exactly 1024 bytes shows as "1024".
                        if (fi.Size > 1024 * 1024 * 1024)
                        {
                            graphics.DrawString((fi.Size >> 30).ToString() + "G", Font, _blackBrush, rcSize, _formatRightAlign);
                        }
                        else if (fi.Size > 1024 * 1024)
                        {
                            graphics.DrawString((fi.Size >> 20).ToString() + "M", Font, _blackBrush, rcSize, _formatRightAlign);
                        }
                        else if (fi.Size > 1024)
                        {
                            graphics.DrawString((fi.Size >> 10).ToString() + "k", Font, _blackBrush, rcSize, _formatRightAlign);
                        }
                        else
                        {
                            graphics.DrawString(fi.Size.ToString(), Font, _blackBrush, rcSize, _formatRightAlign);
                        }
                    }

                    DateTime now = DateTime.Now;
                    // MinValue means no date, so the date cell stays blank.
                    if (fi.LastModified > DateTime.MinValue)
                    {
                        // An entry modified on today's calendar date shows only its time. Other
                        // entries show the date.
                        if (fi.LastModified.Year == now.Year &&
                            fi.LastModified.Month == now.Month &&
                            fi.LastModified.Day == now.Day)
                            graphics.DrawString(fi.LastModified.ToString("HH:mm"), Font, _blackBrush, rcDate, _formatRightAlign);
                        else
                            graphics.DrawString(fi.LastModified.ToString("yyyy-MM-dd"), Font, _blackBrush, rcDate, _formatRightAlign);
                    }
                }
            }
        }
        #endregion

        #region onresize
        /// <summary>
        /// Called when the view is resized
        /// </summary>
        /// <param name="e">The onresize event arguments</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Once browsing, the rows that fit are worked out again as in SetFileServices.
            _visibleLines = (ClientRectangle.Height - (_lineHeight + 2 * _Spacing)) / (_lineHeight + 2 * _Spacing);
            // Reapplies the window to the new row count once a file service is set.
            if (_fileServices != null) SetVisibleIndexes(_firstVisibleIndex);
            Invalidate();
        }
        #endregion
        
        #region Navigate
        /// <summary>
        /// Navigates the browser content.
        /// </summary>
        /// <param name="direction">The direction.</param>
        public void Navigate(NavigationDirection direction)
        {
            // Like ClearContent, waits for a running reload to finish filling the list.
            lock (_content)
            switch (direction)
            {
                #region Enter
                case NavigationDirection.Enter:
                    {
                        // Enter acts only on a selected directory. Files are ignored.
                        if (Selection != null && Selection.IsDirectory)
                        {
                            if (Selection.Name.Equals(".."))
                            {
                                LevelUp();
                            }
                            else
                            {
                                // Adds a separator before appending the name. "" becomes "/jobs",
                                // and "/jobs" becomes "/jobs/old".
                                if (!_currentPath.EndsWith("/")) _currentPath += "/";
                                Path = _currentPath + Selection.Name;
                            }
                        }
                        break;
                    }
                #endregion

                #region Up
                case NavigationDirection.Up:
                    {
                        // Moves only while _selectedIndex still points at the selected entry and
                        // the list is not empty.
                        if (_content.Count > 0 && _content[_selectedIndex] == Selection)
                        {
                            if (_selectedIndex == 0)
                            {
                                break;
                            }

                            Selection = _content[_selectedIndex - 1];
                            // The window shifts only if the new selection is above it. With first
                            // at 5 and the selection moving from 5 to 4, first becomes 4.
                            SetVisibleIndexes(_firstVisibleIndex - 1);
                        }
                        break;
                    }
                #endregion

                #region Down
                case NavigationDirection.Down:
                    {
                        if (_content.Count > 0 && _content[_selectedIndex] == Selection)
                        {
                            if (_selectedIndex == _content.Count - 1)
                            {
                                break;
                            }

                            Selection = _content[_selectedIndex + 1];
                            // With a window of 0 to 10 and the selection moving to 10, the row
                            // falls outside, so first becomes 1 and last becomes 11.
                            SetVisibleIndexes(_firstVisibleIndex + 1);
                        }
                        break;
                    }
                #endregion

                #region Top
                case NavigationDirection.Top:
                    {
                        if (_content.Count > 0)
                        {
                            Selection = _content[0];
                            SetVisibleIndexes(0);
                        }
                        break;
                    }
                #endregion

                #region Bottom
                case NavigationDirection.Bottom:
                    {
                        if (_content.Count > 0)
                        {
                            Selection = _content[_content.Count - 1];
                            // Shows the last page. With 30 items and 10 rows, first becomes 20. A
                            // negative value is clamped to 0.
                            SetVisibleIndexes(_content.Count - _visibleLines);
                        }
                        break;
                    }
                #endregion

                #region LevelUp
                case NavigationDirection.LevelUp:
                    {
                        LevelUp();
                        break;
                    }
                #endregion

                #region PageUp
                case NavigationDirection.PageUp:
                    {
                        if (_content.Count > 0)
                        {
                            // Moves the selection up one page, stopping at 0. From 12 with 10 rows
                            // it goes to 2; from 5 it goes to 0.
                            int index = (((_selectedIndex - _visibleLines) > 0) ? (_selectedIndex - _visibleLines) : 0);
                            Selection = _content[index];
                            SetVisibleIndexes(_firstVisibleIndex - _visibleLines);
                        }

                        break;
                    }
                #endregion

                #region PageDown
                case NavigationDirection.PageDown:
                    {
                        if (_content.Count > 0)
                        {
                            // Moves down one page, stopping at the last item. From 25 with 30
                            // items and 10 rows it goes to 29.
                            int index = (((_selectedIndex + _visibleLines) < (_content.Count - 1)) ? (_selectedIndex + _visibleLines) : (_content.Count - 1));
                            Selection = _content[index];
                            SetVisibleIndexes(_firstVisibleIndex + _visibleLines);
                        }

                        break;
                    }
                    #endregion

            }//switch
        }

        private void SetVisibleIndexes(int value)
        {
            // Clamps the requested first row to the range from 0 to Count - 1.
            if (value < 0)
            {
                value = 0;
            }
            if (_content.Count > 0 && value >= _content.Count)
            {
                value = _content.Count - 1;
            }

            // The window moves only when the selected row lies outside the range from first
            // (inclusive) to last (exclusive); otherwise the first row stays.
            SetFirstVisibleIndex((_selectedIndex < _firstVisibleIndex)
                || (_selectedIndex >= _lastVisibleIndex) ? value : _firstVisibleIndex);

            SetLastVisibleIndex(_firstVisibleIndex + _visibleLines);

            // If the window runs past the end, it is pinned to the last rows, never starting below
            // 0.
            if (_content.Count > 0 && _lastVisibleIndex > _content.Count)
            {
                SetLastVisibleIndex(_content.Count);
                SetFirstVisibleIndex(System.Math.Max(0, _lastVisibleIndex - _visibleLines));
            }
        }

        private void ClearVisibleIndexes()
        {
            // Collapses the window to nothing so the next SetVisibleIndexes always places it.
            SetFirstVisibleIndex(0);
            SetLastVisibleIndex(0);
        }

        private void SetFirstVisibleIndex(int value)
        {
            _firstVisibleIndex = value;
        }

        private void SetLastVisibleIndex(int value)
        {
            _lastVisibleIndex = value;
        }

        private void UpdateVisibleIndexes()
        {
            // Only shrinks the end of the window when the list is shorter than a full window. It
            // never grows it.
            if (_content.Count > 0 && _content.Count < _firstVisibleIndex + _visibleLines)
            {
                SetLastVisibleIndex(_content.Count);
            }
        }

        private void LevelUp()
        {
            string tmpPath = _currentPath;
            // Drops a trailing slash, then cuts at the last slash. "/jobs/old/" becomes "/jobs",
            // "/jobs" becomes "", and "jobs" also becomes "".
            if (tmpPath.EndsWith("/")) tmpPath = tmpPath.Remove(tmpPath.Length - 1, 1);

            int index = tmpPath.LastIndexOf('/');

            if (index == -1)
                tmpPath = string.Empty;
            else
                tmpPath = tmpPath.Substring(0, index);

            // Going through the setter reloads the list and raises PathChanged.
            Path = tmpPath;
        }
        #endregion

        #region AddFilter
        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void AddFilter(Filter filter)
        {
            // Does not reload. The filter applies from the next RefreshContent, and to drawn names
            // from the next paint. Adding the same filter twice keeps both copies.
            _filters.Add(filter);
        }
        #endregion

        #region Fire _PathChanged
        private void Fire_PathChanged()
        {
            try
            {
                // Exceptions thrown by listeners are logged and not passed on.
                if (PathChanged != null)
                    PathChanged(this, _currentPath);
            }
            catch (System.Exception e)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
            }
        }
        #endregion
        /// <summary>
        /// Disposes of the resources (other than memory) used by the <see cref="T:System.Windows.Forms.UserControl"></see>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in LoadResources.
            if (disposing)
                ResourceManager.Instance.LanguageChanged -= new Handler<ResourceManager, Language>(Instance_LanguageChanged);
            base.Dispose(disposing);
        }

		
		#region Windows Form Designer generated code
        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Browser));
			this.images = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			//
			// images
			//
			this.images.Images.Clear();
			this.images.Images.Add(((System.Drawing.Image)(resources.GetObject("FolderClosed16"))));
			this.images.Images.Add(((System.Drawing.Image)(resources.GetObject("DocumentPlain16"))));
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "Browser";
			this.Size = new System.Drawing.Size(87, 62);
			this.ResumeLayout(false);
			
		}

        #endregion
 
	
    }//Browser
}//DRAVEVIO.Robotics.Paint.Controls.IO.FileServices
