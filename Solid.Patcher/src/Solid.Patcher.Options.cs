using System;
using System.Runtime.InteropServices;

namespace Solid.Patcher
{
	#region Enums
	/// <summary>
	/// Defines the types of packages being updated by the patcher.
	/// </summary>
	public enum PatcherPackageTypes
	{
		/// <summary>
		/// Values are implicit from 0, so Invalid is 0, Progressive 1, Incremental 2,
		/// IncrementalVcDiff 3, ProgressiveVcDiff 4 and Maintenance 5. PackageType fields in
		/// several structs carry these numbers, so the order must be kept.
		/// </summary>
		Invalid,                ///< Invalid package type. Used internally.
		Progressive,            ///< Progressive update.
		Incremental,            ///< Incremental update.
		/// <summary>
		/// The VcDiff members come after the plain ones and are not interleaved with them, so a
		/// VcDiff type cannot be derived from its plain counterpart by adding a fixed offset.
		/// </summary>
		IncrementalVcDiff,      ///< Incremental Microsoft VCDIFF update.
		ProgressiveVcDiff,      ///< Progressive Microsoft VCDIFF update.
		/// <summary>
		/// Maintenance is used internally, and client code should not expect it to be requested.
		/// </summary>
		Maintenance,            ///< Maintenance update. Used internally.
	}

	/// <summary>
	/// Defines the states of the package list patcher.
	/// </summary>
	public enum PackageListStates
	{
		/// <summary>
		/// Invalid is 0, so a zeroed PatcherPackageListStatusParam has State Invalid. The remaining
		/// states run in order from 1 to 4.
		/// </summary>
		Invalid,             ///< Invalid state.
		Initializing,        ///< Initializing.
		Updating,            ///< Updating an applications list.
		UpdateComplete,      ///< Updating is complete.
		/// <summary>
		/// Failure applies to the package list patcher as a whole, not to one package in the list.
		/// </summary>
		Failure              ///< The patcher has failed.
	}

	/// <summary>
	/// Defines the states of the package download patcher.
	/// </summary>
	public enum DownloadStates
	{
		/// <summary>
		/// Invalid is 0, so a zeroed DownloadStatus has State Invalid. Values are implicit, so the
		/// order must not change.
		/// </summary>
		Invalid,              ///< Invalid state.
		Initialize,           ///< Initializing.
		Prepare,              ///< Obtaining the download.
		Download,             ///< Downloading a download.
		/// <summary>
		/// Complete, Failed and Abort, at 4, 5 and 6, are the three end states of a download. Abort
		/// is kept apart from Failed.
		/// </summary>
		Complete,             ///< Download complete.
		Failed,               ///< Download failed.
		Abort                 ///< Download was aborted.
	}

	#endregion Enums
	#region General Structures
	/// <summary>
	/// Defines general patcher options and non-transactional package options.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherOptions
	{
		/// <summary>
		/// The size of the in memory disk cache in bytes.
		/// </summary>
		public UInt32 CacheSize;

		/// <summary>
		/// The port that will be used when establishing peer-to-peer communications.
		/// </summary>
		public Int32 RandomPortMin;

		/// <summary>
		/// The maximum random port to be used when establishing peer-to-peer communications.
		/// This variable is used in conjunction with RandomPortMin; if RandomPortMin
		/// and RandomPortMax are equal, then a specific port will be used. If RandomPortMax
		/// is less than RandomPortMin a random port will be selected between RandomPortMax
		/// and RandomPortMin.
		/// </summary>
		public Int32 RandomPortMax;

		/// <summary>
		/// Enables/disables rate limiting of downloads
		/// </summary> 
		public bool RateLimitEnabled;

		/// <summary>
		/// Defines the maximum upload rate in bytes per second.
		/// </summary> 
		public Int64 UploadRate;

		/// <summary>
		/// Defines the maximum download rate in bytes per second.
		/// </summary> 
		public Int64 DownloadRate;

		/// <summary>
		/// Configures the firewall when true.
		/// </summary> 
		public bool ConfigureFirewall;
	}

	/// <summary>
	/// Defines per package (transactional) options.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherPackageOptions
	{
		/// <summary>
		/// Enables use of the disk cache.
		/// </summary>
		public bool BitBaseActive;

		/// <summary>
		/// Enables use of the web cache.
		/// </summary>
		public bool WebBaseActive;

		/// <summary>
		/// This string defines the process to call and any command line
		/// arguments that are necessary to restart the package.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 1024 )]
		public string RestartCommandLine;
	}
	#endregion General Structures
}
