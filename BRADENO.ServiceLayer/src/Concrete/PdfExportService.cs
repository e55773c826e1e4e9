using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Concrete;

using Avalonia.Layout;
using AvaloniaUI.PrintToPDF;
using BRADENO.ServiceLayer.Abstract;
using SkiaSharp;

/// <summary>
/// Exports Controls or Visuals as PDF files
/// </summary>
public class PdfExportService : IPdfExportService
{
    /// <summary>
    /// Export control as PDF
    /// </summary>
    /// <param name="control"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public async Task ExportControlToPdfAsync(Avalonia.Controls.Control control, string filePath)
    {
        // Trigger layout measure/arrange to calculate size
        control.Measure(new Avalonia.Size(double.PositiveInfinity, double.PositiveInfinity));
        // Arranging at the desired size from the unbounded measure gives the control its natural
        // size, so the printed page is not clipped to whatever it had on screen.
        control.Arrange(new Avalonia.Rect(control.DesiredSize));

        await Print.ToFileAsync(filePath, control);
    }

    /// <summary>
    /// Export visual container to Pdf
    /// </summary>
    /// <param name="control"></param>
    /// <param name="fileName"></param>
    public async Task ExportContainerToPdfAsync(Avalonia.Visual control, string fileName)
    {
        // The document is disposed when the method returns, which finishes the PDF file after the
        // single page has been ended.
        using var doc = SKDocument.CreatePdf(fileName);
        var bounds = control.Bounds;
        // The page size follows the visual's current bounds, so a visual that has not been laid
        // out yet produces a zero-sized page.
        var canvas = doc.BeginPage((float)bounds.Width, (float)bounds.Height);
        await Avalonia.Skia.Helpers.DrawingContextHelper.RenderAsync(canvas, control);
        doc.EndPage();
    }
}
