/*
 * Code-behind for an Avalonia view that exports its displayed tables to PDF through
 * PdfExportService. The print button exports the control named content to content.pdf. A second
 * method places two tables in a new panel and exports that panel to container.pdf.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using BRADENO.ServiceLayer.Concrete;
using System;
using System.Threading.Tasks;

namespace BRADENO.App.Views.MSeries
{
    public partial class EditMSeriesView : UserControl
    {
        public EditMSeriesView()
        {
            InitializeComponent();
        }

        private void PrintPdfClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The returned task is not awaited, so the click handler returns while the export is
            // still running.
            ExportTableToPdfAsync();
        }

        public async Task ExportTableToPdfAsync()
        {
            var pdfExportService = new PdfExportService();
            await pdfExportService.ExportControlToPdfAsync(content, "content.pdf");
            // The export laid the grid out at its own size; its presenter lays it out again.
            (content.GetVisualParent() as Avalonia.Layout.Layoutable)?.InvalidateMeasure();
        }


        public async Task ExportMultipleControls()
        {
            // Any exception from building the panel or exporting is caught and dropped, so the
            // returned task still completes normally.
            try
            {
                var container = new StackPanel();
                container.Children.Add(mValuesTable);
                container.Children.Add(diffMValuesTable);

                var pdfExportService = new PdfExportService();
                await pdfExportService.ExportContainerToPdfAsync(container, "container.pdf");

            }
            catch (Exception)
            {
            }
        }
    }


}
