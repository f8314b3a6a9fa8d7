using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;

namespace SeldeNix
{
	/// <summary>
	/// This is the base class for all storages. It handles cell reading, writing,
	/// and does a basic synchronization that works regardless of the storage type.
	/// 
	/// Synchronization is performed by calling Synchronize, but it is up to the user
	/// of the storage when synchronization should be performed.
	/// </summary>
	/// <remarks>
	/// This is a hugely important part of the synchronization library and tons of care
	/// should be taken before any changes are done to the algorithms in here! Do not change
	/// if you don't fully understand every line of code here!
	/// </remarks>
	public abstract class StorageBase
	{
		protected bool isSynchronized;
		private long totalSize;
		private long totalLocalSize;
		/// <summary>
		/// Keys are always lower-cased cell names, so every lookup must lower-case first and names
		/// differing only in case share one cell. Deleted cells stay in here until RemoveDeadCells
		/// runs.
		/// </summary>
		private Dictionary<string, Cell> storageCells = new Dictionary<string, Cell>();

		/// <summary>
		/// Returns true when there is connection to the storage, false otherwise.
		/// </summary>
		public abstract bool IsConnected { get; }

		/// <summary>
		/// Returns true when the storage is uploading cells to storage, false otherwise.
		/// </summary>
		public abstract bool IsUploading { get; }

		/// <summary>
		/// Returns true when the storage is downloading cells from the storage, false otherwise.
		/// </summary>
		public abstract bool IsDownloading { get; }

		/// <summary>
		/// Returns true when the storage is in any way synchronizing, be that downloading or uploading.
		/// </summary>
		public bool IsSynchronizing { get { return IsUploading || IsDownloading; } }

		/// <summary>
		/// Returns true when the storage is synchronized, and no changes have been made to
		/// the cells since the last time it was synchronized. Will return false if the storage
		/// hasn't been synchronized even once since intialization.
		/// </summary>
		public bool IsSynchronized { get { return isSynchronized; } }

		/// <summary>
		/// Returns the amount of bytes used by the storage.
		/// </summary>
		public long StorageSize { get { return totalSize; } }

		/// <summary>
		/// Returns the amount of bytes used by the local cells.
		/// </summary>
		public long LocalSize { get { return totalLocalSize; } }

		/// <summary>
		/// Called to initialize the storage once.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// Called to deinitialize the storage once.
		/// </summary>
		public abstract void Deinitialize();

		/// <summary>
		/// Called to implement synchronization by all derived necessities. Return
		/// dummy coroutine (not null) if nothing gets synchronized.
		/// </summary>
		public abstract IEnumerator Synchronize();

		/// <summary>
		/// Returns true if the storage contains a cell with the specified name.
		/// </summary>
		/// <param name="cellName">Name of the cell to query for.</param>
		/// <returns>Returns true if cell was found, false otherwise</returns>
		public bool DoesCellExist(string cellName)
		{
			// A cell marked deleted is still reported here until RemoveDeadCells drops it. A null
			// name throws from ToLower.
			return storageCells.ContainsKey(cellName.ToLower());
		}

		/// <summary>
		/// Gets the cell data from the cell with the specified name, returns null if the
		/// cell specified doesn't exist. Result may also be null if the cell
		/// contains no data, call <see cref="DoesCellExist"/> to check if a cell exists.
		/// </summary>
		/// <param name="cellName">Name of cell to return data of</param>
		/// <returns>Returns the value of the cell, or null if not available/cell not found</returns>
		public byte[] GetCellData(string cellName)
		{
			Cell cell;
			if (storageCells.TryGetValue(cellName.ToLower(), out cell))
			{
				return cell.cellData;
			}
			return null;
		}

		/// <summary>
		/// Atempts to get the value of a cell, will return false if the cell with
		/// the specified name doesn't exist. Otherwise it returns true.
		/// </summary>
		/// <param name="cellName">Name of cell to return data of</param>
		/// <param name="cellData">Variable to store the cell data in</param>
		public bool TryGetCellData(string cellName, out byte[] cellData)
		{
			Cell cell;
			if (storageCells.TryGetValue(cellName.ToLower(), out cell))
			{
				cellData = cell.cellData;
				return true;
			}
			cellData = null;
			return false;
		}

		/// <summary>
		/// Gets the cell data from the cell with the specified name, decoding
		/// the data into a string, using the UTF8 encoding, returns null if the
		/// cell specified doesn't exist.
		/// </summary>
		/// <param name="cellName">Name of cell to query for.</param>
		/// <returns>Returns the decoded cell contents, or null if the cell was not found.</returns>
		public string GetCellDataString(string cellName)
		{
			return GetCellDataString(cellName, Encoding.UTF8);
		}

		/// <summary>
		/// Gets the cell data from the cell with the specified name, decoding
		/// the data into a string, using the specified encoding, returns null if the
		/// cell specified doesn't exist.
		/// </summary>
		/// <param name="cellName">Name of cell to query for.</param>
		/// <param name="encoding">Encoding to convert the raw bytes into a string with.</param>
		/// <returns>Returns the decoded cell contents, or null if the cell not not found.</returns>
		public string GetCellDataString(string cellName, Encoding encoding)
		{
			byte[] data;
			if (TryGetCellData(cellName, out data))
			{
				// A cell created by CreateCell from storage details has no data until downloaded,
				// so an existing cell can still yield null.
				if (data != null)
				{
					return encoding.GetString(data);
				}
				else
				{
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Atempts to get the value of a cell as a string, will return false if the cell with
		/// the specified name doesn't exist. Otherwise it returns true.
		/// </summary>
		/// <param name="cellName">Name of cell to return data of</param>
		/// <param name="cellData">Variable to store the cell data in</param>
		public bool TryGetCellDataString(string cellName, out string cellData)
		{
			return TryGetCellDataString(cellName, Encoding.UTF8, out cellData);
		}

		/// <summary>
		/// Atempts to get the value of a cell as a string with the specified encoding,
		/// will return false if the cell with the specified name doesn't exist.
		/// Otherwise it returns true.
		/// </summary>
		/// <param name="cellName">Name of cell to return data of</param>
		/// <param name="cellData">Variable to store the cell data in</param>
		/// <param name="encoding">Encoding to use when converting the bytes into a string.</param>
		public bool TryGetCellDataString(string cellName, Encoding encoding, out string cellData)
		{
			byte[] data;
			if (TryGetCellData(cellName, out data))
			{
				if (data != null)
				{
					cellData = encoding.GetString(data);
				}
				else
				{
					cellData = null;
				}
				// True means the cell exists, not that it has content; cellData may still be null.
				return true;
			}
			cellData = null;
			return false;
		}

		/// <summary>
		/// Overwrites the contents of the cell with the specified name
		/// and set the contents of the cell to the specified value.
		/// The cell is created locally if it doesn't exist yet.
		/// Neither the cell name nor the data may be null.
		/// </summary>
		public bool Upload(string cellName, byte[] data)
		{
			if (cellName == null)
			{
				throw new ArgumentNullException("cellName", "The cell name cannot be null.");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data", "The data cannot be null.");
			}
			// Lower-cased once so the key and the new cell's own name agree.
			cellName = cellName.ToLower();
			Cell cell;
			if (!storageCells.TryGetValue(cellName, out cell))
			{
				// This is where we create new cells locally, to upload them to the storage later.
				cell = new Cell(cellName);
				storageCells.Add(cellName, cell);
			}
			// Uploading to a deleted cell brings it back.
			cell.isDeleted = false;
			// Stamping the local date makes NeedsUploading (localDate > storageDate) pick this
			// cell up.
			cell.localDate = DateTime.UtcNow;
			cell.localCrc = CalculateCRC(data);
			cell.cellData = data;
			// Writing the same bytes storage already holds leaves the flag as it was; this method
			// only ever clears it.
			if (cell.localCrc != cell.storageCrc)
			{
				isSynchronized = false;
			}
			// Totals are rebuilt over all cells on every call, so each write costs one pass over
			// the dictionary.
			RecalculateSize();
			return true;
		}

		/// <summary>
		/// Same as upload, but works with strings. Will use UTF8 encoding when converting
		/// the string into bytes. See <see cref="Upload"/>
		/// </summary>
		public bool Upload(string cellName, string data)
		{
			return Upload(cellName, data, Encoding.UTF8);
		}

		/// <summary>
		/// Same as upload, but works with strings. Uses the specified encoding
		/// to convert the string into bytes.
		/// </summary>
		public bool Upload(string cellName, string data, Encoding encoding)
		{
			if (cellName == null)
			{
				throw new ArgumentNullException("cellName", "The cell name cannot be null.");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data", "The data cannot be null.");
			}
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding", "The encoding cannot be null.");
			}
			byte[] bytes = encoding.GetBytes(data);
			return Upload(cellName, bytes);
		}

		public bool Upload(string cellName, StringBuilder data)
		{
			return Upload(cellName, data.ToString(), Encoding.UTF8);
		}

		/// <summary>
		/// Marks the cell with the specified name as deleted.
		/// The cell may still exist in the storage until the next synchronization.
		/// </summary>
		/// <param name="cellName">Name of cell to delete</param>
		public bool DeleteCell(string cellName)
		{
			Cell cell = GetCell(cellName);
			if (cell != null)
			{
				// Only flagged, so the deletion can still be pushed on the next sync; the entry is
				// removed later by RemoveDeadCells.
				cell.isDeleted = true;
				isSynchronized = false;
				RecalculateSize();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the cell with the specified name.
		/// </summary>
		/// <param name="cellName">Name of cell to query for.</param>
		/// <returns>Returns cell if found, null otherwise</returns>
		protected Cell GetCell(string cellName)
		{
			Cell cell;
			if (storageCells.TryGetValue(cellName.ToLower(), out cell))
			{
				return cell;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a list of all cells that has local changes
		/// </summary>
		protected Cell[] GetUpdatedCells()
		{
			List<Cell> cells = new List<Cell>();
			foreach (var cell in storageCells)
			{
				if (cell.Value.NeedsUploading)
				{
					cells.Add(cell.Value);
				}
			}
			// Returns null rather than an empty array when nothing matches, so callers must check
			// for null.
			if (cells.Count > 0)
			{
				return cells.ToArray();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a list of cells that are in need of downloading
		/// data from the storage (are outdated).
		/// </summary>
		protected Cell[] GetOutdatedCells()
		{
			List<Cell> cells = new List<Cell>();
			foreach (var cell in storageCells)
			{
				// Deleted cells count as up to date and so are never listed here.
				if (!cell.Value.IsUpToDate)
				{
					cells.Add(cell.Value);
				}
			}
			if (cells.Count > 0)
			{
				return cells.ToArray();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns all cells, including the ones that have been deleted.
		/// </summary>
		protected Cell[] GetAllCells()
		{
			// Unlike the other getters, this returns an empty array, not null, when there are no
			// cells.
			Cell[] cells = new Cell[storageCells.Count];
			storageCells.Values.CopyTo(cells, 0);
			return cells;
		}

		/// <summary>
		/// Returns all cells that aren't dead (cells that haven't been deleted).
		/// </summary>
		protected Cell[] GetAliveCells()
		{
			List<Cell> cells = new List<Cell>();
			foreach (var cell in storageCells)
			{
				if (!cell.Value.isDeleted)
				{
					cells.Add(cell.Value);
				}
			}
			if (cells.Count > 0)
			{
				return cells.ToArray();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Deletes all cells that has been marked as dead (deleted).
		/// </summary>
		protected void RemoveDeadCells()
		{
			// Keys are collected first because removing from a Dictionary while enumerating it
			// throws.
			List<string> cellsToRemove = new List<string>();
			foreach (var cell in storageCells)
			{
				if (cell.Value.isDeleted)
				{
					cellsToRemove.Add(cell.Key);
				}
			}
			foreach (var cellName in cellsToRemove)
			{
				storageCells.Remove(cellName);
			}
		}

		/// <summary>
		/// Creates a storage cell for a cell that wasn't previously available locally.
		/// </summary>
		protected Cell CreateCell(string cellName, uint cellCrc, DateTime cellDate, int cellSize, int cellCompressedSize)
		{
			cellName = cellName.ToLower();

			// The local side keeps its defaults (localCrc 0, localDate MinValue, no data), so
			// NeedsDownloading is true whenever cellCrc is not 0.
			Cell cell = new Cell(cellName);
			cell.storageCrc = cellCrc;
			cell.storageDate = cellDate;
			cell.storageSize = cellSize;
			cell.storageCompressedSize = cellCompressedSize;
			// The indexer replaces any existing cell with this name, dropping its local data and
			// state.
			storageCells[cellName] = cell;
			return cell;
		}

		/// <summary>
		/// Called when cell contents or size has changed.
		/// </summary>
		protected void RecalculateSize()
		{
			totalSize = 0;
			totalLocalSize = 0;
			foreach (var cell in storageCells)
			{
				// Storage size includes deleted cells; local size skips deleted cells and cells
				// without data.
				totalSize += cell.Value.storageSize;

				if (!cell.Value.isDeleted && cell.Value.cellData != null)
				{
					totalLocalSize += cell.Value.cellData.Length;
				}
			}
		}

		/// <summary>
		/// Calculate the CRC on the passed in binary blob.
		/// </summary>
		/// <param name="data">Bytes to calculate CRC of</param>
		/// <returns>Returns the CRC for the specified binary data</returns>
		protected static uint CalculateCRC(byte[] data)
		{
			return (uint)CRC32.Compute(data);
		}

		/// <summary>
		/// Compresses a blob of data using zLib with maximum compression.
		/// </summary>
		/// <param name="data">Data to compress</param>
		/// <returns>Returns a compressed blob of data</returns>
		protected static byte[] CompressData(byte[] data, int offset, int count)
		{
			MemoryStream stream = new MemoryStream();
			// The final true leaves the MemoryStream open after the DeflateStream is disposed, so
			// the compressed bytes can still be read back.
			using (DeflateStream compressionStream = new DeflateStream(stream, CompressionMode.Compress, CompressionLevel.BestCompression, true))
			{
				compressionStream.Write(data, offset, count);
				compressionStream.Flush();
				compressionStream.Close();
			}
			byte[] compressedData = new byte[stream.Length];
			// Writing left the position at the end, so it is rewound before reading.
			stream.Seek(0, SeekOrigin.Begin);
			stream.Read(compressedData, 0, compressedData.Length);
			stream.Close();
			return compressedData;
		}

		/// <summary>
		/// Decompresses a blob of data that was compressed using zLib.
		/// </summary>
		/// <param name="data">Data to decompress</param>
		/// <returns>Returns a decompressed blob of data</returns>
		protected static byte[] DecompressData(byte[] data, int offset, int count)
		{
			MemoryStream inputStream = new MemoryStream(data, offset, count);
			MemoryStream outputStream = new MemoryStream();
			using (DeflateStream decompressStream = new DeflateStream(inputStream, CompressionMode.Decompress, CompressionLevel.BestCompression, true))
			{
				// The decompressed size is not known in advance, so output is read in 32 KB chunks
				// until Read returns 0.
				const int chunkSize = 32768;
				byte[] temp = new byte[chunkSize];
				int bytesRead;
				while ((bytesRead = decompressStream.Read(temp, 0, temp.Length)) > 0)
				{
					outputStream.Write(temp, 0, bytesRead);
				}
				decompressStream.Close();
			}
			inputStream.Close();
			byte[] decompressedData = new byte[outputStream.Length];
			outputStream.Seek(0, SeekOrigin.Begin);
			outputStream.Read(decompressedData, 0, decompressedData.Length);
			outputStream.Close();
			return decompressedData;
		}

		/// <summary>
		/// One entry per cell, holding the local side (data, localCrc, localDate) and the storage
		/// side (storageCrc, storageDate, sizes). A live cell with differing CRCs needs uploading
		/// if localDate is later, otherwise downloading. A deleted cell always needs uploading and
		/// always counts as up to date. Example: after Upload, localDate is now and later than
		/// storageDate, so the cell uploads.
		/// </summary>
		protected class Cell
		{
			public readonly string cellName;
			public byte[] cellData;
			public uint localCrc;
			public uint storageCrc;
			public DateTime localDate;
			public DateTime storageDate;
			public int storageSize;
			public int storageCompressedSize;
			public bool isDeleted;
			public byte[] cellCompressedData;

			public Cell(string cellName)
			{
				this.cellName = cellName;
				this.cellData = null;
				this.localCrc = 0;
				this.storageCrc = 0;
				// MinValue makes any storage date count as the same or newer than an untouched
				// local side.
				this.localDate = DateTime.MinValue;
				this.storageDate = DateTime.MinValue;
				this.storageSize = 0;
				this.storageCompressedSize = 0;
				this.isDeleted = false;
				this.cellCompressedData = null;
			}

			/// <summary>
			/// If local cell differs from the one on storage (CRC's), but local date is newer,
			/// then we should upload it to storage.
			/// </summary>
			public bool NeedsUploading { get { return (localCrc != storageCrc && localDate > storageDate) || isDeleted; } }

			/// <summary>
			/// If local cell differs from the one on storage (CRC's), but local date
			/// is older than the one on storage, then we should downlaod the cell.
			/// </summary>
			public bool NeedsDownloading { get { return (localCrc != storageCrc && localDate <= storageDate); } }

			/// <summary>
			/// Cell is up to date when the CRC is the same, and the storage is at least as
			/// new as the local one.
			/// </summary>
			public bool IsUpToDate { get { return (localCrc == storageCrc && storageDate >= localDate) || isDeleted; } }
		}
	}
}
