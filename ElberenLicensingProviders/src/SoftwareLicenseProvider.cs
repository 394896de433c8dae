using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Resources;

using Elberen.Licensing.Schemas;

namespace Elberen.Licensing.Providers
{
	/// <summary>
	/// A LicenseProvider implementation that locates and validates SoftwareLicense. 
	/// </summary>
	public class SoftwareLicenseProvider : LicenseProvider
	{
		private ResourceManager _resourceManager;
		
		/// <summary>
		/// Construct a software license provider, and Initialize the resource manager
		/// </summary>
		public SoftwareLicenseProvider() : base()
		{
			_resourceManager = new ResourceManager("Elberen.Licensing.Providers.Resource", typeof(SoftwareLicenseProvider).Assembly);
		}

		/// <summary>
		/// Create an empty license for types whose licensed usage will be in play during design of other components
		/// </summary>
		/// <param name="type">The type to generate the license for</param>
		/// <returns>A license which is empty</returns>
		virtual protected SoftwareLicense CreateEmptyLicense (Type type)
		{
			return new SoftwareLicense();
		}

		/// <summary>
		/// Locate and validate the license according to the UsageMode
		/// </summary>
		/// <param name="context">The License Context</param>
		/// <param name="type">The type to validate a license for</param>
		/// <param name="instance">An instance of the type to licence</param>
		/// <param name="allowExceptions">Whether to throw an exception if a valid license cannot be found</param>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) 
		{
			SoftwareLicense l = null;
			string statusMessage = null;
			int statusCode = 0;

			// At design time no file is read or validated, and the returned empty license has
			// status -1.
			if (context.UsageMode == LicenseUsageMode.Designtime)  // allow creation of an empty license 
			{                                                      // to enable design time components without a license file
				l = CreateEmptyLicense (type);
			} 
			else
			{
				try
				{
					AppSettingsReader configReader = new AppSettingsReader();
					// GetValue throws if the key is absent; the catch below reports that as 1010
					// (invalid), not as not found.
					string licFilename = (string) configReader.GetValue("License.Filename", typeof(string));
					
					// The path is relative to the directory of the licensed type's assembly, not
					// to the working directory.
					string filename = Path.GetDirectoryName(type.Assembly.Location) + @"\" + licFilename;
					FileInfo fileInfo = new FileInfo(filename);
	
					if (fileInfo.Exists)
					{
						l = new SoftwareLicense(filename); // create license from license file

						bool isValid = l.Validate(type);                // check license and signature
						if (!isValid)
						{
							statusMessage = l.StatusMessage;
							statusCode = l.Status;

							// The license is disposed and nulled, but its code and message are
							// copied first so the exception below can still report why validation
							// failed.
							l.Dispose();
							l = null;
						}
					}
					else
					{
						statusMessage = _resourceManager.GetString("MSG_LICENSE_NOT_FOUND");
						statusCode = 1000;
					}
				}
				catch (Exception)
				{
					if (l != null)
					{
						l.Dispose();
						l = null;
					}

					statusCode = 1010;
					statusMessage = _resourceManager.GetString("MSG_LICENSE_INVALID");
				}
			}
			
			// When allowExceptions is false, a failed check just returns null and the status is
			// discarded.
			if (allowExceptions && l == null)
			{
				switch (statusCode)
				{
					case 1000:
						throw new LicenseNotFoundException (type, instance, statusMessage);
					
					case 1001:
						throw new LicenseExpiredException (type, instance, statusMessage);
					
					default:
						// Codes above 1001, such as 1003 and 1010, count as invalid; 100
						// (component not listed) falls through to a plain LicenseException.
						if (statusCode > 1001)
						{
							throw new LicenseInvalidException (type, instance, statusMessage);
						}
						else
						{
							if (statusMessage == null)
							{
								throw new LicenseException(type);
							}
							else
							{
								throw new LicenseException (type, instance, statusMessage);
							}
						}
				}
			}
			
			return l;
		}
	}
}
