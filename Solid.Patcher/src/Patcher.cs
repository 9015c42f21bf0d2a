/*
 * Wraps the native patcher_lib.dll in a managed Patcher object. The package, option, download and
 * user-handle methods each forward to a Cdecl P/Invoke entry point and return its bool result
 * unchanged; the Add methods that take no options argument first fetch the library's default
 * package options. The constructor reads the default patcher options and calls PatcherLib_Init
 * with them, and only if that succeeds does it register one private callback per native
 * notification through a nested holder. When the library calls back, each private callback
 * forwards to a protected Raise method, which invokes the matching public event if it has
 * subscribers and otherwise supplies default values for its out parameters. Dispose or the
 * finalizer calls PatcherLib_Remove once, and only for an instance whose Init succeeded, then
 * drops the holder.
 */
namespace Solid.Patcher
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain reach it through a
	/// proxy rather than a copy. Beyond two lifecycle flags and the callback holder, it keeps no
	/// package, list or download state of its own; every query and change goes to the library.
	/// </summary>
	public class Patcher : MarshalByRefObject, IPatcher, IDisposable
	{
		// Import functionality from the patcher shared library

		// Package management functions:
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_AddPackage(
			string PackageName,
			string PackageURL,
			string OutputPath,
			ref PatcherPackageOptions PackageOptions);

		/// <summary>
		/// Like the other imports here, string parameters use the DllImport default ANSI
		/// marshaling, and bool results and parameters use the default four-byte Win32 BOOL
		/// marshaling, so the native signatures must match those widths.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_RemovePackage(
			string PackageName);


		// Options management functions:

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetDefaultPatcherOptions(
			out PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPatcherOptions(
			out PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPatcherOptions(
			ref PatcherOptions patcherOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetDefaultPackageOptions(
			out PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPackageOptions(
			string PackageName,
			out PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPackageOptions(
			string PackageName,
			ref PatcherPackageOptions packageOptions);


		// Package management:

		// Activating and deactivating:
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetActive(
			string PackageName,
			out int Active);

		/// <summary>
		/// Package activity is exchanged as an int, unlike the download activity imports further
		/// down, which use bool.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetActive(
			string PackageName,
			int Active);

		// Examining the package contents:
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPackageTotalFiles(
			string PackageName,
			out int TotalFiles);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPackageFileInfoByIndex(
			string PackageName,
			int Index,
			out PatcherFileInfo FileInfo);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPackageFileInfoByName(
			string PackageName,
			string FileName,
			out PatcherFileInfo FileInfo);


		// Package List management functions

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_AddPackageList(
			string PackageListName,
			string PackageListURL,
			ref PatcherPackageOptions PackageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_RemovePackageList(
			string PackageListName);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetPackageListOptions(
			string PackageListName,
			out PatcherPackageOptions packageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPackageListOptions(
			string PackageListName,
			ref PatcherPackageOptions packageOptions);


		// Download management functions

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_AddDownload(
			string DownloadName,
			string MetaUrl,
			string OutputPath,
			string AuthorizationURL,
			ref PatcherPackageOptions PackageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_RemoveDownload(
			string DownloadName);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetDownloadOptions(
			string DownloadName,
			out PatcherPackageOptions PackageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetDownloadOptions(
			string DownloadName,
			ref PatcherPackageOptions PackageOptions);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetDownloadActive(
			string DownloadName,
			bool active);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetDownloadActive(
			string DownloadName,
			out bool Active);


		// User handle management:
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_GetUserHandle(
			out int UserHandle);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetUserHandle(
			int UserHandle);


		// Callbacks:
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetStateChangeCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] StateChangeEventHandler
			PatcherStateChange);

		/// <summary>
		/// Each Set...Callback import marshals the delegate as a raw function pointer. The runtime
		/// does not keep the delegate alive on behalf of the native side, which is why
		/// CallbackHolder stores every delegate it registers.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetStatusCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] StatusEventHandler
			PatcherStatus);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetUpdateAvailableCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] UpdateAvailableEventHandler
			UpdateAvailable);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetAllowRestartCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] AllowRestartEventHandler
			AllowRestart);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPerformRestartCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] PerformRestartEventHandler
			PerformRestart);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPreProcessCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] PreProcessEventHandler
			PreProcess);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetPostProcessCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] PostProcessEventHandler
			PostProcess);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetLogCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] LogEventHandler
			Log);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_SetErrorCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] ErrorEventHandler
			Error);

		/// <summary>
		/// These last three setters return void, so their registration cannot report failure.
		/// CallbackHolder ignores the bool results of the other setters as well.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void PatcherLib_SetPackageListStatusCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] PackageListStatusHandler
			PackageListStatus);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void PatcherLib_SetMaintenanceCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] MaintenanceHandler
			Maintenance);

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void PatcherLib_SetDownloadStatusCallback(
			[MarshalAs(UnmanagedType.FunctionPtr)] DownloadStatusHandler
			DownloadStatus);


		// Patcher initialization/deinitialization

		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_Init(
			string AppCompactName,
			string AppFriendlyName,
			string AppRegistryPath,
			string GlobalSettingsURL,
			ref PatcherOptions PatcherOptions);

		/// <summary>
		/// Tears down what PatcherLib_Init set up. Only Dispose calls it, and only when
		/// _isInitialized shows that Init succeeded.
		/// </summary>
		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern bool PatcherLib_Remove();


		[DllImport("patcher_lib.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern void PatcherLib_ProcessEvents(
		);


		// Callback event handling

		public event StateChangeEventHandler StateChange;
		/// <summary>
		/// The Raise methods are protected, so subclasses can fire the events too. Each one checks
		/// for subscribers first because invoking a null event delegate throws
		/// NullReferenceException.
		/// </summary>
		protected void RaiseStateChange(string packageName, int userHandle,
				PatcherStateChangeParam patcherStateChange)
		{
			if (StateChange != null)
				StateChange(packageName, userHandle, patcherStateChange);
		}

		public event StatusEventHandler Status;
		protected void RaiseStatus(string packageName, int userHandle,
				PatcherStatus patcherStatus)
		{
			if (Status != null)
				Status(packageName, userHandle, patcherStatus);
		}

		public event UpdateAvailableEventHandler UpdateAvailable;
		/// <summary>
		/// updateTarget is passed by ref through each subscriber in turn, so every handler sees the
		/// value left by the one before it, and the last value reaches the library. With no
		/// subscriber, the value goes back to the library unchanged.
		/// </summary>
		protected void RaiseUpdateAvailable(string packageName, int userHandle,
				ref int updateTarget,
				PatcherUpdateAvailableParam updateAvailable)
		{
			if (UpdateAvailable != null)
				UpdateAvailable(packageName, userHandle, ref updateTarget,
						updateAvailable);
		}

		public event AllowRestartEventHandler AllowRestart;
		protected void RaiseAllowRestart(string packageName, int userHandle,
				out bool allowRestart)
		{
			// With no subscriber, a restart is refused. With several subscribers, the out value
			// from the last handler invoked is the one returned to the library.
			allowRestart = false;
			if (AllowRestart != null)
				AllowRestart(packageName, userHandle, out
						allowRestart);
		}

		public event PerformRestartEventHandler PerformRestart;
		protected void RaisePerformRestart(
				int userHandle)
		{
			if (PerformRestart != null)
				PerformRestart(userHandle);
		}

		public event PreProcessEventHandler PreProcess;
		protected void RaisePreProcess(string packageName, int userHandle,
				out bool waitForProcess, out bool performCopy,
				out bool performDelete,
				PatcherPreProcessParam preProcess)
		{
			// These are the defaults for the no-subscriber case: do not wait, and let the library
			// copy and delete. A subscribed handler must assign all three out values, and with
			// several handlers the values from the last one invoked win.
			waitForProcess = false;
			performCopy = true;
			performDelete = true;
			if (PreProcess != null)
				PreProcess(packageName, userHandle,
						out waitForProcess, out performCopy,
						out performDelete,
						preProcess);
		}

		public event PostProcessEventHandler PostProcess;
		protected void RaisePostProcess(string packageName, int userHandle,
				out bool waitForProcess,
				PatcherPostProcessParam postProcess)
		{
			// Without a subscriber, the library is told not to wait. With several subscribers, the
			// last handler's value wins.
			waitForProcess = false;
			if (PostProcess != null)
				PostProcess(packageName, userHandle,
						out waitForProcess, postProcess);
		}

		public event LogEventHandler Log;
		protected void RaiseLog(int userHandle, string time, string message)
		{
			if (Log != null)
				Log(userHandle, time, message);
		}


		public event ErrorEventHandler Error;
		protected void RaiseError(int userHandle, PatcherErrorTypes error,
				string time, string message)
		{
			if (Error != null)
				Error(userHandle, error, time, message);
		}

		public event PackageListStatusHandler PackageListStatus;
		protected void RaisePackageListStatus(
				int userHandle, PatcherPackageListStatusParam packageListStatusParam)
		{
			if (PackageListStatus != null)
				PackageListStatus(userHandle, packageListStatusParam);
		}

		public event MaintenanceHandler Maintenance;
		protected void RaiseMaintenance(string packageName, int userHandle,
				PatcherMaintenanceOptionsParam maintenanceOptionsParam)
		{
			if (Maintenance != null)
				Maintenance(packageName, userHandle, maintenanceOptionsParam);
		}

		public event DownloadStatusHandler DownloadStatus;
		protected void RaiseDownloadStatus(string name, int userHandle, 
				DownloadStatus downloadStatus)
		{
			if (DownloadStatus != null)
				DownloadStatus(name, userHandle, downloadStatus);
		}




		// Callback holder
		private class CallbackHolder
		{
			Patcher _patcher;
			/// <summary>
			/// Each field keeps the delegate last handed to the library reachable for as long as
			/// the holder is. This stops the garbage collector from reclaiming a delegate whose
			/// function pointer the native side may still call.
			/// </summary>
			StateChangeEventHandler _stateChangeCallback = null;
			StatusEventHandler _statusCallback = null;
			UpdateAvailableEventHandler _updateAvailableCallback = null;
			AllowRestartEventHandler _allowRestartCallback = null;
			PerformRestartEventHandler _performRestartCallback = null;
			PreProcessEventHandler _preProcessCallback = null;
			PostProcessEventHandler _postProcessCallback = null;
			LogEventHandler _logCallback = null;
			ErrorEventHandler _errorCallback = null;
			PackageListStatusHandler _packageListStatusCallback = null;
			MaintenanceHandler _maintenanceCallback = null;
			DownloadStatusHandler _downloadStatusCallback = null;

			public CallbackHolder(Patcher patcher)
			{
				_patcher = patcher;
			}

			/// <summary>
			/// Each setter stores the delegate before registering it and replaces any earlier one,
			/// so the field and the native registration refer to the same delegate.
			/// </summary>
			public void SetStateChangeCallback(
					StateChangeEventHandler stateChangeCallback)
			{
				_stateChangeCallback = stateChangeCallback;
				Patcher.PatcherLib_SetStateChangeCallback(stateChangeCallback);
			}

			public void SetStatusCallback(
					StatusEventHandler statusCallback)
			{
				_statusCallback = statusCallback;
				Patcher.PatcherLib_SetStatusCallback(statusCallback);
			}

			public void SetUpdateAvailableCallback(
					UpdateAvailableEventHandler updateAvailableCallback)
			{
				_updateAvailableCallback = updateAvailableCallback;
				Patcher.PatcherLib_SetUpdateAvailableCallback(
						updateAvailableCallback);
			}

			public void SetAllowRestartCallback(
					AllowRestartEventHandler allowRestartCallback)
			{
				_allowRestartCallback = allowRestartCallback;
				Patcher.PatcherLib_SetAllowRestartCallback(
						allowRestartCallback);
			}

			public void SetPerformRestartCallback(
					PerformRestartEventHandler performRestartCallback)
			{
				_performRestartCallback = performRestartCallback;
				Patcher.PatcherLib_SetPerformRestartCallback(
						performRestartCallback);
			}

			public void SetPreProcessCallback(
					PreProcessEventHandler preProcessCallback)
			{
				_preProcessCallback = preProcessCallback;
				Patcher.PatcherLib_SetPreProcessCallback(preProcessCallback);
			}

			public void SetPostProcessCallback(
					PostProcessEventHandler postProcessCallback)
			{
				_postProcessCallback = postProcessCallback;
				Patcher.PatcherLib_SetPostProcessCallback(postProcessCallback);
			}

			public void SetLogCallback(
					LogEventHandler logCallback)
			{
				_logCallback = logCallback;
				Patcher.PatcherLib_SetLogCallback(logCallback);
			}

			public void SetErrorCallback(
					ErrorEventHandler errorCallback)
			{
				_errorCallback = errorCallback;
				Patcher.PatcherLib_SetErrorCallback(errorCallback);
			}

			public void SetPackageListStatusCallback(
					PackageListStatusHandler packageListStatusCallback)
			{
				_packageListStatusCallback = packageListStatusCallback;
				Patcher.PatcherLib_SetPackageListStatusCallback(
						packageListStatusCallback);
			}

			public void SetMaintenanceCallback(
					MaintenanceHandler maintenanceCallback)
			{
				_maintenanceCallback = maintenanceCallback;
				Patcher.PatcherLib_SetMaintenanceCallback(
						maintenanceCallback);
			}

			/// <summary>
			/// Although it lacks the Callback suffix of its siblings, it registers the
			/// download-status callback in the same way.
			/// </summary>
			public void SetDownloadStatus(
					DownloadStatusHandler downloadStatusCallback)
			{
				_downloadStatusCallback = downloadStatusCallback;
				Patcher.PatcherLib_SetDownloadStatusCallback(
						downloadStatusCallback);
			}
		};



		// Internal callback implementations
		private void StateChangeCallback(string packageName, int userHandle,
				PatcherStateChangeParam patcherStateChange)
		{
			// These private methods are what the library calls. Because they are instance methods,
			// each registered delegate also keeps this Patcher reachable through its target.
			RaiseStateChange(packageName, userHandle, patcherStateChange);
		}

		private void StatusCallback(string packageName, int userHandle,
				PatcherStatus patcherStatus)
		{
			RaiseStatus(packageName, userHandle, patcherStatus);
		}

		private void UpdateAvailableCallback(string packageName,
				int userHandle,
				ref int updateTarget,
				PatcherUpdateAvailableParam updateAvailable)
		{
			RaiseUpdateAvailable(packageName, userHandle, ref updateTarget,
					updateAvailable);
		}

		private void AllowRestartCallback(string packageName, int userHandle,
				out bool allowRestart)
		{
			// The out value comes from RaiseAllowRestart, which sets it to false before any
			// handler runs.
			RaiseAllowRestart(packageName, userHandle, out allowRestart);
		}

		private void PerformRestartCallback(
				int userHandle)
		{
			RaisePerformRestart(userHandle);
		}

		private void PreProcessCallback(string packageName, int userHandle,
				out bool waitForProcess, out bool performCopy,
				out bool performDelete, PatcherPreProcessParam preProcess)
		{
			// RaisePreProcess assigns all three out values before any handler runs, so the library
			// always receives defined values.
			RaisePreProcess(packageName, userHandle, out waitForProcess,
					out performCopy, out performDelete,
					preProcess);
		}

		private void PostProcessCallback(string packageName,
				int userHandle,
				out bool waitForProcess,
				PatcherPostProcessParam postProcessParam)
		{
			RaisePostProcess(packageName, userHandle, out waitForProcess,
					postProcessParam);
		}

		private void LogCallback(int userHandle, string time, string message)
		{
			RaiseLog(userHandle, time, message);
		}

		private void ErrorCallback(int userHandle, PatcherErrorTypes error,
				string time, string message)
		{
			RaiseError(userHandle, error, time, message);
		}

		private void PackageListStatusCallback(
				int userHandle, PatcherPackageListStatusParam packageListStatusParam)
		{
			RaisePackageListStatus(userHandle, packageListStatusParam);
		}

		private void MaintenanceCallback(string packageName,
				int userHandle,
				PatcherMaintenanceOptionsParam maintenanceOptionsParam)
		{
			RaiseMaintenance(packageName, userHandle,
					maintenanceOptionsParam);
		}

		private void DownloadStatusCallback(string name,
				int userHandle, 
				DownloadStatus downloadStatus)
		{
			RaiseDownloadStatus(name, userHandle, downloadStatus);
		}


		/// <summary>
		/// Set only after Init succeeds and all twelve callbacks are registered. Dispose uses it to
		/// decide whether PatcherLib_Remove is owed.
		/// </summary>
		bool _isInitialized = false;
		/// <summary>
		/// Makes Dispose run its body once. Later calls return immediately, including the
		/// finalizer's call after an explicit Dispose.
		/// </summary>
		bool _isDisposed = false;

		/// <summary>
		/// Owns the registered delegates. Dispose nulls it only after PatcherLib_Remove, so the
		/// delegates stay alive until the library has been torn down.
		/// </summary>
		CallbackHolder _callbackHolder = null;


		public Patcher(string appCompactName,
				string appFriendlyName,
				string appRegistryPath,
				string globalSettingsURL)
		{
			PatcherOptions options;

			// Init receives the library defaults, fetched through the same wrapper that callers
			// use.
			GetDefaultPatcherOptions(out options);

			// Callbacks are registered only after Init returns, so no handler is in place while
			// Init itself runs.
			// A failed Init leaves nothing to register or to remove later, so the instance is not
			// made.
			if (!PatcherLib_Init(appCompactName, appFriendlyName, appRegistryPath,
					globalSettingsURL, ref options))
			{
				// If this throws, the runtime still finalizes the allocated object. Dispose(false)
				// then finds _isInitialized false and skips PatcherLib_Remove.
				throw new InvalidOperationException("PatcherLib_Init failed for " + appCompactName);
			}

			// The holder is created and stored in the field before any registration, so each
			// delegate is already referenced from this instance by the time the library holds its
			// pointer.
			_callbackHolder = new CallbackHolder(this);
			_callbackHolder.SetStateChangeCallback(StateChangeCallback);
			_callbackHolder.SetStatusCallback(StatusCallback);
			_callbackHolder.SetUpdateAvailableCallback(UpdateAvailableCallback);
			_callbackHolder.SetAllowRestartCallback(AllowRestartCallback);
			_callbackHolder.SetPerformRestartCallback(PerformRestartCallback);
			_callbackHolder.SetPreProcessCallback(PreProcessCallback);
			_callbackHolder.SetPostProcessCallback(PostProcessCallback);
			_callbackHolder.SetLogCallback(LogCallback);
			_callbackHolder.SetErrorCallback(ErrorCallback);
			_callbackHolder.SetPackageListStatusCallback(
					PackageListStatusCallback);
			_callbackHolder.SetMaintenanceCallback(MaintenanceCallback);
			_callbackHolder.SetDownloadStatus(DownloadStatusCallback);

			_isInitialized = true;
		}

		public bool AddPackage(string packageName,
				string packageURL,
				string outputPath)
		{
			PatcherPackageOptions packageOptions;

			// For example, AddPackage(name, url, path) behaves the same as AddPackageOptions(name,
			// url, path, defaults), where defaults come from GetDefaultPackageOptions.
			GetDefaultPackageOptions(out packageOptions);

			return PatcherLib_AddPackage(packageName, packageURL,
					outputPath, ref packageOptions);
		}

		public bool AddPackageOptions(string packageName,
				string packageURL,
				string outputPath,
				PatcherPackageOptions packageOptions)
		{
			// packageOptions is this method's own copy, so anything the library writes back
			// through the ref is not seen by the caller.
			return PatcherLib_AddPackage(packageName, packageURL,
					outputPath, ref packageOptions);
		}

		public bool RemovePackage(string packageName)
		{
			return PatcherLib_RemovePackage(packageName);
		}


		public bool GetDefaultPatcherOptions(out PatcherOptions patcherOptions)
		{
			return PatcherLib_GetDefaultPatcherOptions(out patcherOptions);
		}

		public bool GetPatcherOptions(out PatcherOptions patcherOptions)
		{
			return PatcherLib_GetPatcherOptions(out patcherOptions);
		}

		public bool SetPatcherOptions(PatcherOptions patcherOptions)
		{
			// The struct is passed by ref from the parameter copy, so the caller's own
			// PatcherOptions value is left as it was whatever the library writes back.
			return PatcherLib_SetPatcherOptions(ref patcherOptions);
		}

		public bool GetDefaultPackageOptions(out PatcherPackageOptions packageOptions)
		{
			return PatcherLib_GetDefaultPackageOptions(out packageOptions);
		}

		public bool GetPackageOptions(string packageName, out PatcherPackageOptions packageOptions)
		{
			return PatcherLib_GetPackageOptions(packageName, out packageOptions);
		}

		public bool SetPackageOptions(string packageName, PatcherPackageOptions packageOptions)
		{
			return PatcherLib_SetPackageOptions(packageName, ref packageOptions);
		}


		public bool GetActive(string packageName, out int active)
		{
			return PatcherLib_GetActive(packageName, out active);
		}
		public bool SetActive(string packageName, int active)
		{
			return PatcherLib_SetActive(packageName, active);
		}


		public bool GetPackageTotalFiles(string packageName, out int totalFiles)
		{
			return PatcherLib_GetPackageTotalFiles(packageName, out totalFiles);
		}

		public bool GetPackageFileInfoByIndex(string packageName, int index, out PatcherFileInfo fileInfo)
		{
			return PatcherLib_GetPackageFileInfoByIndex(packageName, index, out fileInfo);
		}

		public bool GetPackageFileInfoByName(string packageName, string fileName, out PatcherFileInfo fileInfo)
		{
			return PatcherLib_GetPackageFileInfoByName(packageName, fileName, out fileInfo);
		}



		// Package List management functions

		public bool AddPackageList(string packageListName,
				string packageListURL)
		{
			PatcherPackageOptions packageOptions;

			// Follows the same default-options pattern as AddPackage, with no output path
			// involved.
			GetDefaultPackageOptions(out packageOptions);

			return PatcherLib_AddPackageList(packageListName,
					packageListURL, ref packageOptions);
		}

		public bool AddPackageListOptions(string packageListName,
				string packageListURL,
				PatcherPackageOptions packageOptions)
		{
			return PatcherLib_AddPackageList(packageListName,
					packageListURL, ref packageOptions);
		}

		public bool RemovePackageList(string packageListName)
		{
			return PatcherLib_RemovePackageList(packageListName);
		}

		public bool GetPackageListOptions(string packageListName, out PatcherPackageOptions packageOptions)
		{
			return PatcherLib_GetPackageListOptions(packageListName, out packageOptions);
		}

		public bool SetPackageListOptions(string packageListName, PatcherPackageOptions packageOptions)
		{
			return PatcherLib_SetPackageListOptions(packageListName, ref packageOptions);
		}


		// Download management functions

		public bool AddDownload(string downloadName,
				string metaUrl,
				string outputPath,
				string authorizationURL)
		{
			PatcherPackageOptions packageOptions;

			// Default package options fill in as in AddPackage, and authorizationURL is passed to
			// the library as given.
			GetDefaultPackageOptions(out packageOptions);

			return PatcherLib_AddDownload(downloadName, metaUrl,
					outputPath, authorizationURL, ref packageOptions);
		}

		public bool AddDownloadOptions(string downloadName,
				string metaUrl,
				string outputPath,
				string authorizationURL,
				PatcherPackageOptions packageOptions)
		{
			return PatcherLib_AddDownload(downloadName, metaUrl,
					outputPath, authorizationURL, ref packageOptions);
		}

		public bool RemoveDownload(string downloadName)
		{
			return PatcherLib_RemoveDownload(downloadName);
		}

		public bool GetDownloadOptions(string downloadName, out PatcherPackageOptions packageOptions)
		{
			return PatcherLib_GetDownloadOptions(downloadName, out packageOptions);
		}

		public bool SetDownloadOptions(string downloadName, PatcherPackageOptions packageOptions)
		{
			return PatcherLib_SetDownloadOptions(downloadName, ref packageOptions);
		}

		public bool GetDownloadActive(string downloadName, out bool active)
		{
			return PatcherLib_GetDownloadActive(downloadName, out active);
		}
		public bool SetDownloadActive(string downloadName, bool active)
		{
			return PatcherLib_SetDownloadActive(downloadName, active);
		}



		// User handle management:
		public bool GetUserHandle(out int userHandle)
		{
			return PatcherLib_GetUserHandle(out userHandle);
		}
		public bool SetUserHandle(int userHandle)
		{
			return PatcherLib_SetUserHandle(userHandle);
		}


		public void ProcessEvents()
		{
			PatcherLib_ProcessEvents();
		}


		~Patcher()
		{
			// Runs on the finalizer thread and passes false. Because Dispose(bool) does not branch
			// on that flag, finalization performs the same PatcherLib_Remove as an explicit
			// Dispose.
			Dispose(false);
		}

		public void Dispose()
		{
			// Finalization is not suppressed here, so the finalizer still runs later and returns
			// at the _isDisposed check.
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed)
				return;

			if (_isInitialized)
			{
				// Remove runs before the holder is dropped, so the delegates the library may still
				// call stay reachable while it shuts down.
				PatcherLib_Remove();

				_callbackHolder = null;

				_isInitialized = false;
			}

			// Set whether or not Init ever succeeded, so an uninitialized instance is also marked
			// disposed after one call.
			_isDisposed = true;
		}
	}
}
