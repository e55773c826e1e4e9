/*
 * Hides the source of the current time behind Now, returning a DateTime.
 */
namespace SELDANOR.SerialCommunication
{
	public interface ITimeProvider
	{
		#region Public Methods

		System.DateTime Now();

		#endregion
	}
}
