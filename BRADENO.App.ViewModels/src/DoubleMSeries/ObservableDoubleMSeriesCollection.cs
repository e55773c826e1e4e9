/*
 * Builds one list entry per pair of measurement series, taken from two measuring levels.
 * Initialize checks all four ids, clears the collection and reads the non-deleted series of both
 * levels through the data service. It pairs series whose names are numeric and equal, keeps pairs
 * that pass the orientation, step, depth and sensor checks, and merges each into a DoubleMSeries
 * view model. Items are then added and sorted, and the first one is selected. Later Date changes
 * on items trigger re-sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using NLog;
using SELDANOR.Drivers;

namespace BRADENO.App.ViewModels.DoubleMSeries
{
    public class ObservableDoubleMSeriesCollection : SmartObservableCollection<
        DoubleMSeriesViewModel, MSeriesMessage>
    {
        private readonly IMSeriesDataService _dataService;
        private readonly INotificationService _notificationService;


        /// <summary>
        /// The dispatcher is stored in the base class's Dispatcher property, which each item view
        /// model is later created with.
        /// </summary>
        public ObservableDoubleMSeriesCollection(IDispatcher dispatcher, INotificationService notificationService,
            IMSeriesDataService dataService)
        {
            Dispatcher = dispatcher;
            _dataService = dataService;
            _notificationService = notificationService;
        }

        protected override void Register()
        {
        }

        protected override void Unregister()
        {
        }

        public Guid MLevel1GlobalId { get; set; }
        public Guid MLevel2GlobalId { get; set; }

        /// <summary>
        /// An empty Guid for any of the four ids logs an error, empties the collection and returns
        /// false without storing any id.
        /// </summary>
        public bool Initialize(Guid companyGlobalId, Guid projectGlobalId, Guid mLevel1GlobalId,
            Guid mLevel2GlobalId)
        {
            if (companyGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this companyGlobalId: {companyGlobalId}");
                ClearItems();
                return false;
            }

            if (projectGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this projectGlobalId: {projectGlobalId}");
                ClearItems();
                return false;
            }
            if (mLevel1GlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this mLevel1GlobalId: {mLevel1GlobalId}");
                ClearItems();
                return false;
            }
            if (mLevel2GlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this mLevel2GlobalId: {mLevel2GlobalId}");
                ClearItems();
                return false;
            }

            // The collection is emptied before the new ids are stored, so items from an earlier
            // level pair never mix with the new ones.
            ClearItems();


            CompanyGlobalId = companyGlobalId;
            ProjectGlobalId = projectGlobalId;
            MLevel1GlobalId = mLevel1GlobalId;
            MLevel2GlobalId = mLevel2GlobalId;

            // collect M-Series with specific properties from MLevel 1
            var mSeriesCollection1 = _dataService.Get(companyGlobalId, projectGlobalId, mLevel1GlobalId, true)
                .Where(x => !x.Deleted).ToArray();
            var mSeriesCollection2 = _dataService.Get(companyGlobalId, projectGlobalId, mLevel2GlobalId, true)
                .Where(x => !x.Deleted).ToArray();

            List<DoubleMSeriesViewModel> doubleMSeriesVms = new List<DoubleMSeriesViewModel>();
            // Example: level 1 holds "1", "2", "abc" and "MeasuringLevel.xml", and level 2 holds
            // "1" and "3". "abc" fails int.TryParse, the file name is skipped and "2" has no
            // partner, so only "1" can become a pair.
            for( int i = 0; i < mSeriesCollection1.Count(); i++)
            {
                string name = mSeriesCollection1[i].Name;
                bool isNumeric = int.TryParse(name, out var i1);
                if (!( name == "MeasuringLevel.xml"))
                {
                    if(isNumeric)
                    {
                        // search for corresponding mSeries in MLevel 2
                        int indexMSeries2 = -1;
                        // The loop doesn't stop at a match, so when several level 2 series share
                        // the name, the last one is paired.
                        for(int j = 0; j < mSeriesCollection2.Count(); j++)
                        {
                            if(name == mSeriesCollection2[j].Name)
                            {
                                indexMSeries2 = j;
                            }
                        }

                        if(indexMSeries2 >= 0)
                        {
                            BusinessObjects.MSeries mSeries1 = new BusinessObjects.MSeries();
                            mSeries1 = mSeriesCollection1[i];
                            BusinessObjects.MSeries mSeries2 = new BusinessObjects.MSeries();
                            mSeries2 = mSeriesCollection2[indexMSeries2];

                            // A pair is built only when both series are vertical, share step
                            // length and depth, and each either lists no sensors or lists both A
                            // and B. An empty sensor list counts as compatible.
                            if(mSeries1.Orientation == Orientierung.Vertikal && mSeries2.Orientation == Orientierung.Vertikal
                                && mSeries1.StepLength == mSeries2.StepLength && mSeries1.Depth == mSeries2.Depth
                                && ( !mSeries1.Sensors.Any() || mSeries1.Sensors.ContainsAll(new[] { Sensortyp.A, Sensortyp.B}))
                                && (!mSeries2.Sensors.Any() || mSeries2.Sensors.ContainsAll(new[] { Sensortyp.A, Sensortyp.B})))
                            {
                                // The series pair is passed to the DoubleMSeries constructor. The
                                // fields below come from series 1 alone, and the checks above
                                // ensure it agrees with series 2 on step length and depth.
                                BRADENO.BusinessObjects.DoubleMSeries doubleMSeries = new BRADENO.BusinessObjects.DoubleMSeries(mSeries1,mSeries2);

                                //copy properties from mSeriesCol1
                                doubleMSeries.StepLengthMode = mSeries1.StepLengthMode;
                                doubleMSeries.StateCurrentMeasurementRound = mSeries1.StateCurrentMeasurementRound;
                                doubleMSeries.MeasuringSequence = mSeries1.MeasuringSequence;
                                doubleMSeries.StateMeasuringSequence = mSeries1.StateMeasuringSequence;
                                doubleMSeries.StateCurrentDepth = mSeries1.StateCurrentDepth;
                                doubleMSeries.StepLength = mSeries1.StepLength;
                                doubleMSeries.Depth = mSeries1.Depth;
                                doubleMSeries.MValues = mSeries1.MValues;
                                doubleMSeries.ContinuousMeasurementState = mSeries1.ContinuousMeasurementState;

                                // Equal descriptions are kept once; different ones are joined, so
                                // "North" and "South" give "North / South". User is merged the
                                // same way.
                                if(mSeries1.Description == mSeries2.Description)
                                {
                                    doubleMSeries.Description = mSeries1.Description;
                                }
                                else
                                {
                                    doubleMSeries.Description = mSeries1.Description + " / " + mSeries2.Description;
                                }

                                if(mSeries1.User == mSeries2.User)
                                {
                                    doubleMSeries.User = mSeries1.User;
                                }
                                else
                                {
                                    doubleMSeries.User = mSeries1.User + " / " + mSeries2.User;
                                }

                                // GlobalId, Name and Date of the entry all come from the level 1
                                // series, so the entry is identified by that series.
                                DoubleMSeriesViewModel doubleMSeriesVm = new DoubleMSeriesViewModel(Dispatcher);
                                doubleMSeriesVm.BusinessObject = doubleMSeries;
                                doubleMSeriesVm.GlobalId = mSeries1.GlobalId;
                                doubleMSeriesVm.Name = mSeries1.Name;
                                doubleMSeriesVm.Date = mSeries1.Date;
                                doubleMSeriesVms.Add(doubleMSeriesVm);
                            }
                        }
                    }
                }
            }

            // Items are added one by one and then sorted, followed by a single reset notification
            // and selection of the first item. True is returned even when no pair was found,
            // leaving the collection empty.
            foreach (var vm in doubleMSeriesVms)
            {
                AddItem(vm);
            }

            SortIt();
            RaiseCollectionResetted();
            SelectFirstItem();

            return true;
        }

        /// <summary>
        /// Raises the resetting notification before the base reset runs.
        /// </summary>
        protected sealed override void ResetCollection()
        {
            RaiseCollectionResetting();
            base.ResetCollection();
        }
        /// <summary>
        /// Only a Date change counts: the current selection is saved into SelectedItemSave. For an
        /// item with a name, the time is stamped, and SortIt starts only when no sort is already
        /// flagged as requested.
        /// </summary>
        protected override void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Date")
            {
                SelectedItemSave = SelectedItem;
                // Timestamp (to sort alphabetical) if something changes
                var vm = sender as DoubleMSeriesViewModel;
                if (vm != null && !string.IsNullOrEmpty(vm.Name))
                {
                    TimeStampLastTyping = DateTime.Now;
                    if (!SortRequested)
                    {
                        SortRequested = true;
                        SortIt();
                    }
                }
            }
        }

        internal void Load(Guid mSeriesGLobalId, DoubleMSeriesViewModel vm, bool searchPreviousVm = true)
        {
        }

        /// <summary>
        /// Looks the item up by GlobalId but removes the instance passed in. When no item carries
        /// that id, nothing happens.
        /// </summary>
        public void Remove(DoubleMSeriesViewModel item)
        {
            if (this.FirstOrDefault(x => x.GlobalId == item.GlobalId) != null)
            {
                RemoveItem(item);
            }
        }

        /// <summary>
        /// Creates a fresh view model on the collection's dispatcher, hands it and the id to Load,
        /// and then returns it.
        /// </summary>
        protected override DoubleMSeriesViewModel GetItemFromDataManager(Guid mSeriesGlobalId)
        {
            var vm = new DoubleMSeriesViewModel(Dispatcher);
            Load(mSeriesGlobalId, vm);
            return vm;
        }
    }
}
