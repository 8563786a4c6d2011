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
            int dark = 0;
            for (int y = 150; y < 500; y += 2)
                for (int x = 100; x < 700; x += 2)
                    if (s.Screen.GetPixel(x, y).R < 100)
                        dark++;
            Assert.True(dark > 500, $"{dark} dark pixels");
            Assert.Equal(211, s.Screen.GetPixel(10, 1000).R);
        }
    }
}
