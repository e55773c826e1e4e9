/*
 * Void callback given the current depth and the measurement round.
 */
namespace BRADENO.ServiceLayer.Abstract;

public delegate void UpdateCurrentState(double currentDepth, int measurementRound);
