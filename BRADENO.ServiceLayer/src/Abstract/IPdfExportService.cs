/*
 * Contract for writing an Avalonia Control or Visual asynchronously to a PDF file at the given
 * path.
 */
using Avalonia.Controls;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Abstract
{
    public interface IPdfExportService
    {
        Task ExportControlToPdfAsync(Control control, string filePath);
        Task ExportContainerToPdfAsync(Avalonia.Visual control, string fileName);
    }
}
