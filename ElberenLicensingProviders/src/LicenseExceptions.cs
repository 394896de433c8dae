using System;
using System.ComponentModel;

namespace Elberen.Licensing.Providers
{
	/// <summary>
	/// Exception thrown when a license has expired
	/// </summary>
	public class LicenseExpiredException : LicenseException
	{
		/// <summary>
		/// Construct a license expired exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		/// <param name="innerException">The inner exception</param>
		public LicenseExpiredException (Type type, object instance, string message, Exception innerException) : base(type, instance, message, innerException)
		{
		}

		/// <summary>
		/// Construct a license expired exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		public LicenseExpiredException (Type type, object instance, string message) : base(type, instance, message)
		{
		}

		/// <summary>
		/// Construct a license expired exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		public LicenseExpiredException (Type type, object instance) : base(type, instance)
		{
		}

		/// <summary>
		/// Construct a license expired exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		public LicenseExpiredException (Type type) : base(type)
		{
		}
	}
	
	/// <summary>
	/// Exception thrown when a license is invalid
	/// </summary>
	public class LicenseInvalidException : LicenseException
	{
		/// <summary>
		/// Construct a license invalid exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		/// <param name="innerException">The inner exception</param>
		public LicenseInvalidException (Type type, object instance, string message, Exception innerException) : base(type, instance, message, innerException)
		{
		}

		/// <summary>
		/// Construct a license invalid exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		public LicenseInvalidException (Type type, object instance, string message) : base(type, instance, message)
		{
		}

		/// <summary>
		/// Construct a license invalid exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		public LicenseInvalidException (Type type, object instance) : base(type, instance)
		{
		}

		/// <summary>
		/// Construct a license invalid exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		public LicenseInvalidException (Type type) : base(type)
		{
		}
	}
	
	/// <summary>
	/// Exception thrown when no license can be found
	/// </summary>
	public class LicenseNotFoundException : LicenseException
	{
		/// <summary>
		/// Construct a license not found exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		/// <param name="innerException">The inner exception</param>
		public LicenseNotFoundException (Type type, object instance, string message, Exception innerException) : base(type, instance, message, innerException)
		{
		}

		/// <summary>
		/// Construct a license not found exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		/// <param name="message">The exception message</param>
		public LicenseNotFoundException (Type type, object instance, string message) : base(type, instance, message)
		{
		}

		/// <summary>
		/// Construct a license not found exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		/// <param name="instance">The component instance needing the license.</param>
		public LicenseNotFoundException (Type type, object instance) : base(type, instance)
		{
		}

		/// <summary>
		/// Construct a license not found exception
		/// </summary>
		/// <param name="type">The type of the component needing a license.</param>
		public LicenseNotFoundException (Type type) : base(type)
		{
		}
	}
}
