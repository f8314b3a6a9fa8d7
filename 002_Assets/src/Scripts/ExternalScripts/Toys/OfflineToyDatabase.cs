/*
 * Resolves 32-bit toy codes, or their text form, to ToyType values. Lookups go through a per-code
 * cache, then debug registrations, then deflate-compressed chunk resources named toys_N under
 * OfflineToyDatabase, where N comes from bits 20 to 27 of the code. Only one chunk stream is held
 * at a time in static state, so lookups that alternate between chunks reload each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;
using Toys;
using UnityEngine;
using Object = UnityEngine.Object;

public static class OfflineToyDatabase
{

    /// <summary>
    /// Filled by GetToy with every result, unknown included, keyed by the masked code.
    /// </summary>
    private static Dictionary<uint, ToyType> cache = new Dictionary<uint, ToyType>();

    private static Dictionary<uint, ToyType> debugToys = new Dictionary<uint, ToyType>();

    private static string binaryDirPath = "OfflineToyDatabase";

    private static int currentChunkIndex = -1;
    private static MemoryStream currentChunkStream = null;

    #region Converters

    public static string ToyTypeString(ToyType type) {
        return type.ToString().ToLower();
    }

    public static ToyType StringToyType(string type) {
        return (ToyType)Enum.Parse(typeof(ToyType), type.ToUpper(), true);
    }

    /// <summary>
    /// Encodes the code's four BitConverter bytes; limitSix drops the partial seventh character,
    /// leaving 6 characters for the low 30 bits.
    /// </summary>
    public static string Code32ToString(uint code, bool limitSix) {
        var bytes = BitConverter.GetBytes(code);
        return Base32.GetStringFromBase32(bytes, limitSix);
    }

    public static uint StringToCode32(string encodedCode) {
        var bytes = Base32.GetBytesFromBase32(encodedCode);
        // A 7-character code decodes to 5 bytes, of which only the first 4 are kept; shorter input
        // leaves the upper bytes zero.
        int diff = Mathf.Min(4, bytes.Length);
        var bytes32 = new byte[4];
        for(int i = 0; i < diff; i++) {
            bytes32[i] = bytes[i];
        }
        return BitConverter.ToUInt32(bytes32, 0);
    }

    #endregion

    #region Database Functions

    /// <summary> </summary>
    /// <param name="code"> publicCode </param>
    public static ToyType GetToy(string code) {
        var id = StringToCode32(code);
        return GetToy(id, true);
    }

    /// <summary>
    /// </summary> <param name="code"> publicCode as an uint32 </param>
    public static ToyType GetToy(uint code, bool legacy = false, bool ignoreCache = false) {
        // The cache is read with the code as passed but written below under the masked code;
        // ignoreCache skips only the read.
        if(cache.ContainsKey(code) && !ignoreCache) {
            return cache[code];
        }

        // legacy is forced to true, so every lookup keeps only the low 30 bits: 0xC0000005 becomes
        // 5.
        legacy = true;

        if(legacy) {
            code &= 1073741823;
        }
        var type = ToyType.unknown;
        SearchToy(code, legacy, out type);

        cache[code] = type;
        return type;
    }

    private static bool SearchToy(string toyCode, out ToyType toyType) {
        var id = StringToCode32(toyCode);
        return SearchToy(id, true, out toyType);
    }

    private static bool SearchToy(uint toyCode, bool legacy, out ToyType toyType) {
        // Debug registrations are checked before any chunk and are keyed by their unmasked codes.
        if(debugToys.TryGetValue(toyCode, out toyType)) {
            return true;
        }

        toyType = ToyType.unknown;
        // For code 0x00312345, shifting right by 20 gives 3, so chunk toys_3 is searched.
        var chunkIndex = (byte)((toyCode >> 20) & 255);
        LoadBinaryChunk(chunkIndex);

        var wasFound = false;

        if(currentChunkStream != null) {
            var codeBytes = new byte[4];
            // Rewinds so the shared stream can be scanned again; its first 4 bytes are read past,
            // and the compressed data follows them.
            currentChunkStream.Seek(0, SeekOrigin.Begin);
            currentChunkStream.Read(codeBytes, 0, 4);

            // The final true keeps the chunk stream open when the reader and deflate stream are
            // disposed, so later searches can reuse it.
            using(var deflateStream = new DeflateStream(currentChunkStream, CompressionMode.Decompress, CompressionLevel.BestCompression, true)) {
                using(var chunkReader = new BinaryReader(deflateStream)) {
                    // Layout: a 32-bit scene count, then per scene a ToyType byte, a code-count
                    // byte and that many 32-bit codes, scanned linearly until the first match.
                    var numScenes = chunkReader.ReadInt32();
                    for(var sceneIndex = 0; sceneIndex < numScenes; sceneIndex++) {
                        var sceneType = (ToyType)chunkReader.ReadByte();
                        var numCodes = chunkReader.ReadByte();
                        for(var codeIndex = 0; codeIndex < numCodes; codeIndex++) {
                            var code = chunkReader.ReadUInt32();
                            if(legacy) {
                                code &= 1073741823; //remove protection bit
                            }
                            if(code == toyCode) {
                                wasFound = true;
                                toyType = sceneType;
                                break;
                            }
                        }
                        if(wasFound) break;
                    }
                }
            }
        }
        return wasFound;
    }

    private static void LoadBinaryChunk(byte chunkIndex) {
        // currentChunkIndex is updated even when the resource is missing, so lookups in that chunk
        // return unknown without reloading until another chunk is loaded.
        if(currentChunkIndex != chunkIndex) { //this if check allows us to not load chunks that we don't have to
            if(currentChunkStream != null) //lets do some memory management
            {
                currentChunkStream.Close();
                currentChunkStream.Dispose();
                currentChunkStream = null;
            }
            currentChunkIndex = chunkIndex;
            var chunkResourceName = string.Format("toys_{0}", currentChunkIndex);
            var toyBase = Resources.Load(binaryDirPath + "/" + chunkResourceName) as TextAsset;
            if(toyBase != null) {
                currentChunkStream = new MemoryStream(toyBase.bytes);
                Resources.UnloadAsset(toyBase);
            }
            else {
                Debug.LogWarning("Unable to find offline binary toy database chunk index " + chunkIndex);
            }
        }
    }

    #endregion

    #region Deprecated/Debug

    public static void RegisterToys(string[] toyFiles) {
        // Each line holds a type name followed by codes separated by commas or semicolons; an
        // empty code ends the line, the first registration of a code wins, and an unrecognised
        // type name makes Enum.Parse throw.
        debugToys.Clear();

        for(int i = 0; i < toyFiles.Length; i++) {
            var toyBase = Resources.Load(toyFiles[i]) as TextAsset;
            if(toyBase != null) {
                var lines = toyBase.text.Split('\n');
                foreach(var split in lines) {

                    var elems = split.Trim().Split(new char[] {
                        ',', ';'
                    });

                    if(elems.Length > 1) {
                        var toyTypeStr = elems[0];

                        for(var j = 1; j < elems.Length; j++) {
                            var codeStr = elems[j];

                            if(codeStr.Length == 0) {
                                break;
                            }

                            var code = StringToCode32(codeStr);
                            var toyType = StringToyType(toyTypeStr);

                            if(!debugToys.ContainsKey(code)) {
                                debugToys.Add(code, toyType);
                            }
                        }
                    }
                }
            }
        }
    }

    public static void GenerateRandomToys(uint startID, uint endID) {
        var toyTypes = Enum.GetValues(typeof(ToyType)) as ToyType[];
        for(uint i = startID; i <= endID; i++) {
            // Random.Range with ints excludes the upper bound, and starting at 1 means the first
            // enum value is never chosen; Dictionary.Add throws if an id is already registered.
            var random = UnityEngine.Random.Range(1, toyTypes.Length);
            debugToys.Add(i, toyTypes[random]);
        }
    }

    //NOTE: There has to be a low amount to test because it takes so long :(.
    public static void TestGettingToys(uint fromBetween, uint toBetween, int count = 10000) {
        var toyType = string.Empty;
        for(var i = 0; i < count; i++) {
            var toy = (uint)UnityEngine.Random.Range((float)fromBetween, (float)toBetween);
            toyType = GetToy(toy).ToString();
        }
        Debug.Log("Last toy of test: " + toyType);
    }

    public static void DoTest() {
        GenerateRandomToys(0, 300000);
        TestGettingToys(0, 300000, 10000);
    }

    #endregion

}
