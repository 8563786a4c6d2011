/*
 * Border that frames one page; PreparePage sets its colors and thickness.
 */
using C1.Xamarin.Forms.Core;

namespace C1.Xamarin.Forms.Viewer
{
    internal class PageView : C1Border
    {
        public PageView()
        {
        }
    }
}
