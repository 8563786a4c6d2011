/*
 * Connects the Xamarin.Forms FlexViewer to the Android native viewer. The renderer binds padding,
 * background and border colors, page spacing and document source from the forms element to the
 * native one, converting lengths to pixels on the way. It also routes the forms search action to
 * native text search. Pages come from a native page factory that forwards each callback to the
 * forms element's own PageFactory. That factory keeps a map from each native view it creates back
 * to its forms view, so later prepare, bind and unbind calls can find it. PageViewRenderer wraps a
 * native page so forms-side changes to background, border and padding are written back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.Android.Core;
using C1.Android.Viewer;
using C1.Xamarin.Forms.Core.Platform.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using GrapeCity.Documents.Pdf;

[assembly: ExportRenderer(typeof(C1.Xamarin.Forms.Viewer.FlexViewer), typeof(C1.Xamarin.Forms.Viewer.Platform.Android.FlexViewerRenderer))]

namespace C1.Xamarin.Forms.Viewer.Platform.Android
{
    /// <summary>
    /// <see cref="FlexViewerRenderer"/> renders FlexViewer. 
    /// </summary>
    public class FlexViewerRenderer : C1ViewRenderer<FlexViewer, C1.Android.Viewer.FlexViewer>
    {
        /// <summary>
        /// The initialize action which calls C1CoreRenderer.Init().
        /// </summary>
        public static void Init()
        {
            // Only forwards to the core renderer's initialization; no viewer-specific setup
            // happens here.
            C1.Xamarin.Forms.Core.Platform.Android.C1CoreRenderer.Init();
        }


        /// <summary>
        /// Initializes a new instance of <see cref="FlexViewerRenderer"/>.
        /// </summary>
        /// <param name="context">Instance of Android.Content.Context.</param>
        public FlexViewerRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Creates the reflected <see cref="C1.Android.Viewer.FlexViewer"/> instance.
        /// </summary>
        /// <returns>The reflected <see cref="C1.Android.Viewer.FlexViewer"/> instance.</returns>
        protected override C1.Android.Viewer.FlexViewer CreateNativeElement()
        {
            return new C1.Android.Viewer.FlexViewer(Context);
        }

        /// <summary>
        /// Initializes the reflected <see cref="C1.Android.Viewer.FlexViewer"/> instance.
        /// </summary>
        protected override void InitializeNativeElement()
        {
            // Each edge of the forms Thickness goes through ConvertLength separately before being
            // packed into a C1Thickness, so padding reaches the native viewer in pixels.
            this.NElement.SetBinding<FlexViewer>(C1.Android.Viewer.FlexViewer.PaddingProperty, XElement, x => x.Padding,
            new DelegateConverter(value => new C1Thickness(ConvertLength(((Thickness)value).Left), ConvertLength(((Thickness)value).Top), ConvertLength(((Thickness)value).Right), ConvertLength(((Thickness)value).Bottom))));

            // The converter casts the bound value to a forms Color before converting it, so this
            // binding expects that type.
            this.NElement.SetBinding<FlexViewer>(C1.Android.Viewer.FlexViewer.BackgroundColorProperty, XElement, x => x.BackgroundColor, new DelegateConverter(value => XColor.ToNative((global::Xamarin.Forms.Color)value)));
            this.NElement.SetBinding<FlexViewer>(C1.Android.Viewer.FlexViewer.PageBorderColorProperty, XElement, x => x.PageBorderColor, new DelegateConverter(value => XColor.ToNative((global::Xamarin.Forms.Color)value)));

            // Page spacing is a length, so it takes the same pixel conversion as padding.
            this.NElement.SetBinding<FlexViewer>(C1.Android.Viewer.FlexViewer.PageSpacingProperty, XElement, x => x.PageSpacing, new DelegateConverter(value => ConvertLength((double)value)));

            // No converter is given, so the forms document source object is handed to the native
            // viewer as it is.
            this.NElement.SetBinding<FlexViewer>(C1.Android.Viewer.FlexViewer.DocumentSourceProperty, XElement, x => x.DocumentSource);

            // Returns 0 matches when there is no native element instead of calling into it; the
            // same logic as the private Search method.
            this.XElement.SearchAction = (text, wholeWord, matchCase, searchUp) => this.NElement == null ? 0 : this.NElement.SearchText(text, wholeWord, matchCase, searchUp);
            // Paired with the removal in FinalizeNativeElement; each forms source change makes the
            // native viewer reprocess its source.
            this.XElement.DocumentSourceChanged += this.OnXItemsSourceChanged;

            // The factory reads this renderer's Element in its constructor, so it is created here,
            // once the forms element is available.
            this.NElement.PageFactory = new FlexViewerRendererCellFactory(this);
            this.NElement.DocumentSource = this.XElement.DocumentSource;
            // Besides the direct assignment, the change handling is only triggered when a source
            // is present and has at least one page; a null or empty source triggers nothing.
            if (this.NElement.DocumentSource != null && this.NElement.DocumentSource.Pages.Count > 0)
            {
                this.NElement.OnDocumentSourceChangedInternal();
            }
        }

        /// <summary>
        /// Release Resources from the reflected <see cref="C1.Android.Viewer.FlexViewer"/> instance.
        /// </summary>
        protected override void FinalizeNativeElement()
        {
            // Unsubscribes before base finalization so later source changes no longer call into
            // the native element.
            this.XElement.DocumentSourceChanged -= this.OnXItemsSourceChanged;
            base.FinalizeNativeElement();
            // The forms element is disposed last, after the native side has been finalized.
            this.XElement.Dispose();
        }

        private void OnXItemsSourceChanged(object sender, EventArgs e)
        {
            // Sender and arguments are ignored; the native viewer reprocesses whatever source it
            // currently holds.
            this.NElement.OnDocumentSourceChangedInternal();
        }

        private double ConvertLength(double value)
        {
            // The double is narrowed to float for the context conversion from device-independent
            // units to pixels.
            return this.Context.ConvertDipsToPixels((float)value);
        }

        // ** interface to native

        private int Search(string text, bool wholeWord, bool matchCase, bool searchUp)
        {
            return this.NElement == null ? 0 : this.NElement.SearchText(text, wholeWord, matchCase, searchUp);
        }


    }

    /// <summary>
    /// Native page factory that forwards every callback to the forms viewer's PageFactory,
    /// translating between native and forms views.
    /// </summary>
    internal class FlexViewerRendererCellFactory : C1.Android.Viewer.FlexViewerPageFactory
    {
        private FlexViewerRenderer Renderer;
        /// <summary>
        /// Captured once in the constructor from renderer.Element and not refreshed afterwards.
        /// </summary>
        private FlexViewer XViewer;

        /// <summary>
        /// Keyed by native content view; entries are added in CreatePageContent and looked up in
        /// PrepareePage, BindPageContent and UnbindPageContent.
        /// </summary>
        private Dictionary<global::Android.Views.View, global::Xamarin.Forms.View> _associatedViews = new Dictionary<global::Android.Views.View, global::Xamarin.Forms.View>();

        public FlexViewerRendererCellFactory(FlexViewerRenderer renderer) : base()
        {
            this.Renderer = renderer;
            this.XViewer = renderer.Element;
        }

        public override void PreparePage(C1.Android.Viewer.PageView cell)
        {
            var xcontent = this.GetAssociatedView(cell.Holder.Content);

            // The wrapper copies the native page's current look so the forms factory can style the
            // page; its property setters push changes back to the native cell.
            var renderer = new PageViewRenderer(cell, xcontent);

            this.XViewer.PageFactory.PreparePage(renderer);
            // The forms factory may have changed a Label, so the matching native TextView is
            // refreshed from it.
            if (xcontent is global::Xamarin.Forms.Label && cell.Holder.Content is global::Android.Widget.TextView)
            {
                C1.Xamarin.Forms.Core.Platform.Android.XLabel.UpdateNative(cell.Holder.Content as global::Android.Widget.TextView, xcontent as global::Xamarin.Forms.Label);
            }

            // On API levels above Lollipop the outline provider is cleared, so the page view has
            // no outline and casts no elevation shadow.
            if (global::Android.OS.Build.VERSION.SdkInt > global::Android.OS.BuildVersionCodes.Lollipop)
            {
                cell.OutlineProvider = null;
            }

        }

        public override object GetPageContentType()
        {
            return this.XViewer.PageFactory.GetPageContentType();
        }

        public override global::Android.Views.View CreatePageContent(object cellContentType, int pageIndex)
        {
            // The forms factory creates the forms view, and ToNative produces its platform view
            // with this renderer as parent.
            var xcontent = this.XViewer.PageFactory.CreatePageContent(cellContentType, pageIndex);
            var nativeContent = GetNativeElement(xcontent, this.Renderer);
            // Only non-null native views are recorded, so a null result is returned without a map
            // entry.
            if (nativeContent != null)
            {
                SetAssociatedView(nativeContent, xcontent);
            }
            return nativeContent;
        }

        public override void BindPageContent(global::Android.Views.View cellContent, int pageIndex)
        {
            var xcontent = this.GetAssociatedView(cellContent);

            // Binding is done on the forms view for the given page index.
            this.XViewer.PageFactory.BindPageContent(xcontent, pageIndex);

            if(cellContent != null)
            {
                // Skips drawable state transition animations so a reused view does not animate
                // from the state it had for a previous page.
                cellContent.JumpDrawablesToCurrentState();
            }

        }

        public override void UnbindPageContent(global::Android.Views.View cellContent)
        {
            var xcontent = GetAssociatedView(cellContent);

            this.XViewer.PageFactory.UnbindPageContent(xcontent);
            // Unbinding may change a forms Label, so its native TextView is refreshed the same way
            // as in PreparePage.
            if (xcontent is global::Xamarin.Forms.Label && cellContent is global::Android.Widget.TextView)
            {
                C1.Xamarin.Forms.Core.Platform.Android.XLabel.UpdateNative(cellContent as global::Android.Widget.TextView, xcontent as global::Xamarin.Forms.Label);
            }

        }

        #region Native View Extention

        private global::Android.Views.View GetNativeElement(global::Xamarin.Forms.View view, global::Xamarin.Forms.Platform.Android.IVisualElementRenderer parent)
        {
            return view.ToNative(parent);
        }

        #endregion

        #region AssociatedNativeView

        /// <summary>
        /// A null native view is ignored; registering the same native view again overwrites its
        /// forms view.
        /// </summary>
        private void SetAssociatedView(global::Android.Views.View nativeView, global::Xamarin.Forms.View view)
        {
            if (nativeView == null)
            {
                return;
            }

            this._associatedViews[nativeView] = view;
        }

        private void RemoveAssociatedView(global::Android.Views.View nativeView)
        {
            if (nativeView == null)
            {
                return;
            }

            this._associatedViews.Remove(nativeView);
        }

        internal global::Xamarin.Forms.View GetAssociatedView(global::Android.Views.View nativeView)
        {
            if (nativeView == null)
            {
                return null;
            }
            // The dictionary indexer throws KeyNotFoundException for a native view that was never
            // registered.
            return this._associatedViews[nativeView];
        }
        #endregion
    }

    /// <summary>
    /// Forms-side view of one native page, created per PreparePage call.
    /// </summary>
    internal class PageViewRenderer : Viewer.PageView
    {
        C1.Android.Viewer.PageView _page;
        /// <summary>
        /// Suppresses the change callbacks while the constructor copies values from the native
        /// page, so those copies are not written straight back.
        /// </summary>
        private bool _isInitializing;
        public PageViewRenderer(C1.Android.Viewer.PageView page, global::Xamarin.Forms.View content)
        {
            this._isInitializing = true;

            this._page = page;
            this.Content = content;

            // Initial values are read from the native page and converted to forms types.
            this.BackgroundColor = C1.Xamarin.Forms.Core.Platform.Android.XColor.FromNative(page.BackgroundColor);
            this.BorderColor = C1.Xamarin.Forms.Core.Platform.Android.XColor.FromNative(page.BorderColor);
            this.BorderThickness = C1.Xamarin.Forms.Core.Platform.Android.XThickness.FromNative(page.BorderThickness);
            this.Padding = C1.Xamarin.Forms.Core.Platform.Android.XThickness.FromNative(page.Padding);

            this._isInitializing = false;
        }

        internal override void OnBackgroundChanged()
        {
            if (this._isInitializing)
            {
                return;
            }
            // Each change handler converts the new forms value and writes it to the wrapped native
            // page; background goes through SetBackground rather than a property.
            this._page.SetBackground(C1.Xamarin.Forms.Core.Platform.Android.XColor.ToNative(this.BackgroundColor));
        }

        internal override void OnBorderColorChanged()
        {
            if (this._isInitializing)
            {
                return;
            }

            this._page.BorderColor = C1.Xamarin.Forms.Core.Platform.Android.XColor.ToNative(this.BorderColor);
        }

        internal override void OnBorderThicknessChanged()
        {
            if (this._isInitializing)
            {
                return;
            }

            this._page.BorderThickness = C1.Xamarin.Forms.Core.Platform.Android.XThickness.ToNative(this.BorderThickness);

        }

        internal override void OnPaddingChanged()
        {
            if (this._isInitializing)
            {
                return;
            }

            this._page.Padding = C1.Xamarin.Forms.Core.Platform.Android.XThickness.ToNative(this.Padding);

        }
    }
}
