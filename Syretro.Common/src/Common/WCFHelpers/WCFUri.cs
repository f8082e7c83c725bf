/*
 * Builds named-pipe addresses for local WCF services by joining scheme, host, a static segment, a
 * user segment, a service name, a suffix and an endpoint tail with "/". WCFUriBase holds these
 * parts and assembles full or relative forms, with or without the endpoint tail. WCFUri fixes the
 * host and static segment, and its factory methods fill in the user and service segments.
 */
using System;
using Syretro.Common.Cryptography;
using Syretro.Common.WCFServiceInterfaces;
namespace Syretro.Common.WCFHelpers
{
	public abstract class WCFUriBase
	{
		public const string delimiter = "/";
		public const string NullSuffix = "static";
		private string _userName;
		/// <summary>
		/// UserName, ServiceAddr and Suffix start as null; a null UserName or ServiceAddr becomes
		/// an empty segment when concatenated, while a null Suffix is replaced by NullSuffix.
		/// </summary>
		private string _suffix;
		private string _serviceAddr;
		private string scheme = Uri.UriSchemeNetPipe; //net.pipe scheme 
		private string endpointAddr = WCFServicesConstants.OperationContractNamespace; // operation contract namespace in our case
		//--protected //////////////////////////////////////////////																				   
		protected WCFUriBase() { }

		//--public //////////////////////////////////////////////					
		public virtual string UriScheme
		{
			get { return scheme; }
			set { scheme = value; }
		}
		public abstract string Domain
		{
			get;
			set;
		}

		public abstract string BaseUriStaticPart
		{
			get;
			set;
		}

		public virtual string BaseUriPart
		{
			get
			{
				return UriScheme + Uri.SchemeDelimiter + Domain + delimiter + BaseUriStaticPart;
			}
		}
		public virtual string EndpointAddr
		{ get { return endpointAddr; } set { endpointAddr = value; } }
		public virtual string UserName
		{ get { return _userName; } set { _userName = value; } }
		public virtual string Suffix
		{ get { return _suffix; } set { _suffix = value; } }
		public virtual string ServiceAddr
		{ get { return _serviceAddr; } set { _serviceAddr = value; } }
		public string FullAddress
		{
			get
			{
				// Example: GetLoggingServiceUri() gives the base, then "/SYSTEM/logging/static/",
				// then the operation contract namespace.
				return BaseUriPart + delimiter + UserName + delimiter + ServiceAddr + delimiter + (Suffix ?? NullSuffix) + delimiter + EndpointAddr;				
			}
		}
		public string FullParentAddress
		{
			get
			{
				// Same as FullAddress but stops at the trailing delimiter and leaves out
				// EndpointAddr.
				return BaseUriPart + delimiter + UserName + delimiter + ServiceAddr + delimiter + (Suffix ?? NullSuffix) + delimiter;						
			}
		}
		public string RelativeAddress
		{
			get
			{
				return UserName + delimiter + ServiceAddr + delimiter + (Suffix ?? NullSuffix) + delimiter + EndpointAddr;				
			}
		}
		public string RelativeParentAddress
		{
			get
			{
				return UserName + delimiter + ServiceAddr + delimiter + (Suffix ?? NullSuffix) + delimiter;						
			}
		}
	}
	public class WCFUri : WCFUriBase
	{
		/// <summary>
		/// Computed once through HashesEvaluator from Environment.UserName, the first time the type
		/// is used; assigning AppUserName changes only URIs built afterwards.
		/// </summary>
		private static string _appUserName = HashesEvaluator.GetMD5HashString(Environment.UserName);
		public static string AppUserName { get { return _appUserName; } set { _appUserName = value; } }
		private static string _systemUserName = "SYSTEM";
		public static string SystemUserName { get { return _systemUserName; } set { _systemUserName = value; } }

		public WCFUri() { }
		public override string Domain 
		{
			get { return "localhost"; }
			// The domain is fixed to the local machine; setting it always throws.
			set { throw new NotSupportedException(); }
		}
		public override string BaseUriStaticPart
		{
			get { return "WCF";	}
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// A null suffix gives a "static" segment in every composed address.
		/// </summary>
		public static WCFUri GetSingleInstanceServiceUri(string suffix)
		{
			var singleInstanceUri = new WCFUri();
			singleInstanceUri.UserName = AppUserName;
			// Formats to "singletonWCF".
			singleInstanceUri.ServiceAddr = string.Format("singleton{0}", "WCF");			
			singleInstanceUri.Suffix = suffix;
			return singleInstanceUri;
		}
		/// <summary>
		/// None of the system service factories set Suffix, so their addresses use "static".
		/// </summary>
		public static WCFUri GetLoggingServiceUri()
		{
			var uri = new WCFUri();
			uri.UserName = SystemUserName;
			uri.ServiceAddr = "logging";
			return uri;
		}
		public static WCFUri GetUpdateServiceUri()
		{
			var uri = new WCFUri();
			uri.UserName = SystemUserName;
			uri.ServiceAddr = "update";
			return uri;
		}
		public static WCFUri GetLifetimeServiceUri()
		{
			var uri = new WCFUri();
			uri.UserName = SystemUserName;
			uri.ServiceAddr = "lifetime";
			return uri;
		}
		public static WCFUri GetFileServiceUri()
		{
			var uri = new WCFUri();
			uri.UserName = SystemUserName;
			uri.ServiceAddr = "files";
			return uri;
		}
	}
}
