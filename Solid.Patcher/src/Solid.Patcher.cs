using System;
using System.Runtime.InteropServices;

namespace Solid.Patcher
{
	#region Delegates

	/// <summary>
	/// Handles the package manager's AllowRestart event.
	/// </summary>
	public delegate void AllowRestartEventHandler( string packageName, int userHandle, out bool allowRestart );

	/// <summary>
	/// Handles the package manager's PerformRestart event.
	/// </summary>
	public delegate void PerformRestartEventHandler( int userHandle );

	/// <summary>
	/// Handles the package manager's PostProcess event.
	/// </summary>
	public delegate void PostProcessEventHandler( string packageName, int userHandle, out bool waitForProcess, PatcherPostProcessParam postProcessParam );

	/// <summary>
	/// Handles the package manager's PreProcess event.
	/// </summary>
	public delegate void PreProcessEventHandler( string packageName, int userHandle, out bool waitForProcess, out bool performCopy, out bool performDelete, PatcherPreProcessParam preProcessParam );

	/// <summary>
	/// Handles the package manager's StateChange event.
	/// </summary>
	public delegate void StateChangeEventHandler( string packageName, int userHandle, PatcherStateChangeParam patcherStateChange );

	/// <summary>
	/// Handles the package manager's Status event.
	/// </summary>
	public delegate void StatusEventHandler( string packageName, int userHandle, PatcherStatus patcherStatus );

	/// <summary>
	/// Handles the package manager's UpdateAvailable event.
	/// </summary>
	public delegate void UpdateAvailableEventHandler( string packageName, int userHandle, ref int updateTarget, PatcherUpdateAvailableParam updateAvailable );

	/// <summary>
	/// Handles the package manager's Log event.
	/// </summary>
	public delegate void LogEventHandler( int userHandle, string time, string message );

	/// <summary>
	/// Handles the package manager's Error event.
	/// </summary>
	public delegate void ErrorEventHandler( int userHandle, PatcherErrorTypes error, string time, string message );

	/// <summary>
	/// Handles the package manager's PackageListStatus event.
	/// </summary>
	public delegate void PackageListStatusHandler( int userHandle, PatcherPackageListStatusParam packageListStatusParam );

	/// <summary>
	/// Handles the package manager's Maintenance event.
	/// </summary>
	public delegate void MaintenanceHandler( string packageName, int userHandle, PatcherMaintenanceOptionsParam maintenanceOptionsParam );

	/// <summary>
	/// Handles the package manager's DownloadStatus event.
	/// </summary>
	public delegate void DownloadStatusHandler( string name, int userHandle, DownloadStatus downloadStatus );
	#endregion Delegates

	/// <summary>
	/// Defines events for the BITS patcher.
	/// </summary>
	public interface IPatcher
	{
		/// <summary>
		/// This event is raised from the underlying processing thread to indicate the progression
		/// of a package being updated. It reports all possible state transitions.  The user may
		/// want to display the current state in a UI display, or to generate log entries.
		/// </summary>
		event StateChangeEventHandler StateChange;

		/// <summary>
		/// Occurs when the patcher needs to update the status of a package.
		/// </summary>
		event StatusEventHandler Status;

		/// <summary>
		/// Occurs when the patcher needs to know if an update is available for a package.
		/// </summary>
		event UpdateAvailableEventHandler UpdateAvailable;


		/// <summary>
		/// Occurs when the patcher needs to know if a client wants to allow a restart if one is necessary to
		/// deploy an update.
		/// </summary>
		event AllowRestartEventHandler AllowRestart;


		/// <summary>
		/// Occurs when the patcher wants a client to perform a restart in order to deploy an update.
		/// </summary>
		event PerformRestartEventHandler PerformRestart;

		/// <summary>
		/// Occurs prior to copy and delete operations.
		/// </summary>
		event PreProcessEventHandler PreProcess;

		/// <summary>
		/// Occurs prior to post processing operations (i.e. process deployment).
		/// </summary>
		event PostProcessEventHandler PostProcess;

		/// <summary>
		/// Occurs when the patcher wants to log a Log event.
		/// </summary>
		event LogEventHandler Log;

		/// <summary>
		/// Occurs when a non-trapable error occurs within the patcher.
		/// </summary>
		event ErrorEventHandler Error;

		/// <summary>
		/// Occurs when the package list patcher needs to update a client on the status of each package.
		/// </summary>
		event PackageListStatusHandler PackageListStatus;

		/// <summary>
		/// Occurs when a package's maintenance options are discovered or when they change.
		/// </summary>
		event MaintenanceHandler Maintenance;

		/// <summary>
		/// Occurs when the download patcher needs to update the status of a download.
		/// </summary>
		event DownloadStatusHandler DownloadStatus;


		/// <summary>
		/// Adds a package to be updated.
		/// </summary>
		/// <param name="packageName">The package name as defined within a package descriptor.</param>
		/// <param name="packageURL">The URL to the package.</param>
		/// <param name="outputPath">
		/// The output path specifies the path where the package will be deployed.
		/// </param>
		/// <returns>Returns true if successful.</returns>
		bool AddPackage( string packageName, string packageURL, string outputPath );


		/// <summary>
		/// Adds a package with options to be updated.
		/// </summary>
		/// <param name="packageName">The package name as defined within a package descriptor.</param>
		/// <param name="packageURL">The URL to the package.</param>
		/// <param name="outputPath">
		/// The output path specifies the path where the package will be deployed.
		/// </param>
		/// <param name="packageOptions">The package options</param>
		/// <returns>Returns true if successful.</returns>
		bool AddPackageOptions( string packageName, string packageURL, string outputPath,
			PatcherPackageOptions packageOptions );


		/// <summary>
		/// Removes a package that was added via AddPackage().
		/// </summary>
		/// <param name="packageName">The package name as defined within a package descriptor.</param>
		/// <returns>Returns true if successful.</returns>
		bool RemovePackage( string packageName );

		/// <summary>
		/// Gets the default patcher options.
		/// </summary>
		/// <param name="patcherOptions">A reference to a patcher options struct that will be filled in.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetDefaultPatcherOptions( out PatcherOptions patcherOptions );

		/// <summary>
		/// Gets the current patcher options.
		/// </summary>
		/// <param name="patcherOptions">A reference to a patcher options struct that will be filled in.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPatcherOptions( out PatcherOptions patcherOptions );

		/// <summary>
		/// Sets the current patcher options.
		/// </summary>
		/// <param name="patcherOptions">A reference to a patcher options struct.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetPatcherOptions( PatcherOptions patcherOptions );

		/// <summary>
		/// Gets the default package options.
		/// </summary>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific package.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetDefaultPackageOptions( out PatcherPackageOptions packageOptions );

		/// <summary>
		/// Gets the current package options.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackageOptions().</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific package.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPackageOptions( string packageName, out PatcherPackageOptions packageOptions );

		/// <summary>
		/// Sets the current package options.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackageOptions().</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific package.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetPackageOptions( string packageName, PatcherPackageOptions packageOptions );

		/// <summary>
		/// Gets the activation setting for a package.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackage() or AddPackageOptions().</param>
		/// <param name="active">Contains the current activation setting for the specified package.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetActive( string packageName, out int active );

		/// <summary>
		/// Sets the activation setting for a package.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackage() or AddPackageOptions().</param>
		/// <param name="active">Contains the new activation setting for the specified package.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetActive( string packageName, int active );

		/// <summary>
		/// Gets the total number of files in a given package.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackage() or AddPackageOption().</param>
		/// <param name="totalFiles">Contains the total number of files in the given package.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPackageTotalFiles( string packageName, out int totalFiles );

		/// <summary>
		/// Gets information about a specific file within a package.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackage() or AddPackageOption().</param>
		/// <param name="index">The index of the file within the given package.</param>
		/// <param name="fileInfo">Receives the file's information.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPackageFileInfoByIndex( string packageName, int index, out PatcherFileInfo fileInfo );

		/// <summary>
		/// Gets information about a specific file within a package.
		/// </summary>
		/// <param name="packageName">The name of the package that was previously added via AddPackage() or AddPackageOption().</param>
		/// <param name="fileName">The name of the file within the given package.</param>
		/// <param name="fileInfo">Receives the file's information.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPackageFileInfoByName( string packageName, string fileName, out PatcherFileInfo fileInfo );

		/// <summary>
		/// Adds a package list to be updated.
		/// </summary>
		/// <param name="packageListName">The package list name.</param>
		/// <param name="packageListURL">The URL to the package list.</param>
		/// <returns>Returns true if successful.</returns>
		bool AddPackageList( string packageListName, string packageListURL );

		/// <summary>
		/// Adds a package list with options to be updated.
		/// </summary>
		/// <param name="packageListName">The package list name.</param>
		/// <param name="packageListURL">The path to the package.</param>
		/// <param name="packageOptions">Package options that will be applied to all packages.</param>
		/// <returns>Returns true if successful.</returns>
		bool AddPackageListOptions( string packageListName, string packageListURL,
			PatcherPackageOptions packageOptions );

		/// <summary>
		/// Removes a package list that was added via AddPackageList() or AddPackageListOptions().
		/// </summary>
		/// <param name="packageListName">The package list name.</param>
		/// <returns>Returns true if successful.</returns>
		bool RemovePackageList( string packageListName );

		/// <summary>
		/// Gets the current package options for a given package list.
		/// </summary>
		/// <param name="packageListName">The package list name.</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific package list.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetPackageListOptions( string packageListName, out PatcherPackageOptions packageOptions );

		/// <summary>
		/// Sets the current package options for a given package list.
		/// </summary>
		/// <param name="packageListName">The package list name.</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific package list.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetPackageListOptions( string packageListName, PatcherPackageOptions packageOptions );

		/// <summary>
		/// Adds a download to be updated.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="metaUrl">The URL to the download's meta file.</param>
		/// <param name="outputPath">
		/// The output path specifies the path where the package will be deployed.
		/// </param>
		/// <param name="authorizationURL">
		/// The authentication URL is the URL that is used to authenticate the user.
		/// This URL is sent to the server when requesting the meta file.
		/// </param>
		/// <returns>Returns true if successful.</returns>
		bool AddDownload( string downloadName, string metaUrl, string outputPath, string authorizationURL );


		/// <summary>
		/// Adds a download with options to be updated.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="metaUrl">The URL to the download's meta file.</param>
		/// <param name="outputPath">
		/// The output path specifies the path where the package will be deployed.
		/// </param>
		/// <param name="authorizationURL">
		/// The authentication URL is the URL that is used to authenticate the user.
		/// This URL is sent to the server when requesting the meta file.
		/// </param>
		/// <param name="packageOptions">The download options</param>
		/// <returns>Returns true if successful.</returns>
		bool AddDownloadOptions( string downloadName, string metaUrl, string outputPath,
			string authorizationURL, PatcherPackageOptions packageOptions );


		/// <summary>
		/// Removes a download that was added via AddDownload().
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <returns>Returns true if successful.</returns>
		bool RemoveDownload( string downloadName );

		/// <summary>
		/// Gets the current download options for a given download.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific download.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetDownloadOptions( string downloadName, out PatcherPackageOptions packageOptions );

		/// <summary>
		/// Sets the current download options for a given download.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="packageOptions">A reference to a package options struct containing the options for the specific download.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetDownloadOptions( string downloadName, PatcherPackageOptions packageOptions );

		/// <summary>
		/// Gets the activation setting for a download.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="active">Contains the current activation setting for the specified package.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetDownloadActive( string downloadName, out bool active );

		/// <summary>
		/// Sets the activation setting for a download.
		/// </summary>
		/// <param name="downloadName">The download name.</param>
		/// <param name="active">Contains the new activation setting for the specified package.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetDownloadActive( string downloadName, bool active );

		/// <summary>
		/// Gets the user handle.
		/// </summary>
		/// <param name="userHandle">Contains the user handle.</param>
		/// <returns>Returns true if successful.</returns>
		bool GetUserHandle( out int userHandle );

		/// <summary>
		/// Sets the user handle.
		/// </summary>
		/// <param name="userHandle">Contains the new user handle.</param>
		/// <returns>Returns true if successful.</returns>
		bool SetUserHandle( int userHandle );

		/// <summary>
		/// Pumps the patcher event loop.
		/// </summary>
		void ProcessEvents();
	}

	/// <summary>
	/// Defines the package patcher error types.
	/// </summary>
	public enum PatcherErrorTypes
	{
		/// <summary>
		/// Members take implicit values from 0 in declaration order, so Copy is 0 and every later
		/// member is one higher. These values reach Error handlers as PatcherErrorTypes, so
		/// inserting or reordering members changes the meaning of the numbers they receive.
		/// </summary>
		Copy,           ///< An error occurred while copying a file.
		/// <summary>
		/// Value 1.
		/// </summary>
		RetrievePackage,///< An error occurred while retrieving an update.
		/// <summary>
		/// Value 2. This error is for failure while decoding compressed data, not for a failed
		/// transfer, which is reported as Download.
		/// </summary>
		DataFormat,     ///< An error occurred while decoding compressed data.
		/// <summary>
		/// Value 3.
		/// </summary>
		Download,       ///< An error occurred while downloading an update.
		/// <summary>
		/// Value 4. DRMContact means the server could not be reached, while DRMFailure covers
		/// failures inside the module itself.
		/// </summary>
		DRMContact,     ///< The DRM server could not be contacted.
		DRMFailure,     ///< A failure occurred within the DRM module.
		/// <summary>
		/// Value 6.
		/// </summary>
		ProcessLaunch,  ///< An error occurred while launching a process.
		/// <summary>
		/// Invalid must stay last so that its value, 7 here, equals the number of real error types
		/// and can serve as a count or upper bound. A new error type has to go above this line.
		/// </summary>
		Invalid         ///< Must be last element! Invalid error type.
	}

	/// <summary>
	/// Defines the state of the package patcher.
	/// </summary>
	public enum PatcherStates
	{
		/// <summary>
		/// Invalid is 0, so a default-initialized PatcherStatus or PatcherStateChangeParam reads as
		/// Invalid rather than Idle. Values are implicit and shared with StateChange and Status, so
		/// members must not be reordered.
		/// </summary>
		Invalid,              ///< Invalid state.
		Idle,                 ///< Idle.
		/// <summary>
		/// Prepare, at 2, is the first step of an update, when a new update is being obtained.
		/// </summary>
		Prepare,              ///< Obtaining a new update.
		Download,             ///< Downloading an update.
		/// <summary>
		/// WaitForLive holds the copy until the running process has exited, so files in use are not
		/// replaced.
		/// </summary>
		WaitForLive,          ///< Waiting for live process to terminate before copying.
		/// <summary>
		/// The states from PreProcess through PostProcess each wait for the matching event handler
		/// to return. A handler that blocks therefore keeps the package in that state.
		/// </summary>
		PreProcess,           ///< Waiting for PreProcess event to return.
		/// <summary>
		/// AllowRestart waits for the handler to set its out allowRestart argument.
		/// </summary>
		AllowRestart,         ///< Waiting for AllowRestart event to return.
		/// <summary>
		/// PerformRestart, at 7, asks the client to restart through the PerformRestart event.
		/// </summary>
		PerformRestart,       ///< Waiting for PerformRestart event to return.
		/// <summary>
		/// Process, at 8, is the point where the update itself is applied.
		/// </summary>
		Process,              ///< Processing an update.
		PostProcess,          ///< Waiting for PostProcess event to return.
		Save,                 ///< Saving application-specific data.
		/// <summary>
		/// TaskComplete refers to one package. AllTasksComplete follows only when every package has
		/// finished.
		/// </summary>
		TaskComplete,         ///< Package update completed.
		AllTasksComplete,     ///< All packages have completed.
		/// <summary>
		/// Failed is the last member, at 13, and it is a terminal outcome for a package, unlike
		/// Invalid.
		/// </summary>
		Failed                ///< Package update failed.
	}

	/// <summary>
	/// Defines package content that has changed.
	/// </summary>
	public enum PatcherPackageDescriptorTypes
	{
		/// <summary>
		/// Invalid is 0 and Required is 1, so a zeroed TargetDescriptorType reads as Invalid rather
		/// than as either real kind.
		/// </summary>
		Invalid,
		Required,
		/// <summary>
		/// Optional is 2. Only an Optional target is meant for a user acknowledgement before
		/// download.
		/// </summary>
		Optional
	}

	/// <summary>
	/// Defines the status of the deploy.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherStatus
	{
		/// <summary>
		/// Tells what state the patcher is in.
		/// </summary>
		public PatcherStates PatcherState;

		/// <summary>
		/// Receives the current package name.  It may be refered to as an application name from the client
		/// application's perspective.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )]
		public string CurrentName;

		/// <summary>
		/// Recives the current package version as an eight decimal number e.g. 20060605
		/// </summary>
		public int CurrentVersion;

		/// <summary>
		/// Receives the next package name.  It may be refered to as an application name from the client
		/// application's perspective.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )]
		public string TargetName;

		/// <summary>
		/// Receives the next package version as an eight decimal number e.g. 20060605
		/// </summary>
		public int TargetVersion;

		/// <summary>
		/// If audio patching is preformed and <see cref="PackageType"/>==<see cref="PatcherPackageDescriptorTypes.Optional"/>
		/// a user acknowledgement dialog can be used if a package is available for download.
		/// </summary>
		public PatcherPackageDescriptorTypes TargetDescriptorType;

		/// <summary>
		/// Tells the type of package being updated.
		/// </summary>
		public PatcherPackageTypes PackageType;

		/// <summary>
		/// Specifies whether the package being updated will be active or not when complete. Receives 1 for active or 0 for inactive.
		/// </summary>
		public int Active;

		/// <summary>
		/// Receives the total number of bytes that will be copied.
		/// </summary>
		public UInt64 TotalBytes;

		/// <summary>
		/// Receives the number of bytes left to download.
		/// </summary>
		public UInt64 DownloadBytesLeft;

		/// <summary>
		/// Receives the number of bytes left to scan. Scanning
		/// is the process of determining how many bytes are no longer used. Typically,
		/// these are bytes that are deleted or modified.
		/// </summary>
		public UInt64 ScanBytesLeft;

		/// <summary>
		/// Receives the total number of bytes that will be copied.
		/// </summary>
		public UInt64 CopyBytesTotal;

		/// <summary>
		/// Receives the number of bytes left to copy.
		/// </summary>
		public UInt64 CopyBytesLeft;

		/// <summary>
		/// Receives the maximum number of incoming bytes per second.
		/// </summary>
		public double MaxIncoming;

		/// <summary>
		/// Receives the average number of incoming bytes per second.
		/// </summary>
		public double AverageIncoming;

		/// <summary>
		/// Receives the current number of incoming bytes per second.
		/// </summary>
		public double CurrentIncoming;

		/// <summary>
		/// Receives the total number bytes read.
		/// </summary>
		public UInt64 BytesRead;

		/// <summary>
		/// Receives the total number bytes sent.
		/// </summary>
		public UInt64 BytesSent;
	}

	/// <summary>
	/// Defines the UpdateAvailable event parameter.
	/// </summary>
	public struct PatcherUpdateAvailableParam
	{
		/// <summary>
		/// Tells the type of package being updated.
		/// </summary>
		public PatcherPackageTypes PackageType;

		/// <summary>
		/// This is the current package name.  It may be refered to as an application name from the client
		/// application's perspective.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )]
		public string CurrentName;

		/// <summary>
		/// The current package version as an eight decimal number e.g. 20060605
		/// </summary>
		public int CurrentVersion;

		/// <summary>
		/// This is the available package name.  It may be refered to as an application name from the client
		/// application's perspective.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )]
		public string AvailableName;

		/// <summary>
		/// The available package version as an eight decimal number e.g. 20060605
		/// </summary>
		public int AvailableVersion;
	}

	/// <summary>
	/// Defines a package patcher's StateChange event parameter.
	/// </summary>
	public struct PatcherStateChangeParam
	{
		/// <summary>
		/// Specifies the type of package being updated.
		/// </summary>
		public PatcherPackageTypes PackageType;

		/// <summary>
		/// Specifies the state that the package patcher is transitioning to.
		/// </summary>
		public PatcherStates NewState;

		/// <summary>
		/// Specifies the state that the package patcher is transitioning from.
		/// </summary>
		public PatcherStates OldState;

		/// <summary>
		/// This parameter contains details about the status of the package update.
		/// This is the same data as the Status event, but for the benefit of lazy
		/// applications, it is included in this event parameter so that no separate
		/// call is required.
		/// </summary>
		public PatcherStatus PatcherStatus;
	}

	/// <summary>
	/// Defines the patcher's pre-process parameter.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherPreProcessParam
	{
		/// <summary>
		/// Receives new-install path that contains new package files.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string DownloadPath;

		/// <summary>
		/// Receives installed packaged path that will be patched.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string ProcessPath;
	}

	/// <summary>
	/// This defines the patcher's post-process parameter.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherPostProcessParam
	{
		/// <summary>
		/// Receives new-install path that contains new package files.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string DownloadPath;

		/// <summary>
		/// Receives installed packaged path that will be processed.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string ProcessPath;
	}

	/// <summary>
	/// Defines the package patcher's PackageListStatus event parameter.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherPackageListStatusParam
	{
		/// <summary>
		/// Specifies the name of the package list that is being updated.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string PackageListName;

		/// <summary>
		/// Specifies the name of the package as defined within a package descriptor.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string PackageName;

		/// <summary>
		/// Specifies the new state of the package list patcher.
		/// </summary>
		public PackageListStates State;

		/// <summary>
		/// This parameter contains details about the status of the package update.
		/// This is the same data as the Status event, but for the benefit of lazy
		/// applications, it is included in this event parameter so that no separate
		/// call is required.
		/// </summary>
		public PatcherStatus PatcherStatus;
	}

	/// <summary>
	/// Defines the package patcher's maintenance options.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherMaintenanceOptionsParam
	{
		/// <summary>
		/// Receives the end-user help base URL that points to the client's web server.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string ReferenceUrl;

		/// <summary>
		/// Receives client application-specific additional information.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string AdditionalInfo;

	}
}
