using System;
using System.Reflection;

using System.Globalization;

namespace EvteFen.ProductInfo
{
	/// <summary>
	/// This class holds the information extracted from the assembly attributes of various Ralsaro-ZenritroControls
	/// assemblies.
	/// </summary>
	internal class AssemblyDetails
	{
		#region Constants
		public const string _ProductName_ = "AirFASE";
		public const string _ModuleName_ = "AirFASE";
		public const string _CompanyName_ = "Ralsaro - Zenritro Controls";
		public const string _Copyright_ = "Copyright © 2003-2016 Ralsaro - Zenritro Controls. All rights reserved";
		public const string _Trademark_ = "";
		public const string _Version_ = "2.4.0.2";
		public const string _FileVersion_ = "2.4.0.2";
		public const string _ProductRegistryKey_ = @"SOFTWARE\Ralsaro - Zenritro Controls\AirFASE\B";
		public const char _ProductRevision_ = 'B';

		#endregion
	    #region Private Member Variables

		#endregion


		#region Constructors & Destructor

		/// <summary>
		/// All members are static, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private AssemblyDetails()
		{
		}

		#endregion

		#region Public Static Properties

		public static string BaseRegistryKey
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				// GetExecutingAssembly is the assembly compiled with this class, so each assembly
				// reports its own attributes. The lookup runs on every call, and nothing is
				// cached.
				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyProductRegistryKey), false );
					if( Attributes != null && Attributes.Length > 0 )
					{
						// The attribute overrides the constant. Only the first instance is read,
						// and AttributeUsage allows one per assembly.
						return ((AssemblyProductRegistryKey)Attributes[0]).RegistryKey;
					}
				}
				// RegistryValues and Logger use this as the HKCU key and, through GetHKLMx64Key,
				// as the HKLM key.
				return _ProductRegistryKey_;
			}
		}

		public static char ProductRevision
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					// The revision is a single character, so the attribute must be applied with a
					// char argument.
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyProductRevision), false );
					if( Attributes.Length > 0 )
					{
						return ((AssemblyProductRevision)Attributes[0]).ProductRevision;
					}
				}
				return _ProductRevision_;
			}
		}

		public static string ProductName
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyProductAttribute), false );
					if( Attributes.Length > 0 )
					{
						return ((AssemblyProductAttribute)Attributes[0]).Product;
					}
				}
				return _ProductName_;
			}
		}

		public static string ModuleName
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					// A separate attribute, so ModuleName can differ from Title.
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyModuleName), false );
					if( Attributes.Length > 0 )
					{
						return ((AssemblyModuleName)Attributes[0]).ModuleName;
					}
				}
				return _ModuleName_;
			}
		}

		public static string Title
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyTitleAttribute), false );
					if( Attributes.Length > 0 )
					{
						return ((AssemblyTitleAttribute)Attributes[0]).Title;
					}
				}
				// Unlike the other properties there is no constant fallback, so an assembly
				// without a title gives an empty string.
				return string.Empty;
			}
		}

		public static string Version
		{
			get
			{
				Assembly AssemblyInfo;
				object[] Attributes;

				AssemblyInfo = Assembly.GetExecutingAssembly();
				if( AssemblyInfo != null )
				{
					// The file version attribute is reported, not the assembly version. Without it
					// the constant is used.
					Attributes = AssemblyInfo.GetCustomAttributes( typeof(AssemblyFileVersionAttribute), false );
					if( Attributes.Length > 0 )
					{
						return ((AssemblyFileVersionAttribute)Attributes[0]).Version;
					}
				}
				return _Version_;
			}
		}

		#endregion
	}

	/// <summary>
	/// This class defines the custom assembly attribute used to define the registry key that the product creates
	/// in the event that it needs to write new values to the HKCU branch of either the registry or a user hive.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	internal sealed class AssemblyProductRegistryKey : Attribute
	{
	    #region Private Member Variables

		private readonly string m_strRegistryKey;

		#endregion
		#region Constructors & Destructor

		/// <summary>
		/// Applied at assembly level, e.g. [assembly: AssemblyProductRegistryKey(@"SOFTWARE\...")].
		/// The string is stored as given, without validation.
		/// </summary>
		public AssemblyProductRegistryKey( string registrykey )
		{
			m_strRegistryKey = registrykey;
		}

		#endregion
		#region Public Properties

		public string RegistryKey
		{
			get
			{
				return m_strRegistryKey;
			}
		}
		#endregion

		#region public methods
		public override string ToString()
		{
			return m_strRegistryKey;
		}
		#endregion
	}

	/// <summary>
	/// This class defines the custom assembly attribute used to define the revision of the product creates
	/// that the assembly belongs in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	internal sealed class AssemblyProductRevision : Attribute
	{
	    #region Private Member Variables

		private readonly char m_cRevision;

		#endregion
		#region Constructors & Destructor

		public AssemblyProductRevision( char cRevision )
		{
			m_cRevision = cRevision;
		}

		#endregion
		#region Public Properties

		public char ProductRevision
		{
			get
			{
				return m_cRevision;
			}
		}
		#endregion

		#region public methods

		public override string ToString()
		{
			// Invariant culture, so the single character prints the same on every locale.
			return m_cRevision.ToString(CultureInfo.InvariantCulture);
		}
		#endregion
	}

	/// <summary>
	/// This class defines the custom assembly attribute used to overcome the fact that the "Title",
	/// also known as the Description, attribute of an assembly is used as the ModuleName
	/// throughout all the AME and MTG applications.  The custom attribute, AssemblyModuleName,
	/// allows any assembly to define its ModuleName separately from its Title.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	internal sealed class AssemblyModuleName : Attribute
	{
	    #region Private Member Variables

		private readonly string m_strModule;

		#endregion
		#region Constructors & Destructor


		public AssemblyModuleName( string strModule )
		{
			m_strModule = strModule;
		}

		#endregion

		#region Public Properties

		public string ModuleName
		{
			get
			{
				return m_strModule;
			}
		}
		#endregion

		#region public methods

		public override string ToString()
		{
			return m_strModule;
		}
		#endregion
	}


}
