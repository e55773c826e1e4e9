using Avalonia.Controls;
using Avalonia;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Abstract;

public interface IPdfExportService
{
    Task ExportControlToPdfAsync(Control control, string filePath);
    /// <summary>
    /// Accepts any Visual, not only a Control.
    /// </summary>
    Task ExportContainerToPdfAsync(Visual control, string fileName);
}
