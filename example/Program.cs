// The host's part: a phone screen that shows a FlexViewer with the PDF named on the command line,
// drawn into a PNG. Usage: dotnet run --project example -- file.pdf screen.png
using System;
using System.IO;
using Android;
using Android.App;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example <file.pdf> <screen.png>");
    return 2;
}

var screen = new Screen(1080, 1920);
var viewer = new C1.Android.Viewer.FlexViewer(Application.Context);
screen.Show(viewer);

using (var pdf = File.OpenRead(args[0]))
    viewer.LoadDocument(pdf);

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
