using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;
using System.Reflection;
using System.ComponentModel;

using Elberen.Licensing.Schemas;


namespace Elberen.Licensing.Providers
{
	/// <summary>
	/// Enhanced StringWriter which can return the correct Encoding of the text
	/// (set in the constructor)
	/// </summary>
	public class StringWriterWithEncoding : System.IO.StringWriter
	{
		/// <summary>
		/// Encoding reported to writers such as XmlWriter, which use it for the XML declaration;
		/// UTF-8 unless a constructor supplies another.
		/// </summary>
		private Encoding _encoding = Encoding.UTF8;
		
		#region Constructors

		/// <summary>
		/// Construct a StringWriterWithEncoding with an encoding of <see cref="System.Text.Encoding.UTF8"/>
		/// </summary>
		/// <param name="sb"><see cref="System.Text.StringBuilder"/> to write to</param>
		/// <param name="formatProvider">An object that controls formatting.</param>
		public StringWriterWithEncoding(StringBuilder sb, IFormatProvider formatProvider) : base(sb, formatProvider)
		{
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding with an encoding of <see cref="System.Text.Encoding.UTF8"/>
		/// </summary>
		/// <param name="sb"><see cref="System.Text.StringBuilder"/> to write to</param>
		public StringWriterWithEncoding(StringBuilder sb) : base(sb)
		{
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding with an encoding of <see cref="System.Text.Encoding.UTF8"/>
		/// </summary>
		/// <param name="formatProvider">An object that controls formatting.</param>
		public StringWriterWithEncoding(IFormatProvider formatProvider) : base(formatProvider)
		{
		}

		public StringWriterWithEncoding() : base()
		{
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding
		/// </summary>
		/// <param name="sb">The underlying <see cref="System.Text.StringBuilder" /> .</param>
		/// <param name="formatProvider">An object that controls formatting.</param>
		/// <param name="encoding">The Encoding in which the <see cref="StringBuilder" /> will be written.</param>
		public StringWriterWithEncoding(StringBuilder sb, IFormatProvider formatProvider, Encoding encoding) : base(sb, formatProvider)
		{
			// The encoding is stored as given; a null here makes the Encoding property return
			// null.
			_encoding = encoding;
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding
		/// </summary>
		/// <param name="sb">The underlying <see cref="System.Text.StringBuilder" />.</param>
		/// <param name="encoding">The Encoding in which the <see cref="StringBuilder" /> will be written.</param>
		public StringWriterWithEncoding(StringBuilder sb, Encoding encoding) : base(sb)
		{
			_encoding = encoding;
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding
		/// </summary>
		/// <param name="formatProvider">An object that controls formatting.</param>
		/// <param name="encoding">The Encoding in which the <see cref="StringBuilder" /> will be written.</param>
		public StringWriterWithEncoding(IFormatProvider formatProvider, Encoding encoding) : base(formatProvider)
		{
			_encoding = encoding;
		}

		/// <summary>
		/// Construct a StringWriterWithEncoding
		/// </summary>
		/// <param name="encoding">The Encoding in which the <see cref="StringBuilder" /> will be written.</param>
		public StringWriterWithEncoding(Encoding encoding) : base()
		{
			_encoding = encoding;
		}

		#endregion
		
		/// <summary>
		/// Encoding in which the output is written (<see cref="System.Text.UTF8Encoding" /> by default).
		/// </summary>
		public override System.Text.Encoding Encoding
		{
			get
			{
				// A plain StringWriter reports UTF-16, so serialising through it would declare
				// encoding="utf-16" even though the text is then handled as UTF-8.
				return _encoding;
			}
		}
}

	/// <summary>
	/// Base class for a Software License
	/// </summary>
	public class SoftwareLicenseBase : License
	{
		///<summary>Serializable class which defines the license file</summary>
		protected LicenseFileData _licenseFileData;

		private ResourceManager	_resourceManager;
		
		///<summary>Saved File?</summary>
		protected bool _isSaved = false;
			
		///<summary>Filename if loaded from or saved as a file</summary>
		protected string _filename		= String.Empty;
		private bool _isExpired = false;
		private int _status = -1;
		private string _statusMessage = String.Empty;

		/// <summary>
		/// New, empty license
		/// </summary>
		protected SoftwareLicenseBase()
		{
			// Messages come from the Resource table in the assembly that holds SoftwareLicense; a
			// missing key yields null rather than an exception.
			_resourceManager = new ResourceManager("Elberen.Licensing.Providers.Resource", typeof(SoftwareLicense).Assembly);

			_licenseFileData = new LicenseFileData();
			LicenseData license = new LicenseData();
			// Issue date is local time, the same clock Validate compares ValidUntil against.
			license.IssueDate = System.DateTime.Now;
			license.IssuerID = "0";
			license.LicenseCount = 1;
			license.LicenseID = Guid.NewGuid().ToString();
			license.UpgradeUntilSpecified = false;
			// With ValidUntilSpecified false the license never expires, because Validate skips the
			// date check.
			license.ValidUntilSpecified = false;
			_licenseFileData.License = license;
			
			// ResetStatus runs after the data is built, so a new license starts unsaved with
			// status -1 and no filename.
			ResetStatus();
		}

		/// <summary>
		/// Load a license from a file
		/// </summary>
		public SoftwareLicenseBase(string filename)
		{
			_resourceManager = new ResourceManager("Elberen.Licensing.Providers.Resource", typeof(SoftwareLicense).Assembly);
			// ResetStatus has to run before ReadXml, because ReadXml sets _filename and _isSaved,
			// and a later reset would clear them and stop GetXmlDocument from reading the signed
			// file.
			ResetStatus();
			ReadXml(filename);
		}

		/// <summary>
		/// Reset all status variables to defaults
		/// </summary>
		protected void ResetStatus()
		{
			_isSaved = false;
			_filename = String.Empty;
			_isExpired = false;
			_status = -1;
			// Status -1 means Validate has not run yet; it is not one of the codes Validate sets.
			_statusMessage = _resourceManager.GetString("MSG_LICENSE_NOT_VALIDATED");
		}

		/// <summary>
		/// Check signature attached to the XML.
		/// If not signed, we return false, meaning the signature is tampered and so the license is considered tampered.
		/// </summary>
		/// <returns>Is the signature valid ?</returns>
		public bool ValidateSignature()
		{
			// For a loaded license this rereads the file on disk, so the signature is checked over
			// the exact signed bytes and not over a fresh serialisation that could differ from
			// what was signed.
			XmlDocument xmlDoc = GetXmlDocument();

			// build the RSA key
			CspParameters cspParams = new CspParameters();
			// The machine key store is used so the provider also works under accounts that have no
			// user profile.
			cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
			RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);
			RSAParameters rsaParams = new RSAParameters();
			// Only the public modulus and exponent are imported, so this provider can verify
			// signatures but cannot create them.
			rsaParams.Modulus = System.Convert.FromBase64String("vfn4xR7QgAurwNzHWSRanFpzWQiZsmJGFxZr3lWkFIZk/6AHitMSneI50SMnXls79M6hb4r0UTIksfrFBzEJ/SUfIRmtQJYOdCJ99c9RbtN6Nbm2EulmM3NAyW5+TjOvORcjg76h3IT0Y1qEMIZSe2SZ+ClHB+IzqM3rvjyBA0M=");
			rsaParams.Exponent = System.Convert.FromBase64String("AQAB");
			rsaProvider.ImportParameters(rsaParams);

			SignedXml signedXml = new SignedXml(xmlDoc);
			try
			{
				// Only the first xmldsig Signature element is used. With none, the indexer returns
				// null and LoadXml throws, and the catch below turns that into false.
				XmlNode nodeSignature = xmlDoc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
				signedXml.LoadXml((XmlElement) nodeSignature);
			}
			catch
			{
				return false;
			}

			// verify the signature with the public key
			return signedXml.CheckSignature(rsaProvider);
		}

		/// <summary>
		/// Validate the license (inc. signature)
		/// </summary>
		/// <param name="typeFullName">The full name of the type being licensed</param>
		public bool Validate(string typeFullName)
		{
			bool m_Result = false;
			try 
			{
				// The checks run in a fixed order: signature, then expiry, then component list. A
				// tampered file is therefore reported as invalid (1003) even if it has also
				// expired.
				if (ValidateSignature())                                                              // validate the delivered license
				{
					// The comparison is inclusive and uses local time. A ValidUntil of exactly now
					// still passes.
					if (!_licenseFileData.License.ValidUntilSpecified || _licenseFileData.License.ValidUntil >= DateTime.Now)         // date validation - still good?
					{
						bool m_Found = false;

						// If Components is null, this throws, and the catch below reports status
						// 1010.
						foreach (ComponentData m_Component in _licenseFileData.License.Components)
						{
							// The match is exact and case sensitive against the type's full name,
							// which includes the namespace.
							if (m_Component.Classname == typeFullName)
							{
								m_Found = true;
								break;
							}
						}

						if (m_Found)
						{
							_statusMessage = _resourceManager.GetString("MSG_LICENSE_VALID");
							// Status codes: 0 valid, 100 component not listed, 1001 expired, 1003
							// bad signature, 1010 exception. SoftwareLicenseProvider maps 1001 and
							// anything above it to specific exception types.
							_status = 0;
							m_Result = true;
						}
						else
						{
							// The type name is prefixed so the message says which component was
							// missing.
							_statusMessage = typeFullName + " " + _resourceManager.GetString("MSG_LICENSE_COMPONENT_NOT_IN_LIST");
							_status = 100;
						}
					}
					else
					{
						_isExpired = true;
						_statusMessage = _resourceManager.GetString("MSG_LICENSE_EXPIRED");
						_status = 1001;
					}
				}
				else
				{
					_statusMessage = _resourceManager.GetString("MSG_LICENSE_SIGNATURE_INVALID");
					_status = 1003;
				}
			}
			catch (Exception)
			{
				_status = 1010;
				_statusMessage = _resourceManager.GetString("MSG_LICENSE_INVALID");
			}
			return m_Result;
		}

		/// <summary>
		/// Validate the license (inc. signature)
		/// </summary>
		/// <param name="type">The type of the component being licensed</param>
		public bool Validate(Type type)
		{
			return Validate(type.FullName);
		}

		/// <summary>
		/// Get the XML of the contained license (and signature)
		/// </summary>
		/// <returns>An XML string containing the license</returns>
		public string GetXml()
		{
			return this.GetXmlDocument().OuterXml;
		}

		/// <summary>
		/// Get an XML document from the saved file (if the file has been saved) or
		/// serialise out and load it
		/// </summary>
		/// <returns>An XmlDocument with the license</returns>
		public XmlDocument GetXmlDocument()
		{
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver stops external DTDs and entities from being fetched while the
			// license is loaded.
			xmlDoc.XmlResolver = null;
			if (_isSaved)
			{
				// After a load, the document always comes from the file, so changes made through
				// the property setters are not seen by ValidateSignature or GetXml.
				xmlDoc.Load(_filename);
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				// UTF-8 is used so the serialised declaration matches what LoadXml gets, instead
				// of the UTF-16 a plain StringWriter reports.
				StringWriterWithEncoding sw = new StringWriterWithEncoding(sb, System.Text.Encoding.UTF8);
				this.WriteXml(sw);
				sw.Close();
				xmlDoc.LoadXml(sb.ToString());
			}

			return xmlDoc;
		}

		/// <summary>
		/// Load the serialised XML from a file
		/// </summary>
		/// <param name="filename">The XML file containing the serialised license file data</param>
		public void ReadXml(string filename)
		{
			try 
			{
				// If the file is missing or the XML does not fit LicenseFileData, the exception
				// propagates and _isSaved stays false.
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
				this.ReadXml(fs);
				fs.Close();
				_filename = filename;
				// These are set only after deserialisation succeeds, because the ReadXml(Stream)
				// call resets them.
				_isSaved = true;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Read the serialised license file data from an XmlReader reader
		/// </summary>
		/// <param name="reader">The License file to read</param>
		public void ReadXml(XmlReader reader)
		{
			// Each ReadXml overload resets the status first, so a result from an earlier Validate
			// never carries over to newly read data.
			ResetStatus();
			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			_licenseFileData = (LicenseFileData) serialiser.Deserialize(reader);
		}

		/// <summary>
		/// Read the serialised license file data from a TextReader reader
		/// </summary>
		/// <param name="reader">The License file to read</param>
		public void ReadXml(TextReader reader)
		{
			ResetStatus();
			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			_licenseFileData = (LicenseFileData) serialiser.Deserialize(reader);
		}

		/// <summary>
		/// Read the serialised license file data from a Stream
		/// </summary>
		/// <param name="stream">The Stream containing the License file to read</param>
		public void ReadXml(Stream stream)
		{
			ResetStatus();
			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			_licenseFileData = (LicenseFileData) serialiser.Deserialize(stream);
		}

		/// <summary>
		/// Write the serialised license file data to a file
		/// </summary>
		/// <param name="fileName">The XML file containing the serialised license file data</param>
		public void WriteXml(string fileName)
		{
			try
			{
				// FileMode.Create truncates any existing file. This does not set _isSaved, so
				// GetXmlDocument keeps serialising from memory.
				FileStream fs = new FileStream(fileName, FileMode.Create);
				this.WriteXml(fs);
				fs.Close();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Serialise the license data to an XmlWriter
		/// </summary>
		/// <param name="writer">The XmlWriter to write the serialised license to</param>
		public void WriteXml(XmlWriter writer)
		{
			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			serialiser.Serialize(writer, _licenseFileData);
		}

		/// <summary>
		/// Serialise the license data to a TextWriter
		/// </summary>
		/// <param name="writer">The TextWriter to write the serialised license to</param>
		public void WriteXml(TextWriter writer)
		{
			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			serialiser.Serialize(writer, _licenseFileData);
		}

		/// <summary>
		/// Serialise the license data to a Stream
		/// </summary>
		/// <param name="stream">The Stream to write the serialised license to</param>
		public void WriteXml(Stream stream)
		{

			XmlSerializer serialiser = new XmlSerializer(typeof(LicenseFileData));
			serialiser.Serialize(stream, _licenseFileData);
		}
		
		/// <summary>
		/// Call the virtual Dispose function to clean up our references
		/// </summary>
		public override void Dispose()
		{
			//call the virtual Dispose function to clean up our references
			this.Dispose(true);
			// This passes the bool true rather than this, so finalisation of this object is not
			// suppressed.
			GC.SuppressFinalize(true);
		}
		
		/// <summary>
		/// Dispose of the SoftwareLicenseBase class, releasing the associated license file data
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) 
			{
				if (_licenseFileData != null)
				{
					// After Dispose, every property and Validate dereference null data and throw.
					_licenseFileData = null;
				}
				
				if (_resourceManager != null)
				{
					_resourceManager = null;
				}
			}
		}

		#region Properties

		/// <summary>
		/// The complete license key in XML format
		/// </summary>
		public override string LicenseKey
		{
			get
			{
				// Each read serialises the license again or rereads the file, so the result is not
				// cached.
				return GetXml();
			}
		}

		/// <summary>
		/// Get or set the localised product name
		/// </summary>
		public string Product
		{
			get
			{
				return _licenseFileData.License.Product;
			}
			set
			{
				_licenseFileData.License.Product = value;
			}
		}
		
		/// <summary>
		/// Get or set the product version
		/// </summary>
		public string Version
		{
			get
			{
				return _licenseFileData.License.ProductVersion;
			}
			set
			{
				_licenseFileData.License.ProductVersion = value;
			}
		}

		/// <summary>
		/// Get the license ID
		/// </summary>
		public string LicenseId
		{
			get
			{
				return _licenseFileData.License.LicenseID;
			}
		}

		/// <summary>
		/// Get or set the license type
		/// </summary>
		public string LicenseType
		{
			get
			{
				return _licenseFileData.License.LicenseType;
			}
			set
			{
				_licenseFileData.License.LicenseType = value;
			}
		}

		/// <summary>
		/// Get or set the number of seats this license is for 
		/// </summary>
		public int Count
		{
			get
			{
				return _licenseFileData.License.LicenseCount;
			}
			set
			{
				_licenseFileData.License.LicenseCount = value;
			}
		}

		/// <summary>
		/// Get or set the license holder
		/// </summary>
		public string LicenseeName
		{
			get
			{
				return _licenseFileData.License.LicenseeName;
			}
			set
			{
				_licenseFileData.License.LicenseeName = value;
			}
		}

		/// <summary>
		/// Get or set the licensee's address
		/// </summary>
		public string LicenseeAddress
		{
			get
			{
				return _licenseFileData.License.LicenseeAddress;
			}
			set
			{
				_licenseFileData.License.LicenseeAddress = value;
			}
		}

		/// <summary>
		/// Get or set the licensee's city
		/// </summary>
		public string LicenseeCity
		{
			get
			{
				return _licenseFileData.License.LicenseeCity;
			}
			set
			{
				_licenseFileData.License.LicenseeCity = value;
			}
		}

		/// <summary>
		/// Get or set the licensee's zip
		/// </summary>
		public string LicenseeZip
		{
			get
			{
				return _licenseFileData.License.LicenseeZip;
			}
			set
			{
				_licenseFileData.License.LicenseeZip = value;
			}
		}

		/// <summary>
		/// Get or set the licensee's country
		/// </summary>
		public string LicenseeCountry
		{
			get
			{
				return _licenseFileData.License.LicenseeCountry;
			}
			set
			{
				_licenseFileData.License.LicenseeCountry = value;
			}
		}

		/// <summary>
		/// Get or set the licensee's email address
		/// </summary>
		public string LicenseeEmail
		{
			get
			{
				return _licenseFileData.License.LicenseeEmail;
			}
			set
			{
				_licenseFileData.License.LicenseeEmail = value;
			}
		}

		/// <summary>
		/// Get or set the license issuer (produced by)
		/// </summary>
		public string IssueName
		{
			get
			{
				return _licenseFileData.License.IssuerName;
			}
			set
			{
				_licenseFileData.License.IssuerName = value;
			}
		}

		/// <summary>
		/// Get or set the Issuer ID
		/// </summary>
		public string IssueID
		{
			get
			{
				return _licenseFileData.License.IssuerID;
			}
			set
			{
				_licenseFileData.License.IssuerID = value;
			}
		}

		/// <summary>
		/// Get or set the date the license was issued
		/// </summary>
		public DateTime IssueDate
		{
			get
			{
				return _licenseFileData.License.IssueDate;
			}
			set
			{
				_licenseFileData.License.IssueDate = value;
			}
		}

		/// <summary>
		/// Is there an upgradeUntil?
		/// </summary>
		public bool UpgradeUntilSpecified
		{
			get
			{
				return _licenseFileData.License.UpgradeUntilSpecified;
			}
			set
			{
				_licenseFileData.License.UpgradeUntilSpecified = value;
			}
		}

		/// <summary>
		/// Get or set the date until which this license is valid for upgrade
		/// </summary>
		public DateTime UpgradeUntil
		{
			get
			{
				return _licenseFileData.License.UpgradeUntil;
			}
			set
			{
				_licenseFileData.License.UpgradeUntil = value;
				// Assigning a date also marks it as specified, so it gets serialised and honoured.
				_licenseFileData.License.UpgradeUntilSpecified = true;
			}
		}

		/// <summary>
		/// Is there a validUntil?
		/// </summary>
		public bool ValidUntilSpecified
		{
			get
			{
				return _licenseFileData.License.ValidUntilSpecified;
			}
			set
			{
				_licenseFileData.License.ValidUntilSpecified = value;
			}
		}

		/// <summary>
		/// Get or set the date until which this license is valid
		/// </summary>
		public DateTime ValidUntil
		{
			get
			{
				return _licenseFileData.License.ValidUntil;
			}
			set
			{
				_licenseFileData.License.ValidUntil = value;
				// Assigning a date turns on expiry checking in Validate.
				_licenseFileData.License.ValidUntilSpecified = true;
			}
		}

		/// <summary>
		/// Get the components that this license is valid for
		/// </summary>
		public ComponentData[] Components
		{
			get
			{
				return _licenseFileData.License.Components;
			}
		}

		/// <summary>
		/// Get the status of the last license validation
		/// </summary>
		public int Status
		{
			get
			{
				return _status;
			}
		}

		/// <summary>
		/// Get the status message of the last license validation
		/// </summary>
		public string StatusMessage
		{
			get
			{
				return _statusMessage;
			}
		}

		/// <summary>
		/// Is this license expired?
		/// </summary>
		public bool IsExpired
		{
			get
			{
				return _isExpired;
			}
		}
		#endregion
	}
}
