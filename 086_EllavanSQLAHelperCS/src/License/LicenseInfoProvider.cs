/*
 * Reads the SQLA license from the config server's licenses node once, in the constructor, and
 * answers most license questions from that cached info through LicenseUtils. Compliance is the
 * exception: it re-reads the licenses node on each get. A nested fixed provider offers a freeware,
 * non-expiring license without touching the config server.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.SQLA.Helper.CS.Helpers;

namespace Ellavan.SQLA.Helper.CS.License {
	public class LicenseInfoProvider : ILicenseInfoProvider {
		private readonly ILicenseInfo licenseInfo;
		private readonly string licensesNodePath = Constants.LicensesNodePath;
		private readonly string licenseUsagePath = Constants.LicenseUsagePath;

		public LicenseInfoProvider() {
			using (IACNode licenseNode = AuditCore.ConfigServerFactory.GetInstance().RetrieveByPath(licensesNodePath)) {
				licenseInfo = LicenseUtils.GetLicenseInfo(licenseNode, "SQLA");
			}
		}

		/// <summary>
		/// When LicenseUtils gives no day count, this yields long.MaxValue, the interface's value
		/// for a license without a time limit.
		/// </summary>
		public long DaysLeft => LicenseUtils.DaysLeft(licenseInfo)?.Days ?? long.MaxValue;

		public bool IsEvaluation => LicenseUtils.IsEvaluation(licenseInfo);

		public bool IsExpired => LicenseUtils.IsExpired(licenseInfo);

		public bool IsOutOfCompliance {
			get {
				using (IACNode licensesNode = AuditCore.ConfigServerFactory.GetInstance().RetrieveByPath(licensesNodePath)) {
					return LicenseUtils.IsOutOfCompliance(licensesNode);
				}
			}
		}

		public bool IsFreeware => LicenseUtils.IsFreeware(licenseInfo);

		public bool IsUnavailable => LicenseUtils.IsUnavailable(licenseInfo);

		public string Type => licenseInfo.Type;

		/// <summary>
		/// Returns the nested provider: freeware, type "SQLT", never expired, unlimited days.
		/// </summary>
		public static ILicenseInfoProvider GetTestLicense() {
			return new TestLicenseProvider();
		}

		private sealed class TestLicenseProvider : ILicenseInfoProvider {
			public long DaysLeft => long.MaxValue;
			public bool IsEvaluation => false;
			public bool IsExpired => false;
			public bool IsFreeware => true;
			public bool IsOutOfCompliance => false;
			public bool IsUnavailable => false;
			public string Type => "SQLT";
		}
	}
}
