/*
 * Converts the measurement series of one company and project between stored form and the sync
 * framework's InMeasurementDto objects. Init walks every measurement level, loads each series in
 * full, turns its dates from local time into UTC and flattens its sensors and per-round values
 * into DTOs held in InnerArray. The sync framework then calls Add, Update and Remove, which change
 * the in-memory collection and also queue the DTO in a pending list. Save replays those lists
 * through the series data service, turning dates back into local time and rebuilding sensors and
 * value rows. Init must run before the overrides and Save, because it sets the ids Save uses and
 * empties the pending lists.
 */
using System;
using System.Collections.Generic;
using NLog;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Concrete;
using System.Threading.Tasks;
using System.Linq;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using SELDANOR.Drivers;
using BRADENO.ServiceLayer.DataService.Abstract;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
    /// <summary>
    /// The Sync collection for the measurement series.
    /// </summary>
    public class SyncInMeasurementCollection : SyncObjectCollection<InMeasurementDto>
    {
        /// <summary>
        /// Used to list the series of a level, load one series in full by id, save a series and
        /// remove one.
        /// </summary>
        private readonly IMSeriesDataService _mSeriesDataManager;
        /// <summary>
        /// Used only by Init, to list the measurement levels of the project.
        /// </summary>
        private readonly IMLevelDataService _mLevelDataManager;
        private readonly Logger _logger = LogManager.GetLogger("SyncInMeasurementCollection");
        /// <summary>
        /// Set by Init and read by every data-service call and log line in Save, so Save only
        /// addresses the right company and project after Init.
        /// </summary>
        private Guid _companyGlobalId;
        private Guid _projectGlobalId;
        /// <summary>
        /// Pending changes queued by Add, Update and Remove. Save walks them, and only Init empties
        /// them, so a second Save without Init repeats the same calls. Duplicates are kept, so an
        /// item passed twice is written twice.
        /// </summary>
        private readonly List<InMeasurementDto> _itemsToAdd = new List<InMeasurementDto>();
        private readonly List<InMeasurementDto> _itemsToUpdate = new List<InMeasurementDto>();
        private readonly List<InMeasurementDto> _itemsToDelete = new List<InMeasurementDto>();
        /// <summary>
        /// Taken once per instance. Init converts stored dates from this zone into UTC and Save
        /// converts incoming UTC dates back into it, so both directions use the same zone.
        /// </summary>
        private TimeZoneInfo _localZone = TimeZoneInfo.Local;

        /// <summary>
        /// Only stores the services; nothing is loaded until Init runs.
        /// </summary>
        public SyncInMeasurementCollection(IMLevelDataService mLevelDataManager, IMSeriesDataService mSeriesDataManager)
        {
            _mLevelDataManager = mLevelDataManager;
            _mSeriesDataManager = mSeriesDataManager;
        }

        /// <summary>
        /// Rebuilds the collection from storage for the given company and project and discards any
        /// pending changes. The project id passed here is also written into each DTO's
        /// ProjectGlobalId.
        /// </summary>
        public void Init(Guid companyGlobalId, Guid projectGlobalId)
        {
            _companyGlobalId = companyGlobalId;
            _projectGlobalId = projectGlobalId;

            // Clearing the items and all three pending lists together keeps a reused instance from
            // mixing an earlier load or sync into this one.
            InnerArray.Clear();
            _itemsToAdd.Clear();
            _itemsToUpdate.Clear();
            _itemsToDelete.Clear();
            // This is shared scratch storage for the out reads in the value loop below.
            double value = 0;
            // A series is reached only through a level of this project, and each DTO's
            // DeviceMeasuringPointGlobalId is set to that level's GlobalId. Save later uses it to
            // find the series again, or to attach a new one to its level.
            foreach (var mLevel in _mLevelDataManager.Get(_companyGlobalId, _projectGlobalId, false))
            {
                // Each listed series is loaded again by id so the DTO gets its sensors and values.
                // Dates go through ConvertTimeToUtc from the local zone, which throws
                // ArgumentException for a date whose Kind is Utc while the local zone is not UTC,
                // or for a local time that falls in a skipped daylight-saving hour. Enum fields
                // are cast by numeric value, so DTO and business enums must keep matching values.
                // StepLengthMode is mapped by name instead, and every value other than Variable
                // becomes Fixed.
                foreach (var mSeries in _mSeriesDataManager.Get(_companyGlobalId, _projectGlobalId, mLevel.GlobalId, true))
                {
                    // load all data from MSeries
                    var loadedMSeries = _mSeriesDataManager.Get(_companyGlobalId, _projectGlobalId, mLevel.GlobalId, mSeries.GlobalId, null);
                    // transform MSeries to data transfer object
                    var mSeriesDto = new InMeasurementDto
                    {
                        CreateReplica = loadedMSeries.CreateReplica,
                        CreateTicks = loadedMSeries.CreateTicks,
                        Deleted = loadedMSeries.Deleted,
                        DeleteReplica = loadedMSeries.DeleteReplica,
                        DeletionDate = loadedMSeries.DeletionDate,
                        GlobalId = loadedMSeries.GlobalId,
                        UpdateReplica = loadedMSeries.UpdateReplica,
                        UpdateTicks = loadedMSeries.UpdateTicks,
                        Date = TimeZoneInfo.ConvertTimeToUtc(loadedMSeries.Date, _localZone),
                        Depth = loadedMSeries.Depth,
                        Description = loadedMSeries.Description,
                        DeviceMeasuringPointGlobalId = mLevel.GlobalId,
                        EndDate = TimeZoneInfo.ConvertTimeToUtc(loadedMSeries.EndDate, _localZone),
                        EvaluationMethod = (EvaluationMethodDto)loadedMSeries.EvaluationMethod,
                        IsZeroMeasurement = loadedMSeries.IsZeroMeasurement,
                        MagneticDeclinationX = loadedMSeries.MagneticDeclinationX,
                        MagneticDeclinationY = loadedMSeries.MagneticDeclinationY,
                        MagneticDeclinationZ = loadedMSeries.MagneticDeclinationZ,
                        MeasurementState = (InMeasurementStateDto)loadedMSeries.MeasurementState,
                        MeasuringSequence = (MeasuringSequenceDto)loadedMSeries.MeasuringSequence,
                        MinDepth = loadedMSeries.MinDepth,
                        Name = loadedMSeries.Name,
                        NumberMeasurementFilter = loadedMSeries.NumberMeasurementFilter,
                        Orientation = (OrientationDto)loadedMSeries.Orientation,
                        ProjectGlobalId = projectGlobalId,
                        StateCurrentDepth = loadedMSeries.StateCurrentDepth,
                        StateCurrentMeasurementRound = loadedMSeries.StateCurrentMeasurementRound,
                        StateDepth = loadedMSeries.StateDepth,
                        StateMeasuringSequence = (MeasuringSequenceDto)loadedMSeries.StateMeasuringSequence,
                        StateStepLength = loadedMSeries.StateStepLength,
                        StepLength = loadedMSeries.StepLength,
                        StepLengthMode = loadedMSeries.StepLengthMode == StepLengthMode.Variable ? StepLengthModeDto.Variable : StepLengthModeDto.Fixed,
                        TurnoverType = (TurnoverTypeDto)loadedMSeries.TurnoverType,
                        UseB0 = loadedMSeries.UseB0,
                        User = loadedMSeries.User,
                    };
                    // transform sensors
                    mSeriesDto.Sensors = new List<SensorDto>();
                    // Sensors are copied in their stored order. The DTO keeps Name(), but values
                    // are keyed by NameXmlStr(). Save rebuilds each sensor from that Name and
                    // looks its values up by the rebuilt sensor's NameXmlStr(), so both must give
                    // the same key.
                    foreach (var sensor in loadedMSeries.Sensors)
                    {
                        mSeriesDto.Sensors.Add(new SensorDto
                        {
                            CompassMode = (SensorDto.SensorCompassModeDto)sensor.CompassMode,
                            ControlMeasurement1 = sensor.ControlMeasurement1,
                            ControlMeasurement2 = sensor.ControlMeasurement2,
                            EvaluationOffset = sensor.EvaluationOffset,
                            Factor = sensor.Factor,
                            Name = sensor.Name(),
                            Offset = sensor.Offset,
                            RealValue = sensor.RealValue,
                            RealValueE1N = sensor.RealValueE1N,
                            RealValueE2N = sensor.RealValueE2N,
                            RealValueE1V = sensor.RealValueE1V,
                            RealValueE2V = sensor.RealValueE2V,
                            StartingValue = sensor.StartingValue,
                            TempGradient = sensor.TempGradient,
                            UnitABH = (SensorDto.SensorUnitABH)sensor.UnitABH,
                            UnitL = (SensorDto.SensorUnitL)sensor.UnitL,
                            ZeroMeasurementEnd1 = sensor.ZeroMeasurementEnd1,
                            ZeroMeasurementEnd2 = sensor.ZeroMeasurementEnd2,
                            ZeroMeasurementStart1 = sensor.ZeroMeasurementStart1,
                            ZeroMeasurementStart2 = sensor.ZeroMeasurementStart2,
                            ZeroValue = sensor.ZeroValue,
                            ZeroValueCal = sensor.ZeroValueCal
                        });
                    }
                    // transform mvalues
                    mSeriesDto.MValues = new MValuesDto();
                    mSeriesDto.MValues.Clear();
                    foreach (var mValueRow in loadedMSeries.MValues)
                    {
                        var row = new MValueRowDto(mValueRow.Depth);
                        // Rounds run from 1 up to and including the count derived from the series'
                        // measuring sequence, and each round visits every sensor. For example, 2
                        // rounds and 3 sensors give each row 6 values.
                        for (var i = 1; i <= MSeries.DetermineNumberOfMeasuringRounds(loadedMSeries.MeasuringSequence); i++)
                        {
                            foreach (var sensor in loadedMSeries.Sensors)
                            {
                                // The same value variable is reused across every row, round and
                                // sensor and is passed as out, so GetValue sets it on every call.
                                mValueRow.GetValue(i, sensor.Sensortyp, out value);
                                // Each value is stored under the pair of sensor key and round
                                // number. Save reads values back with the same pair.
                                row.SetValue(sensor.NameXmlStr(), i, value);
                            }
                        }

                        // One DTO row per stored row, in stored order and at the same depth.
                        mSeriesDto.MValues.Add(row);
                    }
                    // A DTO enters InnerArray only once it is fully built. If loading or
                    // converting a later series throws, Init stops there and the series added
                    // before it stay in the collection.
                    InnerArray.Add(mSeriesDto);
                }
            }
        }

        /// <summary>
        /// Add information that an item to be added.
        /// </summary>
        /// <param name="item">The InMeasurementDto object that is added.</param>
        public override void Add(InMeasurementDto item)
        {
            // Queued for creation by Save; nothing is written to storage until Save runs.
            _itemsToAdd.Add(item);
            base.Add(item);
        }

        public override void Update(InMeasurementDto itemToBeUpdated, InMeasurementDto newItem)
        {
            // Only the new version is queued. Save looks up the stored series by the new item's
            // GlobalId and DeviceMeasuringPointGlobalId, so those must still match the stored
            // series.
            _itemsToUpdate.Add(newItem);
            base.Update(itemToBeUpdated, newItem);
        }

        public override bool Remove(InMeasurementDto item)
        {
            // Queued before base.Remove and whatever it returns, so Save still removes an item
            // even if the in-memory collection did not hold it.
            _itemsToDelete.Add(item);
            return base.Remove(item);
        }

        /// <summary>
        /// Saves a collection of InMeasurementDto to the database.
        /// </summary>
        public override void Save(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
            //we do not use the bulk-insert for performance reasons because there should be very less synchronisations of objects over the network

            // remove   
            _logger.Info($"{_itemsToDelete.Count} to delete");
            // The order in Save is deletes first, then updates, then adds.
            foreach (var item in _itemsToDelete)
            {
                // RemoveFinallyAsync runs synchronously, so the "Deleted" log line below follows
                // the removal, and a failed removal throws out of Save.
                _mSeriesDataManager.RemoveFinallyAsync(_companyGlobalId, _projectGlobalId, item.DeviceMeasuringPointGlobalId, item.GlobalId);
                _logger.Info($"Deleted {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
            }

            // update
            _logger.Info($"{_itemsToUpdate.Count} to update");
            // Each update reloads the stored series and overwrites its fields from the DTO.
            // GlobalId, level and project stay as stored. A series that is not found is logged at
            // Fatal level and skipped, and later items still run.
            foreach (var itemDto in _itemsToUpdate)
            {
                var item = _mSeriesDataManager.Get(_companyGlobalId, _projectGlobalId, itemDto.DeviceMeasuringPointGlobalId, itemDto.GlobalId, null);
                if (item == null)
                {
                    _logger.Fatal($"MSereis {itemDto.GlobalId} not found in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
                    continue;
                }

                item.CompanyGlobalId = _companyGlobalId;
                item.CreateReplica = itemDto.CreateReplica;
                item.CreateTicks = itemDto.CreateTicks;
                item.Deleted = itemDto.Deleted;
                item.DeleteReplica = itemDto.DeleteReplica;
                item.DeletionDate = itemDto.DeletionDate;
                item.UpdateReplica = itemDto.UpdateReplica;
                item.UpdateTicks = itemDto.UpdateTicks;
                // Incoming dates are UTC and go back into local time, the reverse of Init.
                // ConvertTimeFromUtc throws ArgumentException for a value whose Kind is Local.
                item.Date = TimeZoneInfo.ConvertTimeFromUtc(itemDto.Date, _localZone);
                item.Depth = itemDto.Depth;
                item.Description = itemDto.Description;
                item.EndDate = TimeZoneInfo.ConvertTimeFromUtc(itemDto.EndDate, _localZone);
                // Enums are cast back by numeric value, the reverse of the casts in Init.
                item.EvaluationMethod = (EvaluationMethod)itemDto.EvaluationMethod;
                item.IsZeroMeasurement = itemDto.IsZeroMeasurement;
                item.MagneticDeclinationX = itemDto.MagneticDeclinationX;
                item.MagneticDeclinationY = itemDto.MagneticDeclinationY;
                item.MagneticDeclinationZ = itemDto.MagneticDeclinationZ;
                item.MeasuringSequence = (MPMessfolge)itemDto.MeasuringSequence;
                item.MinDepth = itemDto.MinDepth;
                item.Name = itemDto.Name;
                item.NumberMeasurementFilter = itemDto.NumberMeasurementFilter;
                item.Orientation = (Orientierung)itemDto.Orientation;
                item.StateCurrentDepth = itemDto.StateCurrentDepth;
                item.StateCurrentMeasurementRound = itemDto.StateCurrentMeasurementRound;
                item.StateDepth = itemDto.StateDepth;
                item.StateMeasuringSequence = (MPMessfolge)itemDto.StateMeasuringSequence;
                item.StepLength = itemDto.StepLength;
                // Any StepLengthModeDto other than Variable becomes Fixed.
                item.StepLengthMode = itemDto.StepLengthMode == StepLengthModeDto.Variable ? StepLengthMode.Variable : StepLengthMode.Fixed;
                item.TurnoverType = (MPUmschlagtyp)itemDto.TurnoverType;
                item.UseB0 = itemDto.UseB0;
                item.User = itemDto.User;

                // clear sensors and set
                item.Sensors = new Sensors();
                // The stored sensors are replaced as a whole, so a sensor absent from the DTO is
                // dropped from the series. The value loop below walks this rebuilt list, so the
                // sensors must be built before the values.
                foreach (var sensorDto in itemDto.Sensors)
                {
                    item.Sensors.Add(new Sensor(sensorDto.Name)
                    {
                        CompassMode = (Sensor.SensorCompassMode)sensorDto.CompassMode,
                        ControlMeasurement1 = sensorDto.ControlMeasurement1,
                        ControlMeasurement2 = sensorDto.ControlMeasurement2,
                        EvaluationOffset = sensorDto.EvaluationOffset,
                        Factor = sensorDto.Factor,
                        Offset = sensorDto.Offset,
                        RealValue = sensorDto.RealValue,
                        RealValueE1N = sensorDto.RealValueE1N,
                        RealValueE2N = sensorDto.RealValueE2N,
                        RealValueE1V = sensorDto.RealValueE1V,
                        RealValueE2V = sensorDto.RealValueE2V,
                        StartingValue = sensorDto.StartingValue,
                        TempGradient = sensorDto.TempGradient,
                        UnitABH = (Sensor.SensorUnitABH)sensorDto.UnitABH,
                        UnitL = (Sensor.SensorUnitL)sensorDto.UnitL,
                        ZeroMeasurementEnd1 = sensorDto.ZeroMeasurementEnd1,
                        ZeroMeasurementEnd2 = sensorDto.ZeroMeasurementEnd2,
                        ZeroMeasurementStart1 = sensorDto.ZeroMeasurementStart1,
                        ZeroMeasurementStart2 = sensorDto.ZeroMeasurementStart2,
                        ZeroValue = sensorDto.ZeroValue,
                        ZeroValueCal = sensorDto.ZeroValueCal
                    });
                }

                // clear mvalues and set
                item.MValues = new MValues();
                item.MValues.Clear();
                // Each DTO row becomes a stored row at the same depth, filled for every round and
                // every sensor of the rebuilt series.
                foreach (var mValueRowDto in itemDto.MValues)
                {
                    var mValueRow = new MValueRow(mValueRowDto.Depth);
                    // The round count comes from the MeasuringSequence already copied from the DTO
                    // above, so that assignment must stay before this loop.
                    for (var i = 1; i <= MSeries.DetermineNumberOfMeasuringRounds(item.MeasuringSequence); i++)
                    {
                        foreach (var sensor in item.Sensors)
                        {
                            double? value;
                            mValueRowDto.GetValue(sensor.NameXmlStr(), i, out value);
                            // A null value read from the DTO row is stored as 0.0.
                            mValueRow.SetValue(i, sensor.Sensortyp, value.GetValueOrDefault());
                        }
                    }

                    item.MValues.Add(mValueRow);
                }
                // Failure is reported through ResultType. This branch only logs it and moves on,
                // so one failed series does not stop the rest.
                if (_mSeriesDataManager.Save(item, true, false, null).ResultType == ResultTypes.Success)
                {
                    _logger.Info($"Updated {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
                }
                else
                {
                    _logger.Error($"Update failed {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
                }
            }

            // add
            _logger.Info($"{_itemsToAdd.Count} to add");
            // A new series keeps the DTO's GlobalId, which later updates and removals use to find
            // it. Its level comes from DeviceMeasuringPointGlobalId, and its company and project
            // come from Init rather than from the DTO.
            foreach (var itemDto in _itemsToAdd)
            {
                var item = new MSeries();
                item.CompanyGlobalId = _companyGlobalId;
                item.CreateReplica = itemDto.CreateReplica;
                item.CreateTicks = itemDto.CreateTicks;
                item.Deleted = itemDto.Deleted;
                item.DeleteReplica = itemDto.DeleteReplica;
                item.DeletionDate = itemDto.DeletionDate;
                item.GlobalId = itemDto.GlobalId;
                item.UpdateReplica = itemDto.UpdateReplica;
                item.UpdateTicks = itemDto.UpdateTicks;
                item.Date = TimeZoneInfo.ConvertTimeFromUtc(itemDto.Date, _localZone);
                item.Depth = itemDto.Depth;
                item.Description = itemDto.Description;
                item.MLevelGlobalId = itemDto.DeviceMeasuringPointGlobalId;
                item.EndDate = TimeZoneInfo.ConvertTimeFromUtc(itemDto.EndDate, _localZone);
                item.EvaluationMethod = (EvaluationMethod)itemDto.EvaluationMethod;
                item.IsZeroMeasurement = itemDto.IsZeroMeasurement;
                item.MagneticDeclinationX = itemDto.MagneticDeclinationX;
                item.MagneticDeclinationY = itemDto.MagneticDeclinationY;
                item.MagneticDeclinationZ = itemDto.MagneticDeclinationZ;
                item.MeasuringSequence = (MPMessfolge)itemDto.MeasuringSequence;
                item.MinDepth = itemDto.MinDepth;
                item.Name = itemDto.Name;
                item.NumberMeasurementFilter = itemDto.NumberMeasurementFilter;
                item.Orientation = (Orientierung)itemDto.Orientation;
                item.ProjectGlobalId = _projectGlobalId;
                item.StateCurrentDepth = itemDto.StateCurrentDepth;
                item.StateCurrentMeasurementRound = itemDto.StateCurrentMeasurementRound;
                item.StateDepth = itemDto.StateDepth;
                item.StateMeasuringSequence = (MPMessfolge)itemDto.StateMeasuringSequence;
                item.StepLength = itemDto.StepLength;
                item.StepLengthMode = itemDto.StepLengthMode == StepLengthModeDto.Variable ? StepLengthMode.Variable : StepLengthMode.Fixed;
                item.TurnoverType = (MPUmschlagtyp)itemDto.TurnoverType;
                item.UseB0 = itemDto.UseB0;
                item.User = itemDto.User;
                item.Sensors = new Sensors();
                foreach (var sensorDto in itemDto.Sensors)
                {
                    item.Sensors.Add(new Sensor(sensorDto.Name)
                    {
                        CompassMode = (Sensor.SensorCompassMode)sensorDto.CompassMode,
                        ControlMeasurement1 = sensorDto.ControlMeasurement1,
                        ControlMeasurement2 = sensorDto.ControlMeasurement2,
                        EvaluationOffset = sensorDto.EvaluationOffset,
                        Factor = sensorDto.Factor,
                        Offset = sensorDto.Offset,
                        RealValue = sensorDto.RealValue,
                        RealValueE1N = sensorDto.RealValueE1N,
                        RealValueE2N = sensorDto.RealValueE2N,
                        RealValueE1V = sensorDto.RealValueE1V,
                        RealValueE2V = sensorDto.RealValueE2V,
                        StartingValue = sensorDto.StartingValue,
                        TempGradient = sensorDto.TempGradient,
                        UnitABH = (Sensor.SensorUnitABH)sensorDto.UnitABH,
                        UnitL = (Sensor.SensorUnitL)sensorDto.UnitL,
                        ZeroMeasurementEnd1 = sensorDto.ZeroMeasurementEnd1,
                        ZeroMeasurementEnd2 = sensorDto.ZeroMeasurementEnd2,
                        ZeroMeasurementStart1 = sensorDto.ZeroMeasurementStart1,
                        ZeroMeasurementStart2 = sensorDto.ZeroMeasurementStart2,
                        ZeroValue = sensorDto.ZeroValue,
                        ZeroValueCal = sensorDto.ZeroValueCal
                    });
                }

                item.MValues = new MValues();
                item.MValues.Clear();
                foreach (var mValueRowDto in itemDto.MValues)
                {
                    var mValueRow = new MValueRow(mValueRowDto.Depth);
                    // As in the update path, the rounds come from the sequence just copied from
                    // the DTO, and the sensors from the list built above.
                    for (var i = 1; i <= MSeries.DetermineNumberOfMeasuringRounds(item.MeasuringSequence); i++)
                    {
                        foreach (var sensor in item.Sensors)
                        {
                            double? value;
                            mValueRowDto.GetValue(sensor.NameXmlStr(), i, out value);
                            mValueRow.SetValue(i, sensor.Sensortyp, value.GetValueOrDefault());
                        }
                    }

                    item.MValues.Add(mValueRow);
                }
                // Created series are saved with the same arguments as updated ones; only the log
                // text differs.
                if (_mSeriesDataManager.Save(item, true, false, null).ResultType == ResultTypes.Success)
                {
                    _logger.Info($"Created {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
                }
                else
                {
                    _logger.Error($"Create failed {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
                }
            }

        }

        /// <summary>
        /// There is no await, so Save runs synchronously on the caller's thread and the returned
        /// task is already finished. An exception from Save is stored in the task rather than
        /// thrown at the call.
        /// </summary>
        public override async Task SaveAsync(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
            Save(ownReplicaId, ownKnowledge);
        }
    }
}
