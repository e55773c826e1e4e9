/*
 * Asynchronous callback given depth and measurement round, completing with a bool.
 */
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Concrete;

public delegate Task<bool> SaveMValues(double currentDepth, int measurementRound);
