/*
 * Returns arrays of components of type T for an execution session id, optionally passing a
 * reference-type argument along.
 */
namespace Ellavan.ALE.Services.API.Remoting
{
	public interface IComponentProvider
	{
		#region Public Methods and Operators

		T[] GetComponents<T>(int executionSessionId);

		T[] GetComponents<T, TArg>(int executionSessionId, TArg data) where TArg : class;

		#endregion
	}
}
