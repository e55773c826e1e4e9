/*
 * Shows the measured-value table for a pair of vertical measurement series and exports it. Both
 * the constructor and the export read the currently selected vertical tunnel from the collection
 * held in the Ninject kernel. The export converts table rows into fixed-size HkExportData arrays
 * and sends them through the export service. It then records the later of the two series dates on
 * that tunnel and saves it.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Table;
using BRADENO.ServiceLayer.Abstract;
using Ninject;
using NLog;

namespace BRADENO.App.ViewModels.DoubleMSeries
{
    public class EditDoubleMSeriesViewModel : PageViewModelBase
    {
        private readonly Logger _logger = LogManager.GetLogger("EditDoubleMSeriesViewModel");

        /// <summary>
        /// Expects a tunnel to be selected; its Diameter is passed with both series to ShowMValues
        /// when the page is built.
        /// </summary>
        public EditDoubleMSeriesViewModel(DoubleMSeriesViewModel vm)
        {
            DoubleMSeriesViewModel = vm;
            var vertTunnelViewModel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
            vm.ShowMValues(vm.BusinessObject.MSeries1, vm.BusinessObject.MSeries2, vertTunnelViewModel.Diameter);
        }

        public DoubleMSeriesViewModel DoubleMSeriesViewModel { get; private set; }

        /// <summary>
        /// Reads and writes the wrapped view model's table, so both view models share one
        /// collection.
        /// </summary>
        public ObservableCollection<TableRow> MValuesTable
        {
            get => DoubleMSeriesViewModel.MValuesTable;
            set => DoubleMSeriesViewModel.MValuesTable = value;
        }

        #region Commands

        private RelayCommand _exportMesswerttabelle;
        public RelayCommand CommandExportMesswerttabelle => _exportMesswerttabelle ??= new RelayCommand(ExecuteCommandExportMesswerttabelle, CanExecuteCommandExportMesswerttabelle);

        /// <summary>
        /// A measurement name like "7" gives MeasIdx 7, and a non-numeric name gives 0. Data rows
        /// are copied from columns 0, 7, 8, 9 and 10 into the five arrays, cut off at ArrayLength,
        /// and every remaining slot is set to NaN. For example, a table with a header and four rows
        /// fills slots 0 to 3.
        /// </summary>
        private HkExportData CreateHKExportData(string measurementName, ObservableCollection<TableRow> mValueTable)
        {
            var exportData = new HkExportData();
            if (!short.TryParse(measurementName, out exportData.MeasIdx))
            {
                exportData.MeasIdx = 0;
            }
            exportData.State = 0;

            // first row of the table is the header
            int rowCount = mValueTable.Count - 1;
            if (rowCount > exportData.ArrayLength)
            {
                rowCount = exportData.ArrayLength;
            }

            for (int index = 0; index < rowCount; index++)
            {
                // Adds one to skip the header row at index 0.
                var row = mValueTable[index + 1];
                exportData.Depth[index] = Convert.ToSingle(row[0].DisplayString);
                exportData.XCoord[index] = Convert.ToSingle(row[7].DisplayString);
                exportData.YCoord[index] = Convert.ToSingle(row[8].DisplayString);
                exportData.ZCoord[index] = Convert.ToSingle(row[9].DisplayString);
                exportData.AlphaAng[index] = Convert.ToSingle(row[10].DisplayString);
            }

            for (int index = rowCount; index < exportData.ArrayLength; index++)
            {
                exportData.Depth[index] = float.NaN;
                exportData.XCoord[index] = float.NaN;
                exportData.YCoord[index] = float.NaN;
                exportData.ZCoord[index] = float.NaN;
                exportData.AlphaAng[index] = float.NaN;
            }

            return exportData;
        }

        /// <summary>
        /// Any failure is caught and logged, including cell text that Convert.ToSingle can't parse,
        /// so this async void handler doesn't throw to its caller. The tunnel date is updated and
        /// saved only after the export call has returned.
        /// </summary>
        private async void ExecuteCommandExportMesswerttabelle()
        {
            try
            {
                var exportService = NinjectKernel.GetStandardKernel().Get<IHkExportService>();
                var vertTunnelViewModel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
                var vertTunnel = vertTunnelViewModel.BusinessObject;

                string measurementName = DoubleMSeriesViewModel.BusinessObject.MSeries1.Name;
                var exportData = CreateHKExportData(measurementName, MValuesTable);
                exportService.ExportToOPCUA(vertTunnel, exportData);

                long lastDateTicks = Math.Max(DoubleMSeriesViewModel.BusinessObject.MSeries1.Date.Ticks, DoubleMSeriesViewModel.BusinessObject.MSeries2.Date.Ticks);
                vertTunnelViewModel.LastExportedMSeriesDate = new DateTime(lastDateTicks);
                await vertTunnelViewModel.GlobalVertTunnelCollection.SaveAsync(vertTunnelViewModel);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Export of the value table failed.");
            }
        }

        private bool CanExecuteCommandExportMesswerttabelle() => true;

        #endregion Commands
    }
}
