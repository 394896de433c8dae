using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Serialization;
using System.Resources;

using Elberen.Licensing.Schemas;

namespace Elberen.Licensing.Providers
{
	/// <summary>
	/// A software license, either new and empty or loaded from an XML license file.
	/// </summary>
	public sealed class SoftwareLicense : SoftwareLicenseBase
	{
		/// <summary>
		/// A new, empty license
		/// </summary>
		public SoftwareLicense() : base()
		{
		}

		/// <summary>
		/// XML file which contains the licence data
		/// </summary>
		public SoftwareLicense(string filename) : base(filename)
		{
		}
	}
}
