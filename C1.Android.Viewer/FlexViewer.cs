/*
 * Hosts a PDF document in an Android view group: the constructor creates an empty GcPdfDocument,
 * and attaching to a window builds a border around a vertical layout of a toolbar panel and a
 * scroll viewer that holds the page panel, with a highlight layer and a popup stacked over it.
 * Styling and layout values are dependency properties whose change callbacks either rebuild the
 * pages or refresh the whole layout. Zoom is split in two: a fit-to-width scale derived from the
 * measured width and page width, multiplied by the scroll viewer's own zoom. Scroll changes feed
 * back into the zoom, the visible page range, the viewport rectangles handed to the panels and the
 * highlight layer. Loading or closing a document raises the changing event, reloads the same
 * document object, raises the changed event and then resets toolbars, search and scroll position.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;


using Android.Content;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Widget;
using C1.Android.Core;
using GrapeCity.Documents.Pdf;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Common;
using RectangleF = System.Drawing.RectangleF;
using PointF = System.Drawing.PointF;
using Color = Android.Graphics.Color;

using AndroidColor = Android.Graphics.Color;
using AndroidPath = Android.Graphics.Path;
using AndroidRectF = Android.Graphics.RectF;
using RectF = System.Drawing.RectangleF;
using Paint = Android.Graphics.Paint;
using Android.Util;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Object = Java.Lang.Object;

namespace C1.Android.Viewer
{
    /// <summary>
    /// Represents a control that enables you to view PDF documents.
    /// </summary>
    [C1LicensedControl]
    public class FlexViewer : ViewGroup, IDependencyObject, System.ComponentModel.IComponent
    {
        /// <summary>
        /// Defaults are converted from dips to pixels once, at class load, through the application
        /// context, so they follow the screen density of the running device.
        /// </summary>
        private static readonly C1Thickness DEFAULT_PAGES_AREA_PADDING = ThicknessEx.Create(global::Android.App.Application.Context.ConvertDipsToPixels(14));
        private static readonly double DEFAULT_PAGE_SPACING = Application.Context.ConvertDipsToPixels(14);
        private static readonly C1Size DEFAULT_LOADING_PAGE_SIZE = new C1Size(global::Android.App.Application.Context.ConvertDipsToPixels(794), global::Android.App.Application.Context.ConvertDipsToPixels(1123));
        private static readonly double DEFAULT_ZOOM_FACTOR = 1.0;
        /// <summary>
        /// Key handed to GcPdfDocument.SetLicenseKey in Initialize and to the design-time sample
        /// document.
        /// </summary>
        const string ValidLicense = "YOUR_LICENSE_KEY";
        const string EvalutionLicense = "YOUR_EVALUATION_LICENSE_KEY";
        const string EvalutionExpiredLicense = "YOUR_EXPIRED_EVALUATION_LICENSE_KEY";

        /// <summary>
        /// The first format takes a page and the total, the second a first page, a last page and
        /// the total.
        /// </summary>
        private readonly string[] CURRENT_PAGE_FORMAT = new string[] { "{0} / {1}", "{0}-{1} / {2}" };
        #region private fields

        /// <summary>
        /// Always holds a factory after construction, because the PageFactory setter replaces null
        /// with a new instance.
        /// </summary>
        private FlexViewerPageFactory _pageFactory = null;

        private bool _isDisposed;
        /// <summary>
        /// Set while the visual tree is torn down so property callbacks stop touching the scroll
        /// viewer; cleared again in InitializeUI.
        /// </summary>
        private bool _isUiFinalized;
        /// <summary>
        /// True while measure or layout updates the zoom, so the zoom change callback neither
        /// refreshes nor shows the popup.
        /// </summary>
        private bool _performingLayout;
        /// <summary>
        /// Marks that a search has run, so ResetSearch knows whether the highlight layer must be
        /// redrawn.
        /// </summary>
        private bool _searchStarted;

        private PagePanel _pagePanel;
        private ToolbarPanel _topPanel;

        /// <summary>
        /// Last visible page range in the form returned by GetCurrentPageNumberInViewport; compared
        /// on every scroll so the toolbar is only updated when the range moves.
        /// </summary>
        internal int[] CurPage = new int[] { 1, 1 };

        internal SearchManager searchManager = null;
        internal HighlightManager highlightManager = null;
        /// <summary>
        /// One graphics object shared by every call to CreateGraphics; null until the first page is
        /// drawn.
        /// </summary>
        private FlexGraphics flexGraphics;
        private ViewerPopup _popup;
        private FlexViewerAnimationManager animationManager;
        #endregion

        public FlexViewer(Context context) : this(context, null)
        {
        }

        /// <summary>
        /// The shared setup runs before the XML attributes are read, so attribute values override
        /// the registered defaults.
        /// </summary>
        public FlexViewer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
            Initialize();

            if (attrs != null)
            {
                var a = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.FlexViewer, 0, 0);
                try
                {
                    // The default colour has every component zero, so a colour attribute whose
                    // value is zero is treated the same as a missing one and ignored.
                    var unset = default(Color);

                    var pageBackgroundColor = a.GetColor(Resource.Styleable.FlexViewer_c1_pageBackgroundColor, (int)unset);
                    if (pageBackgroundColor != unset)
                        PageBackgroundColor = pageBackgroundColor;

                    var backgroundColor = a.GetColor(Resource.Styleable.FlexViewer_c1_backgroundColor, (int)unset);
                    if (backgroundColor != unset)
                        BackgroundColor = backgroundColor;

                    var pageBorderColor = a.GetColor(Resource.Styleable.FlexViewer_c1_pageBorderColor, (int)unset);
                    if (pageBorderColor != unset)
                        PageBorderColor = pageBorderColor;

                    // A missing spacing attribute yields -1 and is ignored; zero is accepted and
                    // puts pages edge to edge.
                    var pageSpacing = a.GetDimensionPixelSize(Resource.Styleable.FlexViewer_c1_pageSpacing, -1);
                    if (pageSpacing >= 0)
                        PageSpacing = pageSpacing;

                    var paddingText = a.GetString(Resource.Styleable.FlexViewer_c1_padding);
                    var padding = default(C1Thickness);
                    // Padding is parsed from text in dips and only assigned, converted to pixels,
                    // when parsing succeeds.
                    if (ThicknessEx.TryParse(paddingText, ref padding))
                        Padding = Context.ConvertDipsToPixels(padding);
                }
                finally
                {
                    // The styled attribute array is recycled even when reading a value throws.
                    a.Recycle();
                }
            }
        }

        #region object model




        /// <summary>
        /// Occurs when the control is disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// A second call returns at once; on the first, the visual tree is torn down before the
        /// base view is disposed and Disposed is raised last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            FinalizeUI();

            base.Dispose(disposing);

            Disposed?.Invoke(this, new EventArgs());
        }

        #endregion
        #region Private fields
        private Context _context;
        private C1Border _border;
        private VerticalLayout _layout;
        #endregion

        public System.ComponentModel.ISite Site { get; set; }
        /// <summary>
        /// Gets or sets the background color of page.
        /// </summary>
        public Color? PageBackgroundColor
        {
            get => (Color?)GetValue(PageBackgroundColorProperty);
            set => SetValue(PageBackgroundColorProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="PageBackgroundColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PageBackgroundColorProperty =
            DependencyPropertyEx.Register<FlexViewer, Color?>(
                nameof(PageBackgroundColor),
                ColorEx.White,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnPageBackgroundPropertyChanged();
                    });

        /// <summary>
        /// Gets or sets the background color of FlexViewer.
        /// </summary>
        public Color? BackgroundColor
        {
            get => (Color?)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="BackgroundColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyPropertyEx.Register<FlexViewer, Color?>(
                nameof(BackgroundColor),
                ColorEx.LightGray,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnBackgroundPropertyChanged();
                    });

        /// <summary>
        /// Gets or sets the border color of page.
        /// </summary>
        public Color? PageBorderColor
        {
            get => (Color?)GetValue(PageBorderColorProperty);
            set => SetValue(PageBorderColorProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="PageBorderColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PageBorderColorProperty =
            DependencyPropertyEx.Register<FlexViewer, Color?>(
                nameof(PageBorderColor),
                ColorEx.DarkGray,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnPageBorderColorPropertyChanged();
                    });

        /// <summary>
        /// Gets or sets place between pages.
        /// </summary>
        public double PageSpacing
        {
            get => (double)GetValue(PageSpacingProperty);
            set => SetValue(PageSpacingProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="PageSpacing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PageSpacingProperty =
            DependencyPropertyEx.Register<FlexViewer, double>(
                nameof(PageSpacing),
                DEFAULT_PAGE_SPACING,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnPageSpacingPropertyChanged();
                    });

        /// <summary>
        /// Page size used for every page in layout, scrolling and page-number arithmetic; it comes
        /// from the document's PageSize rather than from each page.
        /// </summary>
        internal C1Size LoadingPageSize
        {
            get => (C1Size)GetValue(LoadingPageSizeProperty);
            set => SetValue(LoadingPageSizeProperty, value);
        }

        public static readonly DependencyProperty LoadingPageSizeProperty =
            DependencyPropertyEx.Register<FlexViewer, C1Size>(
                nameof(LoadingPageSize),
                DEFAULT_LOADING_PAGE_SIZE,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnLoadingPageSizePropertyChanged();
                    });



        /// <summary>
        /// Total displayed scale, equal to PageWidthSmartScale times the scroll viewer's zoom.
        /// </summary>
        internal double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            // The setter sends the scroll viewer the total divided by the fit scale, which is the
            // scroll viewer's own zoom. With a fit scale of 1.314 and a total of 2.628, ChangeView
            // receives 2.
            set
            {
                SetValue(ZoomFactorProperty, value);

                this.ScrollViewer.ChangeView(null, null, (float)(value / PageWidthSmartScale), false);
            }
        }


        /// <summary>
        /// Scale at which one loading page plus left and right padding exactly fills the available
        /// width.
        /// </summary>
        internal double PageWidthSmartScale { get; private set; }

        internal static readonly DependencyProperty ZoomFactorProperty =
            DependencyPropertyEx.Register<FlexViewer, double>(
                nameof(ZoomFactor),
                DEFAULT_ZOOM_FACTOR,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnZoomFactorPropertyChanged(o, n);
                    });

        /// <summary>
        /// Gets or sets the padding of page.
        /// <see cref="PageSpacing"/>
        /// </summary>
        public C1Thickness Padding
        {
            get => (C1Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Padding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyPropertyEx.Register<FlexViewer, C1Thickness>(
                nameof(Padding),
                DEFAULT_PAGES_AREA_PADDING,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnPageAreaPaddingPropertyChanged();
                    });

        /// <summary>
        /// The factory keeps a back reference to the viewer; the old factory's reference is cleared
        /// before the new one is attached.
        /// </summary>
        internal FlexViewerPageFactory PageFactory
        {
            get => _pageFactory;
            set
            {
                if (_pageFactory != null)
                    _pageFactory.FlexViewer = null;

                _pageFactory = value ?? new FlexViewerPageFactory();

                _pageFactory.FlexViewer = this;
            }
        }

        /// <summary>
        /// Viewport of the page panel, in unzoomed content coordinates as set by UpdateViewport.
        /// </summary>
        internal C1Rect ViewPort
        {
            get
            {
                return _pagePanel.Viewport;
            }
        }

        internal Color? BorderColor
        {
            get => (Color?)this.GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        internal static readonly DependencyProperty BorderColorProperty =
            DependencyPropertyEx.Register<FlexViewer, Color?>(
                nameof(BorderColor),
                ColorEx.Default,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnBorderColorPropertyChanged();
                    });

        internal double BorderWidth
        {
            get => (double)this.GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        internal static readonly DependencyProperty BorderWidthProperty =
            DependencyPropertyEx.Register<FlexViewer, double>(
                nameof(BorderWidth),
                0.0,
                onPropertyChanged:
                    (fv, o, n) =>
                    {
                        fv.OnBorderWidthPropertyChanged();
                    });

        /// <summary>
        /// Registered without change callbacks; the public load and close methods raise the
        /// document events themselves.
        /// </summary>
        internal GcPdfDocument DocumentSource
        {
            get => (GcPdfDocument)GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }

        internal static readonly DependencyProperty DocumentSourceProperty =
            DependencyPropertyEx.Register<FlexViewer, GcPdfDocument>(
                nameof(DocumentSource),
                null,
                onPropertyChanging: null,
                onPropertyChanged: null);

        public event EventHandler DocumentSourceChanging;

        public event EventHandler DocumentSourceChanged;

        /// <summary>
        /// Reuses the existing document object: its pages and content are cleared and the stream is
        /// loaded into it. If Load throws, DocumentSourceChanging has already been raised but
        /// DocumentSourceChanged is not.
        /// </summary>
        public void LoadDocument(Stream stream, string password = null)
        {
            OnDocumentSourceChanging();

            DocumentSource.Pages.Clear();
            DocumentSource.Clear();

            DocumentSource.Load(stream, password);

            FireDocumentSourceChanged();
            OnDocumentSourceChangedInternal();
        }

        /// <summary>
        /// Empties the document in place, so TotalPageCount becomes 0 and the toolbar is switched
        /// to its no-document state.
        /// </summary>
        public void CloseDocument()
        {
            OnDocumentSourceChanging();

            DocumentSource.Pages.Clear();
            DocumentSource.Clear();

            FireDocumentSourceChanged();
            OnDocumentSourceChangedInternal();
        }

        #region save methods

        /// <summary>
        /// The save and export methods pass straight through to the document, including its page
        /// range and image options.
        /// </summary>
        public void Save(string fileName, bool incrementalUpdate = false)
        {
            DocumentSource.Save(fileName, incrementalUpdate);
        }

        public void Save(Stream stream, bool incrementalUpdate = false)
        {
            DocumentSource.Save(stream, incrementalUpdate);
        }

        public void SaveAsBmp(string fileName, OutputRange pageRange = null,
            SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsBmp(fileName, pageRange, options);
        }

        public void SaveAsGif(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsGif(fileName, pageRange, options);
        }


        public void SaveAsJpeg(string fileName, OutputRange pageRange = null,
            SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsJpeg(fileName, pageRange, options);
        }

        public void SaveAsPng(string fileName, OutputRange pageRange = null,
            SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsPng(fileName, pageRange, options);
        }

        public void SaveAsTiff(Stream stream, OutputRange pageRange = null,
            SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsTiff(stream, pageRange, options);
        }

        public void SaveAsTiff(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            DocumentSource.SaveAsTiff(fileName, pageRange, options);
        }

        #endregion

        #region virtual

        /// <summary>
        /// Both items-source handlers only forward to the same document event raisers used by
        /// LoadDocument.
        /// </summary>
        private void OnItemsSourceChanging(global::System.Collections.IEnumerable oldValue, global::System.Collections.IEnumerable newValue)
        {
            OnDocumentSourceChanging();
        }
        private void OnDocumentSourceChanging()
        {
            DocumentSourceChanging?.Invoke(this, new EventArgs());
        }

        private void OnItemsSourceChanged(global::System.Collections.IEnumerable oldValue, global::System.Collections.IEnumerable newValue)
        {
            FireDocumentSourceChanged();
        }

        private void FireDocumentSourceChanged()
        {
            DocumentSourceChanged?.Invoke(this, new EventArgs());
        }

        #endregion

        internal double HorizontalOffset { get; set; }
        internal double VerticalOffset { get; set; }
        /// <summary>
        /// Both viewport sizes read 0 while the scroll viewer does not exist.
        /// </summary>
        internal double ViewportWidth => this.ScrollViewer?.ViewportWidth ?? 0;
        internal double ViewportHeight => this.ScrollViewer?.ViewportHeight ?? 0;
       
        /// <summary>
        /// Runs after every load or close: it sizes pages from the document when there are pages,
        /// hides the search toolbar (which also resets search), drops the cached pages and requests
        /// offsets of 0 and zoom 1.
        /// </summary>
        internal void OnDocumentSourceChangedInternal()
        {


            var doc = DocumentSource;
            if (doc != null && doc.Pages.Count > 0)
            {
                UpdateLoadingPageSize();
                _topPanel?.MainToolbar.UpdateState(true);
            }
            else
            {
                _topPanel?.MainToolbar.UpdateState(false);
            }

            if (_topPanel != null)
            {
                HideSearchToolBar();
            }

            _pagePanel?.Clear();
            Refresh();
            ScrollViewer?.ChangeView(0, 0, 1, true);

        }

        private void UpdateLoadingPageSize()
        {
            if (DocumentSource != null)
            {
                // Page size is converted from points to dips before it becomes the loading page
                // size.
                var pz = DocumentSource.PageSize;
                var w = Unit.Convert(pz.Width, UnitTypeEnum.Point, UnitTypeEnum.Dip);
                var h = Unit.Convert(pz.Height, UnitTypeEnum.Point, UnitTypeEnum.Dip);

                LoadingPageSize = new C1Size(w, h);

            }
        }

        /// <summary>
        /// Causes the FlexViewer to update contents.
        /// </summary>
        internal void Refresh()
        {
            // Both the inner layout and this view are invalidated, because measuring this view
            // also recomputes the zoom.
            _layout?.InvalidateMeasure();
            _layout?.InvalidateArrange();

            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateDrawing();
        }

        /// <summary>
        /// Only the page panel is invalidated; used when the pages change but the layout size does
        /// not.
        /// </summary>
        internal void RefreshContent()
        {
            if (_pagePanel != null)
            {
                _pagePanel.InvalidateMeasure();
                _pagePanel.InvalidateArrange();
                _pagePanel.InvalidateDrawing();
            }
        }

        internal void RefreshHighLightContent()
        {
            if (highLightLayer != null)
            {
                highLightLayer.InvalidateMeasure();
                highLightLayer.InvalidateArrange();
                highLightLayer.InvalidateDrawing();
            }
        }

        /// <summary>
        /// All dependency properties are read and written through these two helpers against this
        /// instance.
        /// </summary>
        private void SetValue(DependencyProperty dp, object value)
        {
            dp.SetValue(this, value, true);
        }

        private object GetValue(DependencyProperty dp)
        {
            return dp.GetValue(this);
        }

        private void OnBackgroundPropertyChanged()
        {
            // Skipped after disposal or teardown because the scroll viewer may be gone; a null
            // colour leaves the current background as it is.
            if (!_isDisposed && !_isUiFinalized)
            {
                if (BackgroundColor != null)
                    ScrollViewer?.SetBackgroundColor(BackgroundColor.Value);
            }
        }

        private void OnPageBorderColorPropertyChanged()
        {
            // The pages are made again, so the page factory prepares them with the new colour.
            _pagePanel?.Clear();
            RefreshContent();
        }

        private void OnPageBackgroundPropertyChanged()
        {
            // Same as for the border colour: cached pages are dropped so they are rebuilt with the
            // new background.
            _pagePanel?.Clear();
            RefreshContent();
        }

        private void OnPageSpacingPropertyChanged()
        {
            Refresh();
        }

        private void OnLoadingPageSizePropertyChanged()
        {
        }

        private void OnZoomFactorPropertyChanged(double oldValue, double newValue)
        {
            // The design-time surface gets neither refreshes nor the zoom popup.
            if (this.IsDesignTime())
                return;

            if (newValue != oldValue)
            {
                // A Refresh here would invalidate measure from inside measure or layout, so during
                // those passes the change is applied silently.
                if (!_performingLayout)
                {
                    Refresh();
                    DisplayZoomFactor();
                }
            }
        }

        private void OnPageAreaPaddingPropertyChanged()
        {
            Refresh();
        }



        private void OnBorderColorPropertyChanged()
        {
        }

        private void OnBorderWidthPropertyChanged()
        {
        }
        #region <Visual Tree processing> - methods
        HighlightLayer highLightLayer { get; set; }

        /// <summary>
        /// The visual tree is built on every attach and torn down on every detach, so a view that
        /// is reattached gets new panels.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            InitializeUI();
        }

        protected override void OnDetachedFromWindow()
        {
            FinalizeUI();
            base.OnDetachedFromWindow();
        }
        #endregion

        internal C1ScrollViewer ScrollViewer { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The popup is measured with the full size given to this view.
            if (_popup != null)
            {
                _popup.Measure(widthMeasureSpec, heightMeasureSpec);
            }

            if (_border != null)
            {
                // The spec sizes are used whatever the measure mode is.
                var sizeW = MeasureSpec.GetSize(widthMeasureSpec);
                var sizeH = MeasureSpec.GetSize(heightMeasureSpec);

                // The zoom is updated from the measured size before the children are measured, so
                // the pages are measured at the page-width fit scale for this size. Like the layout
                // pass, this zoom change neither refreshes again nor shows the zoom popup.
                _performingLayout = true;
                UpdateZoomFactor(new C1Size(sizeW, sizeH));
                _performingLayout = false;

                _border.Measure(widthMeasureSpec, heightMeasureSpec);

                SetMeasuredDimension(_border.MeasuredWidth, _border.MeasuredHeight);

            }
            else
            {
                // Before the UI exists the view asks for the default loading page size.
                SetMeasuredDimension((int)DEFAULT_LOADING_PAGE_SIZE.Width, (int)DEFAULT_LOADING_PAGE_SIZE.Height);
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Layout runs before validation, so children are arranged even when validation then
            // throws.
            LayoutInternal(new C1Size(right - left, bottom - top));

            try
            {
                // Outside design time, validation runs on every layout; only
                // UnauthorizedAccessException leaves this method, other exceptions are swallowed.
                if (!this.IsDesignTime())
                {
                    LicenseManager.Validate(Context);
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException)
                    throw ex;
            }
        }

        private void LayoutInternal(C1Size finalSize)
        {
            _performingLayout = true;

            // Zoom is recomputed from the final size with the flag set, as in OnMeasure.
            UpdateZoomFactor(finalSize);

            // Update Popup
            if (_popup != null)
            {
                // The popup is centred at its desired size. In a 1080 by 1920 view a 300 by 100
                // popup goes to left 390, top 910.
                var desired = _popup.GetDesiredSize();
                _popup.Arrange(new C1Rect((finalSize.Width - desired.Width) / 2,
                    (finalSize.Height - desired.Height) / 2,
                    desired.Width,
                    desired.Height));
            }

            // Update Layout
            if (_border != null)
            {
                // The border fills the view; the highlight layer starts below the toolbar and
                // spans the rest, so its coordinates line up with the scroll area rather than with
                // the whole view.
                _border.Arrange(new C1Rect(new C1Point(), finalSize));
                // The toolbar panel and highlight layer are created together with the border in
                // InitializeUI, so they exist whenever the border does.
                highLightLayer.Arrange(new C1Rect(new C1Point(0, _topPanel.GetActualHeight()), new C1Size(finalSize.Width, finalSize.Height - _topPanel.GetActualHeight())));
            }

            _performingLayout = false;
        }

        #region <Initialize/Finalize UI> - methods
        /// <summary>
        /// Gives the viewer a page factory and an empty document from the start, so DocumentSource
        /// is not null before a file is loaded.
        /// </summary>
        private void Initialize()
        {
            PageFactory = new FlexViewerPageFactory();

            GcPdfDocument.SetLicenseKey(ValidLicense);

            DocumentSource = new GcPdfDocument();
            UpdateLoadingPageSize();

        }
        private void UpdateZoomFactor(C1Size availableSize)
        {
            var padding = this.Padding;
            // The fit scale divides the available width by page width plus horizontal padding.
            // With width 1080, padding 14 on each side and a page width of 794 it is 1080 / 822,
            // about 1.314.
            PageWidthSmartScale = (float)(availableSize.Width / ((float)(padding.Left + padding.Right) + LoadingPageSize.Width));

            // Multiplying by the scroll viewer's zoom keeps the user's zoom when the size changes;
            // this needs the scroll viewer, so it runs after InitializeUI.
            this.ZoomFactor = PageWidthSmartScale * ScrollViewer.ZoomFactor;
        }

        private void InitializeUI()
        {
            _isUiFinalized = false;
            // In the designer a one-page sample document replaces the empty one so something is
            // drawn.
            if (this.IsDesignTime())
            {
                var doc = new GcPdfDocument(ValidLicense);
                var page = doc.NewPage();
                page.Graphics.DrawString("Lorem ipsum dolor sit amet, consectetur adipiscing elit",
                    new TextFormat { Font = StandardFonts.Times, FontSize = 20 },
                    new PointF(72f, 72f));
                DocumentSource = doc;
            }

            ScrollViewer = new C1ScrollViewer(this.Context);
            _pagePanel = new PagePanel(this);
            _topPanel = new ToolbarPanel(this);

            // The page panel is the scrollable content; the toolbar sits above the scroll viewer
            // in the vertical layout, outside the scrolled area.
            ScrollViewer.Content = _pagePanel;

            _layout = new VerticalLayout(this.Context);
            _layout.AddView(_topPanel);
            _layout.AddView(ScrollViewer);
            _border = new C1Border(Context);
            _border.Content = _layout;

            _border.BorderColor = this.BorderColor;
            _border.BorderThickness = ThicknessEx.Create(this.BorderWidth);


            highLightLayer = new HighlightLayer(Context, this);
            highLightLayer.SetBackground(ColorEx.Transparent);


            // Children are added in this order so the highlight layer draws over the pages and the
            // popup over both.
            this.AddView(_border);
            this.AddView(highLightLayer);


            _popup = new ViewerPopup(this, _context);

            this.AddView(_popup);

            // Assigning a colour here also runs the background callback; the explicit call below
            // covers the case where the colour was already set.
            if (this.BackgroundColor == null)
                this.BackgroundColor = ColorEx.LightGray;

            ScrollViewer.SetBackgroundColor(this.BackgroundColor.Value);

            // These handlers keep zoom, page labels, viewport and highlights in step with
            // scrolling and resizing.
            ScrollViewer.ViewChanged += ScrollViewer_ViewChanged;
            ScrollViewer.SizeChanged += ScrollViewer_SizeChanged;

            animationManager = new FlexViewerAnimationManager(this);

        }

        private void ScrollViewer_SizeChanged(object sender, C1ScrollViewerSizeChangedEventArgs e)
        {
            // On resize the stored offsets are reused with the scroll viewer's current zoom.
            UpdateViewport();
        }

        /// <summary>
        /// Closing search swaps the toolbars back, clears any search result and highlight state,
        /// and empties the search text.
        /// </summary>
        internal void HideSearchToolBar()
        {
            _topPanel.SearchToolbar.SetVisible(false);
            _topPanel.MainToolbar.SetVisible(true);
            ResetSearch();
            _topPanel.SearchToolbar.ClearText();
            _topPanel.SearchToolbar.SetVisibleNextPreviousButton(false);
        }

        internal void ShowSearchToolBar()
        {
            _topPanel.SearchToolbar.SetVisible(true);
            _topPanel.MainToolbar.SetVisible(false);
            _topPanel.SearchToolbar.Focus();
            // The soft keyboard is forced open so the search box can be typed into right after it
            // gets focus.
            InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.NotAlways);
        }
        private void ScrollViewer_ViewChanging(object sender, C1ScrollViewerViewChangingEventArgs e)
        {

        }

        private void ScrollViewer_ViewChanged(object sender, C1ScrollViewerViewChangedEventArgs e)
        {

            // Zoom is updated first because the page-label and viewport steps below read the
            // zoomed page pitch.
            this.ZoomFactor = PageWidthSmartScale * ScrollViewer.ZoomFactor;
            UpdatePageLabels();
            UpdateViewport(ScrollViewer.HorizontalOffset, ScrollViewer.VerticalOffset, ScrollViewer.ZoomFactor);

            // Highlights are redrawn last, once the new viewport is in place.
            RefreshHighLightContent();

        }

        /// <summary>
        /// Completes on the next layout change of the root view; the listener removes itself at
        /// that point, and TrySetResult ignores any later call.
        /// </summary>
        internal async Task WaitScrollLayoutUpdatedAsync()
        {
            View.IOnLayoutChangeListener listener = null;
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // The handler reads the listener variable, which is assigned before the listener is
            // registered, so removal always finds it.
            EventHandler<object> whenLayoutedHandler = (sender, e) =>
            {
                RootView.RemoveOnLayoutChangeListener(listener);
                tcs.TrySetResult(true);
            };

            listener = new AsyncLayoutUpdateListener(whenLayoutedHandler);
            RootView.AddOnLayoutChangeListener(listener);

            await tcs.Task;
        }
        private void DisplayZoomFactor()
        {
            _popup.SetAlpha(1.0);
            // The total zoom is truncated to a whole percentage: a zoom of 1.314 shows "131 %".
            _popup.Text = ((int)(ZoomFactor * 100)).ToString() + " %";


            // The popup is made opaque above and then collapsed by the animation manager, so each
            // zoom change restarts the fade.
            animationManager.Animate(_popup, FlexViewerAnimationKind.Collapse, 500);
        }

        private void UpdatePageLabels()
        {
            var newPage = GetCurrentPageNumberInViewport();
            // The toolbar is only touched when the first or last visible page differs from the
            // stored range.
            if (CurPage[0] != newPage[0] || CurPage[1] != newPage[1])
            {
                CurPage[0] = newPage[0]; CurPage[1] = newPage[1];



                _topPanel.MainToolbar.UpdateState(TotalPageCount > 0);

            }
        }

        /// <summary>
        /// Reuses the zoom popup with a longer duration argument for the no-match message.
        /// </summary>
        internal void DisplaySearchNotMatch()
        {
            _popup.SetAlpha(1.0);
            _popup.Text = "No matches found";
            animationManager.Animate(_popup, FlexViewerAnimationKind.Collapse, 2000);
        }

        private void UpdateViewport()
        {
            UpdateViewport(HorizontalOffset, VerticalOffset, ScrollViewer.ZoomFactor);
        }


        /// <summary>
        /// Offsets and sizes are divided by the zoom to get unzoomed content coordinates. With
        /// vertical offset 1000, zoom 2 and a 1600-pixel viewport, the page panel sees top 500 and
        /// height 800.
        /// </summary>
        private void UpdateViewport(double horizontalOffset, double verticalOffset, double zoomScale)
        {
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;

            if (ScrollViewer != null)
            {
                var width = this.ViewportWidth / zoomScale;
                var height = this.ViewportHeight / zoomScale;

                var viewportTop = verticalOffset / zoomScale;
                var viewportLeft = horizontalOffset / zoomScale;


                if (_pagePanel != null)
                {
                    var viewport = new C1Rect(
                   viewportLeft, viewportTop,
                   width, height);

                    _pagePanel.Viewport = AugmentViewport(viewport);
                }

                if (_topPanel != null)
                {
                    // The toolbar viewport follows horizontal scrolling only; its top is always 0.
                    var viewport = new C1Rect(viewportLeft, 0, width, height);

                    _topPanel.MainToolbar.Viewport = AugmentViewport(viewport);
                }
            }
        }

        /// <summary>
        /// Widening the viewport lets panels prepare content slightly beyond the visible edges
        /// before it scrolls into view.
        /// </summary>
        private C1Rect AugmentViewport(C1Rect viewport)
        {
            return AugmentViewport(viewport, _viewportGap, _viewportGap);
        }
        /// <summary>
        /// Total growth added to each viewport dimension, half on each side; it is pixels converted
        /// from dips once at class load.
        /// </summary>
        static double _viewportGap = Application.Context.ConvertDipsToPixels(100);

        /// <summary>
        /// The rectangle moves back by half the growth, clamped at 0, and grows by the full amount.
        /// With growth 300, a viewport at left 0, top 500, 540 by 800 becomes left 0, top 350, 840
        /// by 1100, so at the left edge the extra width lies on the right only.
        /// </summary>
        private static C1Rect AugmentViewport(C1Rect viewport, double augmentWidth, double augmentHeight)
        {
            var left = Math.Max(0, viewport.Left - (augmentWidth / 2));
            var top = Math.Max(0, viewport.Top - (augmentHeight / 2));
            var width = viewport.Width + augmentWidth;
            var height = viewport.Height + augmentHeight;

            return new C1Rect(left, top, width, height);
        }

        private void FinalizeUI()
        {
            // Set first so property callbacks that arrive during teardown skip the scroll viewer.
            _isUiFinalized = true;


            if (_border != null)
            {
                this.RemoveChild(_border);

                // The content is detached before the border is disposed.
                _border.Content = null;
                _border?.Dispose();
                _border = null;
            }

            if (ScrollViewer != null)
            {
                // Handlers are removed before the scroll viewer is disposed so no further scroll
                // events reach this view.
                ScrollViewer.ViewChanging -= ScrollViewer_ViewChanging;
                ScrollViewer.ViewChanged -= ScrollViewer_ViewChanged;
                ScrollViewer.SizeChanged -= ScrollViewer_SizeChanged;

                this.RemoveChild(ScrollViewer);

                ScrollViewer.Dispose();
                ScrollViewer = null;
            }

            _pagePanel?.Dispose();
            _pagePanel = null;

            _topPanel?.Dispose();
            _topPanel = null;

            // The highlight layer and popup are removed but kept in their fields; the next
            // InitializeUI replaces them.
            this.RemoveChild(highLightLayer);
            this.RemoveChild(_popup);
        }
        #endregion
        /// <summary>
        /// Returns two numbers: a single page and 0, or the first and last visible page. Pages are
        /// found by dividing offsets by the zoomed pitch.
        /// </summary>
        internal int[] GetCurrentPageNumberInViewport()
        {
            var pageNumbers = new int[2];

            double pageNumberStart, pageNumberInPercentageTerms;
            // The page pitch used to map a scroll offset to a page index is spacing plus the
            // loading page height, scaled by ZoomFactor; the top padding stands above the first
            // page only. For example, with spacing 14, height 1123 and zoom 0.5 the pitch is 568.5
            // pixels.
            var inversePHeightWithVP = 1.0 / PageHeightWithVerticalSpaceInZoom;

            // When fewer than three pages fit in the viewport, only the page under the viewport's
            // vertical centre is reported.
            if (ViewportHeight * inversePHeightWithVP < 3)
            {
                pageNumberInPercentageTerms = ScrollViewer.VerticalOffset + (ViewportHeight * 0.5);
                // The offset is converted to a zero-based page index by multiplying with the
                // inverse pitch and truncating, then shifted to be one-based. With an offset of
                // 1000, a viewport of 800 and a pitch of 568.5, (1000 + 400) / 568.5 gives 2.46,
                // so page 3 is reported.
                pageNumbers[0] = (int)(pageNumberInPercentageTerms * inversePHeightWithVP) + 1;
                pageNumbers[1] = 0;
            }
            else
            {
                // GetCurrentPageNumberInViewport Width Area.
                pageNumberStart = ScrollViewer.VerticalOffset;
                var pageNumberEnd = pageNumberStart + ViewportHeight;

                double snapDistance = 0;
                // In the wider case the top edge gives the first page and the bottom edge the
                // last, both truncated. With pitch 568.5, offset 1000 and a 2000-pixel viewport,
                // the result is pages 2 to 5.
                pageNumbers[0] = (int)((pageNumberStart + snapDistance) * inversePHeightWithVP) + 1;
                pageNumbers[1] = (int)((pageNumberEnd - snapDistance) * inversePHeightWithVP);
            }
            return pageNumbers;
        }

        /// <summary>
        /// Returns 0 when there is no document.
        /// </summary>
        internal int TotalPageCount
        {
            get
            {
                var doc = DocumentSource;

                if (doc != null)
                    return doc.Pages.Count;
                return 0;
            }
        }

        /// <summary>
        /// Text that is not a number is ignored. Zero becomes page 1 and numbers above the count
        /// become the last page; smaller values are used as they are.
        /// </summary>
        internal void GotoPageNumber(string pageNumber)
        {
            int pn;
            if (int.TryParse(pageNumber, out pn))
            {
                var cnt = TotalPageCount;

                if (pn == 0)
                {
                    pn = 1;
                }
                else if (pn > cnt)
                {
                    pn = cnt;
                }
                // Page n starts (n - 1) zoomed pitches down; page 3 with a pitch of 568.5 scrolls
                // to 1137.
                var scrollHeight = PageHeightWithVerticalSpaceInZoom * (pn - 1);

                ScrollViewer.ChangeView(null, scrollHeight, null, true);
            }

        }

        internal double PageHeightWithVerticalSpaceInZoom
        {
            // Spacing and page height are both scaled by zoom: spacing 14, height 1123 and zoom
            // 0.5 give 568.5.
            get { return PageSpacing * ZoomFactor + LoadingPageSize.Height * ZoomFactor; }
        }

        internal double PageAreaPaddingTopInZoom
        {
            get
            {
                var viewportHeight = this.ViewportHeight;
                var numPages = TotalPageCount;
                var contentsHeight = numPages * PageHeightWithVerticalSpaceInZoom;
                // When all pages together are shorter than the viewport, they are centred
                // vertically. Two pages of pitch 568.5 in a 1600-pixel viewport at zoom 0.5 give
                // (1600 - 1137 + 7) / 2 = 235.
                if (contentsHeight < viewportHeight)
                {
                    // skip bottom padding & overall page height becomes fit to viewport
                    return (viewportHeight - contentsHeight + PageSpacing * ZoomFactor) / 2;
                }
                return Padding.Top * ZoomFactor;
            }
        }

        internal void GotoSearchIndexPosition()
        {
            // Needs a finished search and the shared graphics object, because it reads the active
            // match and the page-to-canvas ratio.
            var curSearchPosition = searchManager.activePage.positions[searchManager.activePositionPageIndex];
            var pageTop = PageHeightWithVerticalSpaceInZoom * curSearchPosition.PageIndex;
            double scrlHgt;
            // The match's Y is mapped to canvas units through the graphics ratio, then zoomed and
            // placed under the top padding.
            double offsetHeight = curSearchPosition.Bounds.B.Y * flexGraphics.ratioY * ScrollViewer.ZoomFactor + PageAreaPaddingTopInZoom;
            scrlHgt = pageTop + offsetHeight;

            // Scrolling stops one page spacing above the match so the match is not flush with the
            // viewport top.
            ScrollViewer.ChangeView(null, scrlHgt - PageSpacing, null, true);
        }
        internal FlexGraphics CreateGraphics(RenderEngine renderEngine, RectangleF CanvasSize, RectangleF PageSize)
        {
            // Each later call retargets the same instance, so a reference returned earlier sees
            // the new engine and sizes.
            if (flexGraphics == null)
            {
                flexGraphics = new FlexGraphics(renderEngine, Context, CanvasSize, PageSize);
            }
            else
            {
                flexGraphics.SetRenderEngine(renderEngine);
                flexGraphics.SetDocumentPageSize(PageSize);
                flexGraphics.SetPageCanvasSize(CanvasSize);
            }
            return flexGraphics;
        }
        internal FlexGraphics GetGraphics()
        {
            return flexGraphics;
        }

        /// <summary>
        /// Creates the search manager on first use, otherwise resets it. Returns true, and redraws
        /// highlights, only when a search had been started.
        /// </summary>
        internal bool ResetSearch()
        {
            if (searchManager != null)
            {
                searchManager.Reset();
            }
            else
            {
                searchManager = new SearchManager(this, Context);
            }
            if (_searchStarted)
            {
                _searchStarted = false;
                RefreshHighLightContent();
                return true;
            }
            return false;
        }

        internal int SearchText(string text, bool matchWholeWord, bool matchCase, bool searchUp)
        {
            // Without pages no search manager or highlight manager is created and 0 is returned.
            IList<FoundPosition> positions = null;
            if (TotalPageCount > 0)
            {
                if (highlightManager == null)
                {
                    highlightManager = new HighlightManager(this);
                }
                // The previous search is cleared before the flag is set, so ResetSearch does not
                // report this new search as an old one.
                ResetSearch();
                _searchStarted = true;
                positions = searchManager.StartSearchText(text, matchWholeWord, matchCase, -1, -1, searchUp);
                RefreshHighLightContent();
            }
            // Returns how many matches the search manager reported, or 0.
            return positions?.Count ?? 0;
        }

        #region nested class - AsyncLayoutUpdateListener

        /// <summary>
        /// Adapts the Java layout-change listener to a .NET handler; deriving from Java.Lang.Object
        /// lets Android hold and call it.
        /// </summary>
        class AsyncLayoutUpdateListener : Object, View.IOnLayoutChangeListener
        {
            EventHandler<object> _handler;

            public AsyncLayoutUpdateListener(EventHandler<object> handler)
            {
                _handler = handler;
            }

            public void OnLayoutChange(View v, int left, int top, int right, int bottom,
                int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                // The handler receives the changed view and null; the layout coordinates are not
                // passed on.
                _handler(v, null);
            }
        }
        #endregion
    }
}
