#region

using System;
using System.Diagnostics;

using Ellavan.AuditCore;

#endregion

namespace Ellavan.SQLA.Helper.CS.Helpers {
	public static class CoreHelper {
		#region Public methods

		/// <summary>
		///     Method checks if used audit core node is unavailable now.
		/// </summary>
		/// <param name="ex">
		///     Exception, that occured.
		/// </param>
		/// <returns>
		///     True, if error code is -2147219963 or -2147220221, othrewise false.
		/// </returns>
		public static bool IsCoreServiceUnavailableError(Exception ex) {
			// Only Hrx exceptions carry a core error code; anything else is treated as not being
			// unavailability.
			if (ex is Hrx hrx) {
				return hrx.ErrorCode == -2147219963 || hrx.ErrorCode == -2147220221;
			}
			return false;
		}

		/// <summary>
		///     Method returns AuditCore error message by error code.
		/// </summary>
		/// <param name="errorCode">Audit core error code.</param>
		/// <returns>Audit core error message.</returns>
		public static string GetCoreErrorMessage(int errorCode) {
			return new Hrx(errorCode).ToString();
		}

		/// <summary>
		///     Method returns false if given node has at least one child or has non empty attributes dictionary, otherwise true.
		/// </summary>
		/// <param name="node">IACNode to parse.</param>
		/// <returns>True if node is empty, otherwise false.</returns>
		public static bool IsEmpty(this IACNode node) {
			// A null node is a caller error and throws rather than counting as empty.
			Debug.WriteLineIf(node == null, "Trying to get empty flag from null node");
			return node != null
				? node.ChildCount == 0 && node.AttributesDict.Count < 1
				: throw new ArgumentNullException("node");
		}

		#endregion
	}
}
