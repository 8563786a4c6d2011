// Written to match Resources/values/attrs.xml as the Android build generates it; no such build
// runs here.
namespace C1.Android.Viewer
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int c1_backgroundColor = 0x7f010000;
            public const int c1_padding = 0x7f010001;
            public const int c1_pageBackgroundColor = 0x7f010002;
            public const int c1_pageBorderColor = 0x7f010003;
            public const int c1_pageSpacing = 0x7f010004;
        }

        public partial class Styleable
        {
            public static int[] FlexViewer = new int[]
            {
                Attribute.c1_backgroundColor,
                Attribute.c1_padding,
                Attribute.c1_pageBackgroundColor,
                Attribute.c1_pageBorderColor,
                Attribute.c1_pageSpacing,
            };

            public const int FlexViewer_c1_backgroundColor = 0;
            public const int FlexViewer_c1_padding = 1;
            public const int FlexViewer_c1_pageBackgroundColor = 2;
            public const int FlexViewer_c1_pageBorderColor = 3;
            public const int FlexViewer_c1_pageSpacing = 4;
        }
    }
}
