/*
 * Lays out only the pages that overlap the Viewport, reusing page views as the viewport moves.
 * Measuring drives the work: GetIntrinsicContentSize first recycles holders whose page index has
 * left the factory's viewport range. It then walks pages from the one at the viewport top until
 * the accumulated height reaches the bottom, getting or creating a holder for each and measuring
 * its view at the loading page size times the smart scale. Recycled holders are hidden and queued
 * by content type, so later pages rebind an existing view through the factory instead of building
 * a new one. Layout then positions every child from the factory, using the size cached during
 * measure. PageHolder links a view, its content and its page index; PagePanelDisplayRange is an
 * inclusive index range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using C1.Android.Core;
using Math = System.Math;
using View = Android.Views.View;

namespace C1.Android.Viewer
{
    class PagePanel : ViewGroup
    {
        FlexViewer _flexViewerBase;

        /// <summary>
        /// Holds the available size from the last OnMeasure, which LayoutInternal uses to position
        /// pages. Clear resets it, and its width is replaced when the available width is not
        /// finite.
        /// </summary>
        private C1Size _cachedSize;
        /// <summary>
        /// Queues are keyed by content type, so a recycled holder is only handed to a page of the
        /// same type.
        /// </summary>
        readonly Dictionary<object, Queue<PageHolder>> _recyclingQueues = new Dictionary<object, Queue<PageHolder>>();
        /// <summary>
        /// Maps each page index to the one holder currently bound to it.
        /// </summary>
        readonly Dictionary<int, PageHolder> _usedPages = new Dictionary<int, PageHolder>();

        C1Rect _viewport = C1Rect.Empty;

        public PagePanel(FlexViewer fvb) : base(fvb.Context) { 
            _flexViewerBase = fvb; 
        }

        public FlexViewerPageFactory PageFactory
        {
            get { return _flexViewerBase.PageFactory; }
        }

        /// <summary>
        /// Gets or sets the area of the control to be occupied by displayed pages. 
        /// </summary>
        internal C1Rect Viewport
        { 
            get
            {
                // At design time a fixed 2000 by 2000 area is reported, so pages can be measured
                // without a real scroll position.
                if (_flexViewerBase.IsDesignTime())
                { 
                    return new C1Rect(0, 0, 2000, 2000);
                }

                return _viewport;  
            }
            set
            {
                // Only a real change invalidates the measure, so assigning an equal rectangle
                // costs no extra pass.
                if (value != _viewport)
                {
                    _viewport = value;
                    this.InvalidateMeasure();
                }
            }
        }

        internal void Clear()
        { 
            // Drops every child, binding and queue, so the next measure rebuilds all pages from
            // scratch.
            this.ClearChildren();
            _usedPages.Clear();
            _recyclingQueues.Clear(); 

            _cachedSize = default; 
        }


        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            
            // The positions depend on _cachedSize, so this relies on OnMeasure having run first.
            LayoutInternal();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
            var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
            var widthSize = MeasureSpec.GetSize(widthMeasureSpec);
            var heightSize = MeasureSpec.GetSize(heightMeasureSpec);

             

            var availableSize = new C1Size(widthSize, heightSize);
            // The assignment inside the argument caches the available size before the content size
            // is computed.
            var intrinsicSize = GetIntrinsicContentSize(_cachedSize = availableSize);
            // Exactly takes the spec size, AtMost takes the smaller of the content size and the
            // spec, and Unspecified takes the content size. For example, a content height of 5000
            // under AtMost 1800 measures as 1800.
            SetMeasuredDimension(widthMode == MeasureSpecMode.Exactly ? widthSize : Math.Min((int)intrinsicSize.Width, widthMode == MeasureSpecMode.AtMost ? widthSize : int.MaxValue),
                heightMode == MeasureSpecMode.Exactly ? heightSize : Math.Min((int)intrinsicSize.Height, heightMode == MeasureSpecMode.AtMost ? heightSize : int.MaxValue)); 
        }

        void LayoutInternal()
        {
            foreach (PageView cell in this.Children())
            {
                var cellHolder = cell.Holder; 
                // A frozen holder keeps its last Position instead of being re-placed by the
                // factory.
                if (!cellHolder.IsFrozen) 
                {
                    cellHolder.Position = PageFactory.GetPagePosition(cellHolder.PageIndex, cell, _cachedSize);
                }
                 
                cell.Arrange(cellHolder.Position);
            }
        }

        C1Size GetIntrinsicContentSize(C1Size availableSize)
        {
            var ctl = _flexViewerBase; 
            
            // Every visible page gets the same target size, for example a 600 by 800 loading size
            // at scale 1.5 gives 900 by 1200.
            var scale = ctl.PageWidthSmartScale;
            var loadingSize = ctl.LoadingPageSize;
            var viewport = Viewport;

            // With an empty viewport no page is recycled or created, but the panel size is still
            // computed below.
            if (!viewport.IsEmpty)
            {
                var targetWidth = loadingSize.Width * scale;
                var targetHeight = loadingSize.Height * scale;

                // Recycling runs before enumeration, so holders freed by a scroll can be reused by
                // newly visible pages in the same pass.
                RecycleUnusedPages();

                foreach (var pageIndex in EnumeratePages())
                {
                    var cell = GetOrCreatePage(pageIndex, out var prepared);
                    var view = cell.PageView;
                    view.TargetWidth = targetWidth;
                    view.TargetHeight = targetHeight;
                    
                    view.GetMeasureSize(availableSize);
                }
            }
            // With no pages the panel measures as zero by zero.
            if (PageFactory.PageCount == 0)
            {
                return default(C1Size);
            }

            var width = availableSize.Width;
            // An unbounded width is rebuilt from the padding plus the scaled page width, for
            // example (10 + 10 + 600) * 1.5 = 930, and cached for layout.
            if (!width.IsFinite())
            {
                var padding = ctl.Padding;
                width = (padding.Left + padding.Right + loadingSize.Width) * scale;
                _cachedSize.Width = width; 
            }

            // The height comes from the factory's total extent for all pages, not from the
            // viewport.
            return new C1Size(width, PageFactory.GetDesiredExtendHeight());
        }

        void RecycleUnusedPages()
        {
            var range = PageFactory.GetPagesInViewport(Viewport);

            // The loop works on a snapshot because entries are removed from the dictionary inside
            // it.
            foreach (var item in _usedPages.ToArray())
            {
                if (!range.Contains(item.Key))
                {
                    _usedPages.Remove(item.Key);
                    RecyclePage(item.Value);
                }
            }
        }

        void RecyclePage(PageHolder cellHolder)
        {
            // This guard keeps a holder from being unbound and enqueued twice.
            if (cellHolder.IsRecycled)
                return;

            var cell = cellHolder.PageView;
            // The content is unbound, and the view stays a child but is hidden and stops taking
            // input until it is reused.
            PageFactory.UnbindPageContent(cellHolder.Content);
            cell.SetAlpha(0);
            cell.SetUserInteractionEnabled(false);
            cellHolder.IsRecycled = true;

            // ignore cell holders without content type because it can't be recycled
            if (cellHolder.ContentType != null)
            {
                var queue = GetRecyclingQueue(cellHolder.ContentType);
                queue.Enqueue(cellHolder);
            }
            else
            {
                // A holder with no content type is removed from the panel entirely.
                this.RemoveChild(cell);
            }
        }

        PageHolder GetOrCreatePage(int pageIndex, out bool alreadyPrepared)
        {
            PageView cell = null;

            PageHolder cellHolder = null;
            // A page that is already bound is returned as is, with alreadyPrepared true and no
            // rebinding.
            if (_usedPages.TryGetValue(pageIndex, out cellHolder))
            {
                cell = cellHolder.PageView;
            }

            alreadyPrepared = cell != null;

            if (cell == null)
            {
                var pageContentType = PageFactory.GetPageContentType();
                var queue = GetRecyclingQueue(pageContentType ?? typeof(object)); // object is for the null type because Dictionary can't contain null key

                // A page whose content type is null never takes a queued holder and always gets a
                // new view.
                if (queue.Count > 0 && pageContentType != null)
                {
                    cellHolder = queue.Dequeue();
                    cell = cellHolder.PageView;
                    cell.SetAlpha(1);
                    cell.SetUserInteractionEnabled(true);
                }
                else
                {
                    // A new view gets a holder, content created by the factory for this index, and
                    // a place among the children.
                    cell = new PageView(Context);
                    
                    cellHolder = new PageHolder(cell, pageContentType);
                    var content = PageFactory.CreatePageContent(pageContentType, pageIndex);
                    cellHolder.SetContent(content);  
                    this.AddChild(cell); 
                }

                // Both paths then bind the content to the index, record the index, let the factory
                // prepare the view and register the holder as used.
                cellHolder.IsRecycled = false;
                PageFactory.BindPageContent(cellHolder.Content, pageIndex);
                cellHolder.PageIndex = pageIndex;
                
                PreparePage(cellHolder);
                _usedPages[pageIndex] = cellHolder;
            }

            return cellHolder;
        }

        /// <summary>
        /// Initializes a newly loaded page cell.
        /// </summary>
        /// <param name="cellHolder"></param>
        void PreparePage(PageHolder cellHolder)
        { 
            var cell = cellHolder.PageView;
            PageFactory.PreparePage(cell);
        }

        /// <summary>
        /// Gets the recycling queue for the specified page content type.
        /// </summary>
        /// <param name="pageContentType"></param>
        /// <returns></returns>
        Queue<PageHolder> GetRecyclingQueue(object pageContentType)
        {
            Queue<PageHolder> result;
            // A queue is created and stored the first time its type is looked up.
            if (!_recyclingQueues.TryGetValue(pageContentType, out result))
            {
                result = new Queue<PageHolder>();
                _recyclingQueues.Add(pageContentType, result);
            }
            return result;
        }

        IEnumerable<int> EnumeratePages()
        {
            var factory = PageFactory;

            var count = factory.PageCount;
            // Enumeration starts at the page under the viewport top, and offset starts at the
            // position the factory reports for that page.
            int startPage = factory.GetPageAtPosition(Viewport.Top, true);
            
            double offset = factory.GetPageOffset(0, startPage);

            foreach (var pageIndex in factory.EnumeratePages(startPage, count - startPage))
            {
                yield return pageIndex;

                // Each yielded page advances the offset by the default page height, and the page
                // that crosses the bottom is still yielded. With offset 0, height 1000 and bottom
                // 2500, pages 0, 1 and 2 are returned.
                var height = factory.DefaultPageHeight;
                
                offset += height;

                if (offset >= Viewport.Bottom) break;
            }
        }
    }

    class PageHolder : IDisposable
    {

        /// <summary>
        /// This is the key into the recycling queues; null marks a holder that is not queued.
        /// </summary>
        public object ContentType { get; set; }

        public PageView PageView { get; private set; }

        public View Content { get; private set; }

        public bool IsRecycled { get; set; }

        /// <summary>
        /// A value indicating whether the page content reflects the page model.
        /// </summary>
        public bool IsFrozen { get; internal set; }

        /// <summary>
        /// Set during layout from the factory, and kept unchanged while the holder is frozen.
        /// </summary>
        public C1Rect Position { get; internal set; }

        public int PageIndex { get; set; }

        public PageHolder(PageView cell, object pageContentType)
        {
            this.PageView = cell;
            // The back-reference lets the panel find the holder from a child view during layout.
            cell.Holder = this;
            ContentType = pageContentType;
        }

        internal void SetContent(View pageContent)
        {
            Content = pageContent; 
            // The content is also handed to the page view.
            PageView.Content = Content; 
        }

        public void Dispose()
        {  
            // Disposing releases both views and clears the references, so a second call finds
            // nothing to dispose.
            PageView?.Dispose();
            Content?.Dispose();
            PageView = null;
            Content = null; 
        }
    }

    class PagePanelDisplayRange
    {
        public int StartPage { get; internal set; }

        public int EndPage { get; internal set; }

        /// <summary>
        /// Both bounds are inclusive, and a start of -1 or a start past the end counts as zero. For
        /// example, 3 to 5 gives 3.
        /// </summary>
        public int Count
        {
            get
            {
                if (StartPage > EndPage || StartPage == -1) return 0;
                return EndPage - StartPage + 1;
            }
        }

        public PagePanelDisplayRange(int start, int end)
        {
            StartPage = start;
            EndPage = end;
        }

        /// <summary>
        /// An empty range never intersects. For example, 3 to 5 meets 5 to 8 through the first
        /// branch, but not 0 to 2, since 3 &gt; 2.
        /// </summary>
        internal bool IntersectsWith(int start, int end)
        {
            if (Count == 0) return false;

            if (StartPage <= start)
                return EndPage >= start;
            return StartPage <= end;
        }

        internal PagePanelDisplayRange Intersects(int start, int end)
        {
            if (!IntersectsWith(start, end)) return null;

            // The overlap is clipped to both ranges, for example 3 to 5 with 4 to 9 gives 4 to 5.
            return new PagePanelDisplayRange(Math.Max(start, StartPage), Math.Min(end, EndPage));
        }

        internal bool Contains(int index)
        {
            return StartPage <= index && index <= EndPage;
        }
    }

}
