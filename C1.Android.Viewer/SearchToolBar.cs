/*
 * Provides a one-row search bar with a close button, a text box, and previous and next buttons. A
 * keyboard editor action runs SearchText: non-empty text starts a search in the viewer, and the
 * navigation buttons appear only when it finds matches, otherwise a no-match display is shown.
 * Empty text hides the buttons and resets the search. Previous and next move the viewer's search
 * manager, refresh the highlight and scroll to the current result, and close hides the bar.
 * Measuring takes the available width and the tallest of the text box and navigation buttons;
 * layout puts close on the left, the box in the middle and the navigation on the right.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using C1.Android.Core;

namespace C1.Android.Viewer
{
    class SearchToolBar : LinearLayout
    {
        private FlexViewer _flexViewer;
        private EditText _searchBox;
        private C1ToggleButton _nextButton;
        private C1ToggleButton _previousButton;
        private C1ToggleButton _btnClose;
        public SearchToolBar(Context context, FlexViewer flexViewer) : base(context)
        {
            _flexViewer = flexViewer;
            _btnClose = new C1ToggleButton(context);
            _nextButton = new C1ToggleButton(context);
            _previousButton = new C1ToggleButton(context);
            _searchBox = new EditText(context);

            Initialize();
            
        }
        void Initialize()
        {
            // At design time the method returns before any child or handler is added, so the bar
            // stays empty.
            if (_flexViewer != null && _flexViewer.IsDesignTime())
        {
                return;
            }

            var iconRight = C1IconTemplate.ChevronRight.CreateIcon();
            var iconLeft = C1IconTemplate.ChevronLeft.CreateIcon();

            C1FontIcon iconC1Close = new C1FontIcon(Context) { Text = "X" };

            // All three icons are rendered at 15 by 15 density-independent pixels, converted to
            // device pixels.
            iconRight.SetRenderSize(global::Android.App.Application.Context.ConvertDipsToPixels(15), global::Android.App.Application.Context.ConvertDipsToPixels(15));
            iconLeft.SetRenderSize(global::Android.App.Application.Context.ConvertDipsToPixels(15), global::Android.App.Application.Context.ConvertDipsToPixels(15));
            iconC1Close.SetRenderSize(global::Android.App.Application.Context.ConvertDipsToPixels(15), global::Android.App.Application.Context.ConvertDipsToPixels(15));
            _searchBox.SetBackground(ColorEx.White);
            _searchBox.SetPadding(5,5,5,5); 
            _searchBox.EditorAction += _searchBox_EditorAction;
            // Plain text with auto-correct; ImeAction.Search makes the keyboard's action key raise
            // EditorAction, which starts the search.
            _searchBox.InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextFlagAutoCorrect; 
            _searchBox.ImeOptions = ImeAction.Search;

            _nextButton.SetBackground(ColorEx.Transparent); 
            _nextButton.SetForeground(ColorEx.White);   
            _nextButton.Padding = ThicknessEx.Create(10);
            _nextButton.CheckedContent = iconRight;
            _nextButton.UncheckedContent = iconRight;
            // Both navigation buttons start hidden and only appear after a search that finds
            // matches.
            _nextButton.SetVisible(false); 

            _previousButton.SetBackground(ColorEx.Transparent); 
            _previousButton.SetForeground(ColorEx.White); 
            _previousButton.Padding = ThicknessEx.Create(10);
            _previousButton.CheckedContent = iconLeft;
            _previousButton.UncheckedContent = iconLeft;
            _previousButton.SetVisible(false);

            _btnClose.SetBackground(ColorEx.Transparent);
            _btnClose.SetForeground(ColorEx.White);
            _btnClose.Padding = ThicknessEx.Create(10);
            _btnClose.CheckedContent = iconC1Close;
            _btnClose.UncheckedContent = iconC1Close; 

            // The child order does not decide placement, because OnLayout arranges each child into
            // an explicit rectangle.
            this.AddChild(_btnClose);
            this.AddChild(_searchBox);
            this.AddChild(_previousButton);
            this.AddChild(_nextButton);
            

            // The buttons' Checked event serves as the press action for navigation and close.
            _nextButton.Checked += _nextButton_Checked;
            _previousButton.Checked += _previousButton_Checked;

            _btnClose.Checked += _btnClose_Checked;

            
        }

        void _btnClose_Checked(object sender, EventArgs e)
        {
            _flexViewer.HideSearchToolBar(); 
        }

        void _previousButton_Checked(object sender, EventArgs e)
        {
            // The index moves first, so the highlight refresh and the scroll both use the new
            // current result.
            _flexViewer.searchManager.Previous(); 
            _flexViewer.RefreshHighLightContent();
            _flexViewer.GotoSearchIndexPosition();
        }

        void _nextButton_Checked(object sender, EventArgs e)
        {
            _flexViewer.searchManager.Next(); 
            _flexViewer.RefreshHighLightContent();
            _flexViewer.GotoSearchIndexPosition();
        }

        void _btnClose_Click(object sender, EventArgs e)
        {
            _flexViewer.HideSearchToolBar();  
        }

        internal  void ClearText()
        {
            // This empties the box without running a search.
            if (_searchBox != null)
            {
                _searchBox.Text = string.Empty; 
            }
        }

        internal void SetVisibleNextPreviousButton(bool visible)
        {
            if (_previousButton != null)
            {
                _previousButton.SetVisible(visible);
            }

            if (_nextButton != null)
            {
                _nextButton.SetVisible(visible);
            }
        }

        void _previousButton_Click(object sender, EventArgs e)
        {
            _flexViewer.searchManager.Previous();
            _flexViewer.RefreshHighLightContent();
            _flexViewer.GotoSearchIndexPosition(); 

        }

        void _nextButton_Click(object sender, EventArgs e)
        {
            _flexViewer.searchManager.Next();
            _flexViewer.RefreshHighLightContent();
            _flexViewer.GotoSearchIndexPosition();
        }
        C1Size GetIntrinsicContentSize(C1Size availableSize)
        {
            // Each child is measured with unbounded space, so it reports its natural size.
            var childSize = new C1Size(double.PositiveInfinity, double.PositiveInfinity);
            _btnClose.GetMeasureSize(childSize); 
            var preButtonDesiredSize = _previousButton.GetMeasureSize(childSize); 
            var nextButtonDesiredSize = _nextButton.GetMeasureSize(childSize);  
            var searchBoxDesiredSize = _searchBox.GetMeasureSize(childSize);
            // The close button's height is left out of the maximum. For example, buttons of 40 and
            // a box of 52 give a height of 52.
            return new C1Size(availableSize.Width, Math.Max(Math.Max(preButtonDesiredSize.Height, nextButtonDesiredSize.Height), searchBoxDesiredSize.Height)); 
        }
        internal void Focus()
        {
            _searchBox?.Focus();
        }
        void LayoutInternal(C1Rect rect)
        {
            var textBoxSize = _searchBox.GetDesiredSize();
            var preButtonSize = _previousButton.GetDesiredSize(); 
            var nextButtonSize = _nextButton.GetDesiredSize();
            var closeButtonSize = _btnClose.GetDesiredSize();
            // The middle width is what remains after the visible navigation buttons and the close
            // button. For example, 1000 - (45 + 45 + 50) = 860, or 950 with navigation hidden.
            var centreWidth = rect.Width - ((_previousButton.IsVisible() ? preButtonSize.Width : 0) + (_nextButton.IsVisible() ? nextButtonSize.Width : 0) + closeButtonSize.Width); 

            _btnClose.Arrange(new C1Rect(0, 0, closeButtonSize.Width, rect.Height)); 
            // The navigation buttons sit right after the middle area and are arranged even while
            // hidden.
            _previousButton.Arrange(new C1Rect(centreWidth + closeButtonSize.Width, 0, preButtonSize.Width, rect.Height));
            _nextButton.Arrange(new C1Rect(centreWidth + preButtonSize.Width + closeButtonSize.Width, 0, nextButtonSize.Width, rect.Height));
            // The box is centered vertically, for example (60 - 52) / 2 = 4 from the top.
            _searchBox.Arrange(new C1Rect(closeButtonSize.Width, (rect.Height - textBoxSize.Height) / 2, centreWidth, textBoxSize.Height));
        }

        void SearchText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The viewer returns the number of matches, and only a positive count reveals
                // navigation.
                int docTotal = _flexViewer.SearchText(text, false, false, false);
                if (docTotal > 0)
                {
                    SetVisibleNextPreviousButton(true);
                }
                else
                {
                    SetVisibleNextPreviousButton(false);

                    _flexViewer.DisplaySearchNotMatch(); 
                }
            }
            else
            {
                SetVisibleNextPreviousButton(false); 
                _flexViewer.ResetSearch();
            }
        }
        void _searchBox_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // The action id is not checked, so any editor action from the box runs a search with
            // the current text.
            SearchText(_searchBox.Text);
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            LayoutInternal(new C1Rect(l, t, r - l, b - t));
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The measure specs are turned into doubles by the helper before measuring the
            // children.
            var availableSize = new C1Size(ViewEx.DoubleFromMeasureSpec(widthMeasureSpec), ViewEx.DoubleFromMeasureSpec(heightMeasureSpec));
            var size = GetIntrinsicContentSize(availableSize);
            SetMeasuredDimension((int)size.Width, (int)size.Height);
        }
    }
}
