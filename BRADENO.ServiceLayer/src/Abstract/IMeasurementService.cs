/*
 * Declares the probe measurement workflow: set up from a series, orientation and calibration
 * diameter, then step forward and back, save, cancel, restart and close. Progress reaches the
 * caller through assignable callbacks for displayed values, depth and round, table position, motor
 * position and status, and navigating back. A motor region adds zeroing, velocity, stopping,
 * continuous measurement and status handling. It extends IDisposable, so whoever owns an instance
 * must dispose it.
 */
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.ServiceLayer.Concrete;
using SELDANOR.Drivers;
using System;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Abstract;

public interface IMeasurementService : IDisposable
{
    bool ProbeMeasuring { get; }

    DisplayValue CallbackDisplayValue { get; set; }
    UpdateCurrentState CallbackUpdateCurrentState { get; set; }
    GotoCurrent CallbackTableGotoCurrentDepth { get; set; }
	DisplayMotorPositionAndStatus CallbackDisplayMotorPositionAndStatus { get; set; }
    GoBackEditSeries CallbackNavigateBack { get; set; }

    DataTurn LaserCaliberDataTurn { get; set; }

    MotorState MotorState { get; set; }

    Task<Result> SetupMeasurementAsync(MSeries ms, Orientierung orientation, double kal4CalibrationDiameter);

    bool RestartMeasurement();

    Task<bool> CancelMeasurementAsync();

    bool CloseMeasurement();

    Task<bool> NextAsync();

    Task<bool> PreviousAsync();

    Task SaveAsync();

    Task<bool> SaveDirectlyAsync(Configuration configuration);

    /// <summary>
    /// The asynchronous and synchronous variants take identical arguments, including the currently
    /// selected series.
    /// </summary>
    Task<MSeries> CreateMSeriesForNewMeasurementAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Orientierung mLevelOrientation, MSeries selectedMSeries);

    MSeries CreateMSeriesForNewMeasurement(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Orientierung mLevelOrientation, MSeries selectedMSeries);

	/// <summary>
	/// Returns void rather than a Task, so callers get nothing to await and no outcome to check.
	/// </summary>
	void CalibrateT4ProbeAsync();

    #region Motor

    Task<bool> MotorSetZeroAsync();

    bool MotorSetVelocity(double velocity);

    bool MotorStop();

	void CancelContinuousMotorMeasurement();

	void HandleContinuousMotorMeasurement();

	/// <summary>
	/// Takes a StatusFlag from the Abstract namespace, such as MotorWind or ErrorStopHighCurrent.
	/// </summary>
	void MotorStatusProcess(StatusFlag motorStatus);

    #endregion Motor
}
