/*
 * Builds the viewer's toolbar strip. ToolbarPanel stacks a MainToolBar and a SearchToolBar in the
 * same rectangle on a black background, with the search bar hidden at first. MainToolBar shows a
 * page indicator on the left, which becomes a digits-only page-number box when its toggle is
 * checked. On the right, a search toggle asks the viewer to show its search bar. The page label is
 * rebuilt from the viewer's CurPage and TotalPageCount when editing ends, after a jump, and in
 * UpdateState.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using C1.Android.Core;

namespace C1.Android.Viewer
{
 
    /// <summary>
    /// Both toolbars get the same full-size rectangle, so their visibility decides which one is
    /// seen.
    /// </summary>
    internal class ToolbarPanel :  ViewGroup
    {
        FlexViewer _flexViewerBase;
        internal MainToolBar MainToolbar;
        internal SearchToolBar SearchToolbar;

        public ToolbarPanel(FlexViewer fvb) : base(fvb.Context)
		{
            this._flexViewerBase = fvb;
            this.SetupLayout();
        }

        private void SetupLayout()
        {
            this.ClearChildren();

            this.MainToolbar = new MainToolBar(this._flexViewerBase);
            this.SearchToolbar = new SearchToolBar(this.Context, this._flexViewerBase);

            this.SetBackground(ColorEx.Black);

            this.AddChild(MainToolbar);
            this.AddChild(SearchToolbar);

            // Only the main toolbar is visible after setup.
            this.SearchToolbar.SetVisible(false);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Child rectangles are local, so only the width and height of this rect are used.
            LayoutInternal(new C1Rect(l, t, r - l, b - t));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            C1Size availableSize = new C1Size(ViewEx.DoubleFromMeasureSpec(widthMeasureSpec), ViewEx.DoubleFromMeasureSpec(heightMeasureSpec));
            var desiredSize = GetIntrinsicContentSize(availableSize);
            this.SetMeasuredDimension((int)desiredSize.Width, (int)desiredSize.Height);
        }

        private C1Size GetIntrinsicContentSize(C1Size availableSize)
        {
            var probe = new C1Size(Double.PositiveInfinity, Double.PositiveInfinity);
            var mainToolbarSize = MainToolbar.GetMeasureSize(probe);
            var searchToolbarSize = SearchToolbar.GetMeasureSize(probe);

            // Width is the full available width. Height is the taller of the two toolbars measured
            // without limits, so heights of 48 and 56 give 56.
            return new C1Size(availableSize.Width, Math.Max(searchToolbarSize.Height, mainToolbarSize.Height));
        }

        private void LayoutInternal(C1Rect rect)
        {
            MainToolbar.Arrange(new C1Rect(0, 0, rect.Width, rect.Height));
            SearchToolbar.Arrange(new C1Rect(0, 0, rect.Width, rect.Height));
        }

    }

  
    /// <summary>
    /// Main toolbar: the page indicator and go-to box sit at the left, the search toggle at the
    /// right.
    /// </summary>
    internal class MainToolBar : ViewGroup
    {
        /// <summary>
        /// Path data assigned to _iconSearch as its drawing.
        /// </summary>
        const string SVG_SEARCH_ICON = "M12.323,2.398c-0.741-0.312-1.523-0.472-2.319-0.472c-2.394,0-4.544,1.423-5.476,3.625C3.907,7.013,3.896,8.629,4.49,10.102c0.528,1.304,1.494,2.333,2.72,2.99L5.467,17.33c-0.113,0.273,0.018,0.59,0.292,0.703c0.068,0.027,0.137,0.041,0.206,0.041c0.211,0,0.412-0.127,0.498-0.334l1.74-4.23c0.583,0.186,1.18,0.309,1.795,0.309c2.394,0,4.544-1.424,5.478-3.629C16.755,7.173,15.342,3.68,12.323,2.398z M14.488,9.77c-0.769,1.807-2.529,2.975-4.49,2.975c-0.651,0-1.291-0.131-1.897-0.387c-0.002-0.004-0.002-0.004-0.002-0.004c-0.003,0-0.003,0-0.003,0s0,0,0,0c-1.195-0.508-2.121-1.452-2.607-2.656c-0.489-1.205-0.477-2.53,0.03-3.727c0.764-1.805,2.525-2.969,4.487-2.969c0.651,0,1.292,0.129,1.898,0.386C14.374,4.438,15.533,7.3,14.488,9.77z";
        const string PAGES_GOTO_LABEL = "Page ";
        FlexViewer _flexViewerBase;
        C1ToggleButton _btnSearch;
        C1ToggleButton _btnGoto;
        TextView _lblPages;
        EditText _txtGoto;
        LinearLayout _layoutGoto;
        C1PathIcon _iconSearch;
        /// <summary>
        /// Cached by GetIntrinsicContentSize and reused by LayoutInternal. It stays empty until the
        /// first measure.
        /// </summary>
        C1Size _btnSearchDesiredSize;
        C1Size _btnGotoDesiredSize;
        C1Rect _viewport = C1Rect.Empty;
        bool _disposed = false;
        
        /// <summary>
        /// Index 0 formats a single page with the total, and index 1 formats a page range with the
        /// total.
        /// </summary>
        readonly string[] PAGES_X_OF_TOTAL_LABEL = { "Page {0} of {1}", "Page {0}-{1} of {2}"};

        public MainToolBar(FlexViewer fvb) : base(fvb.Context)
        {
            this._flexViewerBase = fvb;
            this.SetupLayout();
            this.UpdatePagesLabel();
            // The search button and page label are shown only if the viewer already has pages.
            this.UpdateState(this._flexViewerBase.TotalPageCount > 0);
        }

        private void SetupLayout()
        {
            this.ClearChildren();

            _btnGoto = new C1ToggleButton(this.Context);
            _btnGoto.IsChecked = false;
            _btnGoto.SetBackground(ColorEx.Transparent);
            _btnGoto.Checked += BtnGoTo_Checked;

            _lblPages = new TextView(this.Context);
            _lblPages.SetAlignments(HorizontalAlignmentEx.Left, VerticalAlignmentEx.Center);
            _lblPages.SetForeground(ColorEx.White);
            LabelEx.SetText(_lblPages, PAGES_GOTO_LABEL);
            _lblPages.SetPadding(ThicknessEx.Create(12, 25, 6, 25));

            _txtGoto = new EditText(this.Context);
            _txtGoto.SetBackground(ColorEx.White);
            // The key listener accepts only the digits 0 to 9.
            _txtGoto.KeyListener = global::Android.Text.Method.DigitsKeyListener.GetInstance("0123456789");
            _txtGoto.SetSingleLine(true);
            _txtGoto.SetWidth(100);
            _txtGoto.SetTextSize(global::Android.Util.ComplexUnitType.Dip, 14);
            // Any editor action with non-empty text jumps to that page. Empty text is ignored and
            // the box stays open.
            _txtGoto.EditorAction += delegate (object s, TextView.EditorActionEventArgs e) {
                if (_txtGoto.Text.Length != 0)
                {
                    GotoPage(_txtGoto.Text);
                }
            };
            _txtGoto.SetTextAlignment(GravityFlags.Right.ToTextAlignment());
            _txtGoto.FocusChange += _txtGoto_FocusChange;
            // Hidden until the go-to button is checked.
            _txtGoto.SetVisible(false);

            _layoutGoto = new LinearLayout(this.Context);
            _layoutGoto.SetVerticalGravity(GravityFlags.Center);
            _layoutGoto.AddChild(_lblPages);
            _layoutGoto.AddChild(_txtGoto);

            // The same layout serves as content in both states, so checking the button changes
            // only what the label and the box show.
            _btnGoto.CheckedContent = _layoutGoto;
            _btnGoto.UncheckedContent = _layoutGoto;

            this.AddChild(_btnGoto);

            _btnSearch = new C1ToggleButton(this.Context);
            _btnSearch.IsChecked = false;
            _btnSearch.SetBackground(ColorEx.Transparent);
            _btnSearch.SetForeground(ColorEx.White);

            _iconSearch = new C1PathIcon(this.Context);
            // The icon is 15 dp square, converted to pixels for the current screen.
            _iconSearch.SetRenderSize(global::Android.App.Application.Context.ConvertDipsToPixels(15), global::Android.App.Application.Context.ConvertDipsToPixels(15));
            _iconSearch.Data = SVG_SEARCH_ICON;

            _btnSearch.CheckedContent = _iconSearch;
            _btnSearch.UncheckedContent = _iconSearch;

            _btnSearch.Checked += BtnSearch_Checked;
            this.AddChild(_btnSearch);

        }

        /// <summary>
        /// Leaving the box without confirming ends edit mode. UpdatePagesLabel hides the box,
        /// unchecks the button and restores the page text.
        /// </summary>
        private void _txtGoto_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                this.UpdatePagesLabel();
            }
        }

        private void BtnSearch_Checked(object sender, EventArgs e)
        {
            this._flexViewerBase.ShowSearchToolBar();
        }
        /// <summary>
        /// IsChecked decides whether this handler enters or leaves edit mode.
        /// </summary>
        private void BtnGoTo_Checked(object sender, EventArgs e)
        {
            if (_btnGoto.IsChecked)
            {
                // In edit mode the label shrinks to the bare prefix so the box can follow it.
                LabelEx.SetText(_lblPages, PAGES_GOTO_LABEL);
                _txtGoto.SetVisible(true);
                // Pre-fills the box with the first current page and selects all of it, so typing
                // replaces the number instead of appending to it.
                EntryEx.SetText(_txtGoto, _flexViewerBase.CurPage[0].ToString());
                _txtGoto.Focus();
                _txtGoto.SelectAll();
            }
            else
            {
                _txtGoto.SetVisible(false);
                this.UpdatePagesLabel();
            }
        }

        /// <summary>
        /// Refreshing the label always leaves edit mode first, so callers need not close the box
        /// themselves.
        /// </summary>
        internal void UpdatePagesLabel()
        {
            if (this._txtGoto.IsVisible())
            {
                this._txtGoto.SetVisible(false);
                // Unchecking here keeps the button state in step with the hidden box.
                this._btnGoto.IsChecked = false;
            }

            var pages = this._flexViewerBase.CurPage;
            // A second page of 0, or one equal to the first, means a single current page. With 10
            // pages, {3, 0} or {3, 3} gives "Page 3 of 10", while {3, 4} gives "Page 3-4 of 10".
            if (pages[1] == 0 || pages[0] == pages[1])
            {
                LabelEx.SetText(this._lblPages, string.Format(PAGES_X_OF_TOTAL_LABEL[0], pages[0], this._flexViewerBase.TotalPageCount));
            }
            else
            {
                LabelEx.SetText(this._lblPages, string.Format(PAGES_X_OF_TOTAL_LABEL[1], pages[0], pages[1], this._flexViewerBase.TotalPageCount));
            }
        }

        internal void UpdateState(bool isOpenDocument)
        {
            if (isOpenDocument)
            {
                this.UpdatePagesLabel();
                this._btnSearch.SetVisible(true);
            }
            else
            {
                // With no document the label is blank and search is hidden.
                LabelEx.SetText(this._lblPages, string.Empty);
                this._btnSearch.SetVisible(false);
            }
        }
        
        /// <summary>
        /// The button is unchecked before navigating, and the label is rebuilt from CurPage after
        /// the jump. This method always returns true.
        /// </summary>
        internal bool GotoPage(string pageNumber)
        {
            this._btnGoto.IsChecked = false;

            this._flexViewerBase.GotoPageNumber(pageNumber);

            this.UpdatePagesLabel();

            return true;
        }

        internal C1Rect Viewport
        {
            get
            {
                // At design time a fixed 2000 × 2000 rect is returned instead of the stored value.
                if(this._flexViewerBase.IsDesignTime())
                {
                    return new C1Rect(0, 0, 2000, 2000);
                }

                return _viewport;
            }
            set
            {
                // Measure is invalidated only when the rect actually changes.
                if( value != _viewport)
                {
                    _viewport = value;
                    this.InvalidateMeasure();
                }
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Only the size matters here, because children are placed in local coordinates.
            LayoutInternal(new C1Size(right - left, bottom - top));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // 剥取尺寸信息. 
            var wSize = MeasureSpec.GetSize(widthMeasureSpec);
            var hSize = MeasureSpec.GetSize(heightMeasureSpec);

            var desiredSize = GetIntrinsicContentSize(new C1Size(wSize, hSize));

            this.SetMeasuredDimension((int)desiredSize.Width, (int)desiredSize.Height);
        }

        private C1Size GetIntrinsicContentSize(C1Size availableSize)
        {
            var probe = new C1Size(Double.PositiveInfinity, Double.PositiveInfinity);

            _btnSearchDesiredSize = this._btnSearch.GetMeasureSize(probe);
            _btnGotoDesiredSize = this._btnGoto.GetMeasureSize(probe);

            // The buttons are measured without limits, and the bar takes the taller of their
            // heights and the whole available width.
            var height = Math.Max(_btnSearchDesiredSize.Height, _btnGotoDesiredSize.Height);
            return new C1Size(availableSize.Width, height);
        }

        private void LayoutInternal(C1Size finalSize)
        {
            // If layout runs before any measure has filled the cache, the button is measured
            // against the final size instead.
            if (this._btnSearchDesiredSize.IsEmpty)
            {
                this._btnSearchDesiredSize = this._btnSearch.GetMeasureSize(finalSize);
            }

            // Right-aligned and vertically centred: in a 400 × 60 bar, a 40 × 30 button lands at
            // (360, 15).
            var finalRect = new C1Rect(finalSize.Width - this._btnSearchDesiredSize.Width,
                (finalSize.Height - _btnSearchDesiredSize.Height) / 2, _btnSearchDesiredSize.Width, _btnSearchDesiredSize.Height);

            this._btnSearch.Arrange(finalRect);

            if (this._btnGotoDesiredSize.IsEmpty)
            {
                this._btnGotoDesiredSize = this._btnGoto.GetMeasureSize(finalSize);
            }

            // The go-to button is left-aligned and vertically centred the same way.
            finalRect = new C1Rect(0,
                (finalSize.Height - _btnGotoDesiredSize.Height) / 2, _btnGotoDesiredSize.Width, _btnGotoDesiredSize.Height);

            this._btnGoto.Arrange(finalRect);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A repeated dispose skips the cleanup but still reaches base.Dispose.
                if(_disposed)
                    return;

                _disposed = true;

                // Children are detached from this bar before each control is disposed.
                this.ClearChildren();


                if (_btnSearch != null)
                {
                    // Handlers are removed before each control is disposed, so its events no
                    // longer call into this toolbar.
                    _btnSearch.Checked -= BtnSearch_Checked;
                    
                    _btnSearch.ClearChildren();
                    _btnSearch.Dispose();
                    _btnSearch = null;
                }

                _iconSearch?.Dispose();
                _iconSearch = null;

                if (_btnGoto != null)
                {
                    _btnGoto.Checked -= BtnGoTo_Checked;

                    _btnGoto.ClearChildren();
                    _btnGoto.Dispose();
                    _btnGoto = null;
                }
                // _layoutGoto served as the go-to button's content, so it is cleared and disposed
                // separately after the button.
                _layoutGoto?.ClearChildren();
                _layoutGoto?.Dispose();
                _layoutGoto = null;

                _lblPages?.Dispose();
                _lblPages = null;

                if (_txtGoto != null)
                {
                    // The focus handler and the key listener are both released before the box is
                    // disposed.
                    _txtGoto.FocusChange -= _txtGoto_FocusChange;

                    _txtGoto.KeyListener = null;
                    _txtGoto.Dispose();
                    _txtGoto = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
