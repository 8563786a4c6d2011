/*
 * A Xamarin.Forms view that owns one GcPdfDocument as its document source and exposes loading,
 * closing, saving and image export of it. It also holds bindable appearance settings for the
 * pages. The constructor creates a page factory that points back to this viewer and reads its
 * colors and document when building page views. It then sets the library license key and creates
 * an empty document, so DocumentSource is never null unless replaced. Load and close raise
 * DocumentSourceChanging before the document is touched and DocumentSourceChanged after it. Text
 * search is delegated to whatever function is assigned to SearchAction.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using C1.Xamarin.Forms.Core;
using System.ComponentModel;
using GrapeCity.Documents.Pdf;
using System.IO;
using GrapeCity.Documents.Common;

#endregion

namespace C1.Xamarin.Forms.Viewer
{
    /// <summary>
    /// Appearance values live in the Xamarin.Forms bindable property system, so they can be
    /// data-bound or styled. Each registration routes changes to a matching private handler.
    /// </summary>
    [C1LicensedControlAttribute]
    public class FlexViewer : View, IDependencyObject, IComponent, IDisposable
    {        
        #region Constants and members

        /// <summary>
        /// Passed to GcPdfDocument.SetLicenseKey in Initialize before the first GcPdfDocument is
        /// constructed.
        /// </summary>
        private const string ValidLicense = @"YOUR-VALID-LICENSE-KEY";

        private const string EvalutionLicense = @"YOUR-EVALUATION-LICENSE-KEY";

        private const string EvalutionExpiredLicense = @"YOUR-EXPIRED-EVALUATION-LICENSE-KEY";

        /// <summary>
        /// Default for PaddingProperty: 14 on every side of the area that holds the pages.
        /// </summary>
        private static readonly Thickness DEFAULT_PAGES_AREA_PADDING = ThicknessEx.Create(14);

        /// <summary>
        /// Default for PageSpacingProperty, the gap between neighbouring pages.
        /// </summary>
        private static readonly double DEFAULT_PAGE_SPACING = 14;

        /// <summary>
        /// Default for LoadingPageSizeProperty, 794 by 1123.
        /// </summary>
        private static readonly Size DEFAULT_LOADING_PAGE_SIZE = new Size(794, 1123);
        
        /// <summary>
        /// Default for ZoomFactorProperty; 1 means no scaling.
        /// </summary>
        private static readonly double DEFAULT_ZOOM_FACTOR = 1;

        /// <summary>
        /// White by default; FlexViewerPageFactory.PreparePage copies this value onto each PageView
        /// background.
        /// </summary>
        public static readonly BindableProperty PageBackgroundColorProperty = BindablePropertyEx.Register<FlexViewer, Color>(nameof(PageBackgroundColor), ColorEx.White,
            (fv, o, n) => { 
                fv.OnPageBackgroundPropertyChanged(); 
            }); 

        /// <summary>
        /// Dark gray by default; PreparePage copies it to each PageView border color.
        /// </summary>
        public static readonly BindableProperty PageBorderColorProperty = BindablePropertyEx.Register<FlexViewer, Color>(nameof(PageBorderColor), ColorEx.DarkGray,
            (fv, o, n) => { 
                fv.OnPageBorderColorPropertyChanged(); 
            }); 

        public static readonly BindableProperty PageSpacingProperty = BindablePropertyEx.Register<FlexViewer, double>(nameof(PageSpacing), DEFAULT_PAGE_SPACING,
            (fv, o, n) => { 
                fv.OnPageSpacingPropertyChanged(); 
            }); 

        public static readonly BindableProperty LoadingPageSizeProperty = BindablePropertyEx.Register<FlexViewer, Size>(nameof(LoadingPageSize), DEFAULT_LOADING_PAGE_SIZE,
            (fv, o, n) => { 
                fv.OnLoadingPageSizePropertyChanged(); 
            }); 

        /// <summary>
        /// Internal, and unlike the other callbacks this one passes both the old and new value to
        /// its handler.
        /// </summary>
        internal static readonly BindableProperty ZoomFactorProperty = BindablePropertyEx.Register<FlexViewer, double>(nameof(ZoomFactor), DEFAULT_ZOOM_FACTOR,
            (fv, o, n) => { 
                fv.OnZoomFactorPropertyChanged(o, n); 
            }); 

        public static readonly BindableProperty PaddingProperty = BindablePropertyEx.Register<FlexViewer, Thickness>(nameof(Padding), DEFAULT_PAGES_AREA_PADDING,
            (fv, o, n) => { 
                fv.OnPageAreaPaddingPropertyChanged(); 
            }); 

        /// <summary>
        /// Internal border of the viewer itself, with a default color and zero width.
        /// </summary>
        internal static readonly BindableProperty BorderColorProperty = BindablePropertyEx.Register<FlexViewer, Color>(nameof(BorderColor), ColorEx.Default,
            (fv, o, n) => { 
                fv.OnBorderColorPropertyChanged(); 
            });

        internal static readonly BindableProperty BorderWidthProperty = BindablePropertyEx.Register<FlexViewer, double>(nameof(BorderWidth), 0d, 
            (fv, o, n) => { 
                fv.OnBorderWidthPropertyChanged(); 
            }); 

        /// <summary>
        /// Registered with no default and no change callback. Initialize fills it, and
        /// LoadDocument, CloseDocument and every Save method dereference it, so setting it to null
        /// makes them throw NullReferenceException.
        /// </summary>
        internal static readonly BindableProperty DocumentSourceProperty = BindablePropertyEx.Register<FlexViewer, GcPdfDocument>(nameof(DocumentSource));

        private FlexViewerPageFactory _pageFactory;

        /// <summary>
        /// Both flags are set together by Dispose and never reset.
        /// </summary>
        private bool _isDisposed;
        private bool _isUiFinalized;

        /// <summary>
        /// Page indicator formats: index 0 for a single page, giving "3 / 10", and index 1 for a
        /// visible range, giving "3-4 / 10".
        /// </summary>
        private readonly string[] CURRENT_PAGE_FORMAT = new string[] { 
            "{0} / {1}", 
            "{0}-{1} / {2}"
        };

        #endregion

        #region public Properties

        public Color PageBackgroundColor
        {
            get { return (Color)GetValue(PageBackgroundColorProperty); }
            set { this.SetValue(PageBackgroundColorProperty, value); } 
        }

        public Color PageBorderColor
        {
            get { return (Color)GetValue(PageBorderColorProperty); }
            set { this.SetValue(PageBorderColorProperty, value); } 
        }

        public double PageSpacing
        {
            get { return (double)GetValue(PageSpacingProperty); }
            set { this.SetValue(PageSpacingProperty, value); } 
        }

        internal Size LoadingPageSize
        {
            get { return (Size)GetValue(LoadingPageSizeProperty); }
            set { this.SetValue(LoadingPageSizeProperty, value); } 
        }

        internal double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { this.SetValue(ZoomFactorProperty, value); } 
        }

        internal double PageWidthSmartScale { get; private set; }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); } 
        }

        public ISite Site { get; set; }

        #endregion

        #region internal Properties

        /// <summary>
        /// The setter detaches the previous factory by clearing its back-reference, so an old
        /// factory never keeps pointing at this viewer. A null value is replaced by a new default
        /// factory, so PageFactory is never null after any assignment.
        /// </summary>
        internal FlexViewerPageFactory PageFactory
        {
            get { return _pageFactory; }
            set {
                if(_pageFactory != null)
                {
                    _pageFactory.FlexViewer = null;
                }
                _pageFactory = value ?? new FlexViewerPageFactory();
                _pageFactory.FlexViewer = this;
            }
        }

        internal Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { this.SetValue(BorderColorProperty, value); } 
        }

        internal double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { this.SetValue(BorderWidthProperty, value); } 
        }

        internal GcPdfDocument DocumentSource
        {
            get { return (GcPdfDocument)GetValue(DocumentSourceProperty); }
            set { this.SetValue(DocumentSourceProperty, value); } 
        }

        #endregion

        #region public Events

        /// <summary>
        /// Raised before the document is cleared or reloaded, so handlers still see the old
        /// content.
        /// </summary>
        public event EventHandler DocumentSourceChanging;

        /// <summary>
        /// Raised after the document has been cleared or reloaded.
        /// </summary>
        public event EventHandler DocumentSourceChanged;

        public event EventHandler Disposed;

        #endregion



        #region Constructor

        public FlexViewer()
        {
            Initialize();
        }

        #endregion

        #region public Method

        /// <summary>
        /// Each call raises Disposed again, since no check stops repeated calls.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _isUiFinalized = true;

            this.Disposed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The same GcPdfDocument instance is cleared and reloaded rather than replaced, so any
        /// reference to DocumentSource stays valid. If Load throws, DocumentSourceChanged is not
        /// raised and the document is left cleared. The password may stay null for files that are
        /// not encrypted.
        /// </summary>
        public void LoadDocument(Stream stream, string password = null)
        {
            this.OnDocumentSourceChanging();
            this.DocumentSource.Pages.Clear();
            this.DocumentSource.Clear();
            this.DocumentSource.Load(stream, password);
            this.FireDocumentSourceChanged();
        }

        /// <summary>
        /// Leaves an empty document in place rather than null, so the factory's PageCount then
        /// reads the cleared page collection instead of taking its null branch.
        /// </summary>
        public void CloseDocument()
        {
            this.OnDocumentSourceChanging();
            this.DocumentSource.Pages.Clear();
            this.DocumentSource.Clear();
            this.FireDocumentSourceChanged();
        }

        /// <summary>
        /// The incrementalUpdate flag is forwarded unchanged to GcPdfDocument.Save.
        /// </summary>
        public void Save(string fileName, bool incrementalUpdate = false)
        {
            this.DocumentSource.Save(fileName, incrementalUpdate);
        }

        public void Save(Stream stream, bool incrementalUpdate = false)
        {
            this.DocumentSource.Save(stream, incrementalUpdate);
        }

        /// <summary>
        /// A null pageRange or options value is forwarded as is to GcPdfDocument. The other image
        /// export methods below work the same way.
        /// </summary>
        public void SaveAsBmp(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsBmp(fileName, pageRange, options);
        }

        public void SaveAsGif(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsGif(fileName, pageRange, options);
        }

        public void SaveAsJpeg(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsJpeg(fileName, pageRange, options);
        }

        public void SaveAsPng(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsPng(fileName, pageRange, options);
        }

        public void SaveAsTiff(Stream stream, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsTiff(stream, pageRange, options);
        }

        public void SaveAsTiff(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            this.DocumentSource.SaveAsTiff(fileName, pageRange, options);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The old and new values are ignored; an item source change is reported through the same
        /// DocumentSourceChanging event.
        /// </summary>
        private void OnItemsSourceChanging(IEnumerable oldValue, IEnumerable newValue)
        {
            this.OnDocumentSourceChanging();
        }

        private void OnDocumentSourceChanging()
        {
            this.DocumentSourceChanging?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The arguments are ignored and the change is reported as DocumentSourceChanged.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            this.FireDocumentSourceChanged();
        }

        private void FireDocumentSourceChanged()
        {
            this.DocumentSourceChanged?.Invoke(this, new EventArgs());
        }

        private void OnBackgroundPropertyChanged()
        {
            if (!_isDisposed)
            {
                if (_isUiFinalized)
                { }
            }
        }

        private void OnPageBorderColorPropertyChanged()
        {
        }

        private void OnPageBackgroundPropertyChanged()
        {
        }

        private void OnPageSpacingPropertyChanged()
        {
        }

        private void OnLoadingPageSizePropertyChanged()
        {
        }

        private void OnZoomFactorPropertyChanged(double oldValue, double newValue)
        {
        }

        private void OnPageAreaPaddingPropertyChanged()
        {
        }

        private void OnBorderColorPropertyChanged()
        {
        }

        private void OnBorderWidthPropertyChanged()
        {
        }

        /// <summary>
        /// The factory is attached first. The license key is then set before the GcPdfDocument is
        /// constructed, so the document is created with the library already licensed.
        /// </summary>
        private void Initialize()
        {
            this.PageFactory = new FlexViewerPageFactory();

            GcPdfDocument.SetLicenseKey(ValidLicense);

            this.DocumentSource = new GcPdfDocument();            
        }

        private void UpdateZoomFactor(Size availableSize)
        {
        }

        #endregion


        /// <summary>
        /// Arguments in order: the search text, whole-word matching, case matching and search
        /// direction upward. The int result is returned unchanged by SearchText.
        /// </summary>
        internal Func<string, bool, bool, bool, int> SearchAction { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when no SearchAction has been assigned; otherwise it
        /// passes all four arguments through.
        /// </summary>
        internal int SearchText(string text, bool matchWholeWord, bool matchCase, bool searchUp)
        {
            if (this.SearchAction == null)
            {
                throw new InvalidOperationException();
            }
            return this.SearchAction(text, matchWholeWord, matchCase, searchUp);
        }
    }
}
