using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace SeldeNix {

    /// <summary>
    /// Keeps every cell in one binary file under persistentDataPath. The layout is: 4 header chars,
    /// a uint version, an int cell count, the index entries (name, crc, UTC ticks, compressed size,
    /// raw size), then each cell's bytes in index order.
    /// </summary>
    public class LocalStorage: StorageBase {
        private bool isUploading;
        private bool isDownloading;

        /// <summary>
        /// Written and read with UTF8. These are ASCII chars, so each takes one byte.
        /// </summary>
        private static char[] HeaderID = { 'L', 'S', 'F', '\0' };
        private static uint FileVersion = 0;

        private string DataFilePath {
            get { return Path.Combine(Application.persistentDataPath, "GaldevelStorage.lsf"); }
        }

        public override bool IsConnected {
            get { return true; }
        }

        public override bool IsUploading {
            get { return isUploading; }
        }

        public override bool IsDownloading {
            get { return isDownloading; }
        }

        public override void Initialize() {
            // Nothing to do
        }

        public override void Deinitialize() {
            // Nothing to do
        }

        /// <summary>
        /// Loading comes first so that saving does not overwrite cells that exist only in the file.
        /// If loading fails, nothing is saved and isSynchronized is left unchanged, so the existing
        /// file is not rewritten.
        /// </summary>
        public override IEnumerator Synchronize() {
            // Load and save binary storage file
            isDownloading = true;
            bool loaded = Load();
            isDownloading = false;
            if (!loaded)
                yield break;

            isUploading = true;
            Save();
            isUploading = false;

            isSynchronized = true;
            yield break;
        }

        /// <summary>
        /// With no file yet there is nothing to merge, so success is returned. Any exception while
        /// reading is logged and reported as failure.
        /// </summary>
        private bool Load() {
            if (File.Exists(DataFilePath)) {
                try {
                    using (FileStream fs = File.OpenRead(DataFilePath))
                        using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8)) {
                        // Read and verify header ID and file version
                        char[] headerID = br.ReadChars(4);
                        if (headerID[0] != HeaderID[0] || headerID[1] != HeaderID[1] ||
                            headerID[2] != HeaderID[2] || headerID[3] != HeaderID[3]) {
                            Debug.LogError("Invalid header ID in local storage file. Found: " + new string(headerID));
                            return false;
                        }
                        uint fileVersion = br.ReadUInt32();
                        if (fileVersion > FileVersion) {
                            Debug.LogError("Unsupported file version for local storage file. " +
                                        "Found: " + fileVersion + " Expected: " + FileVersion);
                            return false;
                        }

                        // Prepare cell read lists
                        List<Cell> allCells = new List<Cell>();
                        List<int> cellsToRead = new List<int>();

                        // Create or find cells from index
                        int cellCount = br.ReadInt32();
                        for (int i = 0; i < cellCount; i++) {
                            string cellName = br.ReadString();
                            uint crc = br.ReadUInt32();
                            DateTime date = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
                            int compressedSize = br.ReadInt32();
                            int size = br.ReadInt32();

                            Cell cell = GetCell(cellName);
                            if (cell != null) {
                                // Replace item in place
                                allCells.Add(cell);

                                cell.storageCrc = crc;
                                cell.storageDate = date;
                                cell.storageSize = size;
                                cell.storageCompressedSize = compressedSize;

                                // A known cell is reloaded only if NeedsDownloading. Otherwise its
                                // blob is skipped below.
                                if (cell.NeedsDownloading) {
                                    // We'll need to load cell data
                                    cellsToRead.Add(i);
                                }
                            }
                            else {
                                // Create that cell
                                cell = CreateCell(cellName, crc, date, size, compressedSize);
                                allCells.Add(cell);

                                // We'll need to load cell data
                                cellsToRead.Add(i);
                            }
                        }

                        // Read in cell data
                        for (int i = 0; i < cellCount; i++) {
                            Cell cell = allCells[i];
                            if (cellsToRead.Contains(i)) {
                                // Load data
                                byte[] cellDataCompressed = new byte[cell.storageCompressedSize];
                                int bytesRead = br.Read(cellDataCompressed, 0, cellDataCompressed.Length);
                                if (bytesRead != cellDataCompressed.Length)
                                    throw new Exception("Stream ended before file reading was finished.");

                                // Assign cell data
                                if (cell.storageCompressedSize < cell.storageSize) {
                                    cell.cellData = DecompressData(cellDataCompressed, 0, cellDataCompressed.Length);
                                }
                                else {
                                    cell.cellData = cellDataCompressed;
                                }
                                cell.localCrc = cell.storageCrc;
                                cell.localDate = cell.storageDate;
                            }
                            else {
                                // We already should have this cell's expected data, so seek through
                                fs.Seek(cell.storageCompressedSize, SeekOrigin.Current);
                            }
                        }
                    }

                    // Recalculate local and storage size
                    RecalculateSize();

                    return true;
                }
                catch (Exception ex) {
                    Debug.LogException(ex);
                    return false;
                }
            }
            return true; // Nothing to load from
        }

        /// <summary>
        /// Does nothing unless some cell is updated. Otherwise File.Create truncates the file and
        /// rewrites it from the alive cells.
        /// </summary>
        private bool Save() {
            // Check updated cells
            Cell[] updatedCells = GetUpdatedCells();
            if (updatedCells == null || updatedCells.Length == 0)
                return true; // Nothing needs saving

            // Get cells needing saving, including those flagged as deletions
            Cell[] aliveCells = GetAliveCells();

            try {
                using (FileStream fs = File.Create(DataFilePath))
                    using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8)) {
                    // Header ID and File version
                    bw.Write(HeaderID, 0, 4);
                    bw.Write(FileVersion);

                    // Index of all "alive" cells
                    bw.Write(aliveCells.Length); // Write count specifically as not all updated cells
                    for (int i = 0; i < aliveCells.Length; i++) {
                        Cell cell = aliveCells[i];

                        // Compress it
                        byte[] raw = cell.cellData;
                        byte[] compressed = CompressData(raw, 0, raw.Length);
                        // Ties keep the raw bytes. The loader decompresses only when the
                        // compressed size is smaller than the raw size.
                        if (compressed.Length >= raw.Length)
                            compressed = raw; // Don't bother w/ compression

                        cell.storageSize = raw.Length; // Keep track of these sizes
                        cell.storageCompressedSize = compressed.Length;
                        // The index must be fully written before any data, so the chosen bytes are
                        // held here between the two passes.
                        cell.cellCompressedData = compressed; // Store in cell temporarily

                        // Write index info
                        bw.Write(cell.cellName);
                        bw.Write(cell.localCrc);
                        bw.Write(cell.localDate.Ticks); // DateTime won't serialize apparently
                        bw.Write(cell.storageCompressedSize);
                        bw.Write(cell.storageSize);          // Uncompressed size
                    }

                    // Data for all alive cells
                    for (int i = 0; i < aliveCells.Length; i++) {
                        Cell cell = aliveCells[i];
                        byte[] compressed = cell.cellCompressedData;

                        // Write data
                        bw.Write(compressed, 0, compressed.Length);
                        cell.cellCompressedData = null; // Just to be sure

                        // Mark it as "saved" by updating cached crc and date
                        cell.storageCrc = cell.localCrc;
                        cell.storageDate = cell.localDate;
                    }
                }

                // Clean out dead cells, since we just saved
                RemoveDeadCells();

                // Recalculate local and storage sizes
                RecalculateSize();

                return true;
            }
            catch (Exception ex) {
                Debug.LogException(ex);
                return false;
            }
        }
    }
} // namespace SeldeNix
