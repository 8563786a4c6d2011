using Xunit;

namespace Viewer.Tests
{
    public class ShowDocumentTests
    {
        [Fact]
        public void LoadedDocumentShowsItsPageCountAndFirstPage()
        {
            var s = new ViewerScreen().Load("sample.pdf");

            Assert.Equal("Page 1 of 3", s.PageLabel);
            // The first page's text is drawn dark on the white page below the toolbar.
            Assert.InRange(s.FirstPageTextPixels(), 500, 20000);
            Assert.Equal(211, s.Screen.GetPixel(10, 1000).R);
        }
    }
}
