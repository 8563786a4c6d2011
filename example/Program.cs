// The host's part: a phone screen that shows a FlexViewer with the PDF named on the command line,
// drawn into a PNG; with --forms, through a Xamarin.Forms FlexViewer and its renderer.
// Usage: dotnet run --project example -- [--forms] file.pdf screen.png
using System;
using System.IO;
using System.Linq;
using Android;
using Application = Android.App.Application;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var forms = args.Contains("--forms");
args = args.Where(a => a != "--forms").ToArray();
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example [--forms] <file.pdf> <screen.png>");
    return 2;
}

var screen = new Screen(1080, 1920);
using (var pdf = File.OpenRead(args[0]))
{
    if (forms)
    {
        Forms.Init(Application.Context);
        C1.Xamarin.Forms.Viewer.Platform.Android.FlexViewerRenderer.Init();
        var viewer = new C1.Xamarin.Forms.Viewer.FlexViewer();
        viewer.LoadDocument(pdf);
        screen.Show(Platform.CreateRendererWithContext(viewer, Application.Context).View);
    }
    else
    {
        var viewer = new C1.Android.Viewer.FlexViewer(Application.Context);
        screen.Show(viewer);
        viewer.LoadDocument(pdf);
    }
}

try
{
    screen.Layout();
}
catch (UnauthorizedAccessException e)
{
    // The licence check ends the layout pass; what was laid out before it is still drawn.
    Console.Error.WriteLine("Licence check: " + e.Message);
}

screen.Draw();
screen.SaveAsPng(args[1]);
Console.WriteLine("Wrote " + args[1]);
return 0;
