/*
 * Keeps named integer counters in a static dictionary keyed by lower-cased names and saves them as
 * one binary blob in the Storage cell "game_resources". LoadResources replaces the dictionary from
 * that cell and sets HasLoaded. SaveResources writes a version, a count and key/value pairs,
 * uploads them, and queues a sync when Storage is not synchronized. Reading an unknown name
 * inserts it with value 0, so that entry is saved too.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;

public static class GameResources
{
	private static bool hasLoaded = false;
	public static bool HasLoaded { get { return hasLoaded; } }

	private const string StorageCellKey = "game_resources";
	private const int FormatVersion = 1;
	private static Dictionary<string, int> resources = new Dictionary<string, int>();

	public static int GetResource(string resourceName)
	{
		// Every access lowers the name first, so names are case-insensitive.
		resourceName = resourceName.ToLower();

		int resourceValue;
		// Missing names are inserted as 0, so even HasResource adds entries.
		if (!resources.TryGetValue(resourceName, out resourceValue))
		{
			resourceValue = 0;
			resources.Add(resourceName, resourceValue);
		}
		return resourceValue;
	}

	public static bool HasResource(string resourceName, int minValue)
	{
		int resourceValue = GetResource(resourceName);
		return (resourceValue >= minValue);
	}

	public static void SetResource(string resourceName, int newValue)
	{
		resourceName = resourceName.ToLower();
		resources[resourceName] = newValue;
	}

	public static void AddResource(string resourceName, int amount, int minValue = int.MinValue, int maxValue = int.MaxValue)
	{
		int resourceValue = GetResource(resourceName);
		// Summing in long stops int wraparound before the clamp: value int.MaxValue - 5 plus 10
		// gives 2147483652 as a long, which is clamped to maxValue rather than wrapping negative.
		long newValue = (long)resourceValue + (long)amount;
		if (newValue > maxValue)
		{
			newValue = maxValue;
		}
		else if (newValue < minValue)
		{
			newValue = minValue;
		}
		SetResource(resourceName, (int)newValue);
	}

	public static void LoadResources()
	{
		// The flag is set before reading, so it is true even when the cell is missing or its
		// version differs, which leaves the dictionary empty.
		hasLoaded = true;

		resources.Clear();

		byte[] data;
		if (Storage.TryGetCellData(StorageCellKey, out data))
		{
			using (var inputStream = new MemoryStream(data))
			{
				// Layout: Int32 version, Int32 count, then count pairs of a length-prefixed string
				// and an Int32, matching SaveResources.
				using (var reader = new BinaryReader(inputStream, Encoding.ASCII))
				{
					int version = reader.ReadInt32();
					if (version == FormatVersion)
					{
						int resourceCount = reader.ReadInt32();

						for (int i = 0;i < resourceCount;i++)
						{
							string resKey = reader.ReadString().ToLower();
							int resValue = reader.ReadInt32();

							resources.Add(resKey, resValue);
						}
					}
				}
			}
		}
	}

	public static void SaveResources()
	{
		byte[] data = null;

		using (var outputStream = new MemoryStream())
		{
			using (var writer = new BinaryWriter(outputStream, Encoding.ASCII))
			{
				writer.Write((int)FormatVersion);

				writer.Write((int)resources.Count);

				foreach (var kv in resources)
				{
					writer.Write(kv.Key.ToLower());
					writer.Write(kv.Value);
				}

				// Rewinding to the start lets Read copy the whole written stream into data.
				outputStream.Seek(0, SeekOrigin.Begin);

				data = new byte[outputStream.Length];
				outputStream.Read(data, 0, data.Length);
			}
		}
		
		if (Storage.Upload(StorageCellKey, data))
		{
			// Trigger a synchronization to make sure the data is saved.
			if (!Storage.IsSynchronized)
			{
				Storage.QueueSynchronize();
			}
		}
	}
}
