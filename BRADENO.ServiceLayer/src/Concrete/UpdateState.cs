/*
 * Same signature as UpdateCurrentState, but C# does not convert between distinct delegate types.
 */
namespace BRADENO.ServiceLayer.Concrete;

public delegate void UpdateState(double currentDepth, int measurementRound);
