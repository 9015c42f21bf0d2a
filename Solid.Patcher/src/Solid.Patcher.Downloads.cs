using System;
using System.Runtime.InteropServices;

namespace Solid.Patcher
{
	/// <summary>
	/// Defines the status of the download.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct DownloadStatus
	{
		/// <summary>
		/// Tells what state the patcher is in.
		/// </summary>
		public DownloadStates State;

		/// <summary>
		/// Receives the number of download packages that are currently active.
		/// </summary>
		public int Active;

		/// <summary>
		/// Receives the total number of bytes that will be downloaded.
		/// </summary>
		public UInt64 TotalBytes;

		/// <summary>
		/// Receives the number of bytes left to download.
		/// </summary>
		public UInt64 BytesLeft;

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

		/// <summary>
		/// Receives the check point.
		/// </summary>
		public int CheckCurrentPiece;

		/// <summary>
		/// Receives the total number of pieces.
		/// </summary>
		public int TotalPieces;

		/// <summary>
		/// Receives the information about a fault download piece length
		/// </summary>
		public int PieceLength;
	}

	/// <summary>
	/// Sequential ANSI layout lets this struct be filled by native code. Name is a fixed 320-byte
	/// buffer, so a longer name is truncated to 319 characters plus the terminator. Complete
	/// marshals by default as a 4-byte Win32 BOOL rather than as a single byte.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
	public struct PatcherFileInfo
	{
		/// <summary>
		/// Receives the file name.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 320 )]
		public string Name;

		/// <summary>
		/// Receives the file size.
		/// </summary>
		public UInt64 Size;

		/// <summary>
		/// Receives the number of bytes remaining to download.
		/// </summary>
		public UInt64 BytesLeft;

		/// <summary>
		///  Receives true if a file is complete; false otherwise.
		/// </summary>
		public bool Complete;
	}
}
