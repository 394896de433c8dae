/*
 * Checks how SoftwareLicenseProvider treats the licence file beside the test assembly, through
 * LicenseManager.Validate on an empty class marked with that provider. A missing file, an unsigned
 * licence and XML that is not a licence each fail with their own exception. Dispose removes the
 * file after each test. Parallel runs are switched off for the whole assembly because tests share
 * files beside it and process-wide state such as the licence context and environment variables.
 */
using System;
using System.ComponentModel;
using System.IO;
using Elberen.Licensing.Providers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DynIPUpdate.Tests
{
	[LicenseProvider(typeof(SoftwareLicenseProvider))]
	public class LicensedComponent
	{
	}

	public class LicensingTests : IDisposable
	{
		private readonly string _licenseFile = Path.Combine(Path.GetDirectoryName(typeof(LicensingTests).Assembly.Location), "DynIPUpdate.lic");

		public void Dispose()
		{
			File.Delete(_licenseFile);
		}

		/// <summary>
		/// Sets product, licensee and expiry but never signs the licence, so only the signature
		/// check can reject it.
		/// </summary>
		private SoftwareLicense NewLicense()
		{
			SoftwareLicense license = new SoftwareLicense();
			license.Product = "Dynamic IP Update";
			license.LicenseeName = "Test User";
			license.ValidUntil = new DateTime(2030, 1, 1);
			return license;
		}

		[Fact]
		public void NoLicenseFileIsNotFound()
		{
			Assert.Throws<LicenseNotFoundException>(() => LicenseManager.Validate(typeof(LicensedComponent), new LicensedComponent()));
		}

		[Fact]
		public void UnsignedLicenseFileIsInvalid()
		{
			NewLicense().WriteXml(_licenseFile);

			LicenseInvalidException ex = Assert.Throws<LicenseInvalidException>(() => LicenseManager.Validate(typeof(LicensedComponent), new LicensedComponent()));
			Assert.Contains("signature", ex.Message);
		}

		[Fact]
		public void FileThatIsNoLicenseIsInvalid()
		{
			File.WriteAllText(_licenseFile, "<NoLicense/>");

			LicenseInvalidException ex = Assert.Throws<LicenseInvalidException>(() => LicenseManager.Validate(typeof(LicensedComponent), new LicensedComponent()));
			Assert.Equal("The license file is invalid.", ex.Message);
		}
	}
}
