// Stand-in for the AvaloniaUI.PrintToPDF package, which no registry here serves. It holds only the
// member the project calls: the control is drawn at its current bounds onto one page of a PDF
// written with SkiaSharp (one point per device-independent pixel).
using Avalonia.Controls;
using Avalonia.Skia.Helpers;
using SkiaSharp;

namespace AvaloniaUI.PrintToPDF;

public static class Print
{
    public static async Task ToFileAsync(string filePath, Control control)
    {
        using var document = SKDocument.CreatePdf(filePath);
        var bounds = control.Bounds;
        var canvas = document.BeginPage((float)bounds.Width, (float)bounds.Height);
        await DrawingContextHelper.RenderAsync(canvas, control);
        document.EndPage();
        document.Close();
    }
}
