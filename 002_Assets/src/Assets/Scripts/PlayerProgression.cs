/*
 * Tracks completed stories per storybook, with every name lower-cased, and saves them as text in
 * the Storage cell "player_progress". Each storybook is one line of the form name:[story1,story2].
 * LoadProgression rebuilds the dictionary from this text through Storybook.Parse, and
 * SaveProgression writes it back through Storybook.Serialize, queuing a sync when needed. Queries
 * on an unknown storybook return false without creating it; only SetStoryCompleted creates one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public static class PlayerProgression
{
	/// <summary>
	/// Keys are lower-cased storybook names.
	/// </summary>
	private static Dictionary<string, Storybook> storybooks = new Dictionary<string, Storybook>();

	public class Storybook
	{
		private readonly string name;
		public Storybook(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }

		// Stories that the player has completed
		private List<string> completedStories = new List<string>();

		public bool HasCompletedStory(string storyName)
		{
			// The query is lowered before the lookup, so the check ignores case.
			return completedStories.Contains(storyName.ToLower());
		}

		public void SetStoryCompleted(string storyName)
		{
			storyName = storyName.ToLower();
			// The Contains check keeps each story once, in completion order, which is the order
			// Serialize writes.
			if (!completedStories.Contains(storyName))
			{
				completedStories.Add(storyName);
			}
		}

		public void Parse(string progression)
		{
			completedStories.Clear();

			// Only the first '[' and the first ']' count: "[a,,B]" yields "a" and "b", with the
			// empty entry dropped. Spaces are not trimmed, and text without a valid bracket pair
			// leaves the book empty.
			int s = progression.IndexOf('[');
			int e = progression.IndexOf(']');

			if (s >= 0 && e >= 0 && s < e)
			{
				// Remove brackets
				progression = progression.Substring(s + 1, e - s - 1);
				var storyParts = progression.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0;i < storyParts.Length;i++)
				{
					SetStoryCompleted(storyParts[i]);
				}
			}
		}

		public void Serialize(StringBuilder builder)
		{
			builder.Append('[');
			for (int i = 0;i < completedStories.Count;i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}

				builder.Append(completedStories[i]);
			}
			builder.Append(']');
		}
	}

	private const string StorageCellKey = "player_progress";

	public static Storybook GetStorybookProgression(string storybookName)
	{
		Storybook storybook;
		if (storybooks.TryGetValue(storybookName.ToLower(), out storybook))
		{
			return storybook;
		}
		return null;
	}

	public static bool HasCompletedStory(string storybookName, string storyName)
	{
		var storybookProgression = GetStorybookProgression(storybookName);
		if (storybookProgression != null)
		{
			return storybookProgression.HasCompletedStory(storyName);
		}
		return false;
	}

	public static void SetStoryCompleted(string storybookName, string storyName)
	{
		var storybookProgression = GetOrCreateStorybookProgression(storybookName);
		if (storybookProgression != null)
		{
			storybookProgression.SetStoryCompleted(storyName);
		}
	}

	private static Storybook GetOrCreateStorybookProgression(string storybookName)
	{
		var storybookProgression = GetStorybookProgression(storybookName);
		if (storybookProgression == null)
		{
			// The name is lowered once, so the dictionary key and the Storybook name match.
			storybookName = storybookName.ToLower();
			storybookProgression = new Storybook(storybookName);

			storybooks[storybookName] = storybookProgression;
		}
		return storybookProgression;
	}

	public static void LoadProgression()
	{
		storybooks.Clear();

		string data;
		if (Storage.TryGetCellDataString(StorageCellKey, out data))
		{
			var storybookLines = data.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0;i < storybookLines.Length;i++)
			{
				var storybookLine = storybookLines[i];

				int dataStart = storybookLine.IndexOf(':');
				// dataStart > 0 requires a non-empty name before the colon, so lines with no colon
				// or a leading one are skipped; a later line with the same name replaces an
				// earlier one.
				if (dataStart > 0)
				{
					string storybookName = storybookLine.Substring(0, dataStart).Trim().ToLower();
					string storybookProgress = storybookLine.Substring(dataStart + 1);

					var storybookProgression = new Storybook(storybookName);
					storybookProgression.Parse(storybookProgress);

					storybooks[storybookName] = storybookProgression;
				}
			}
		}
	}

	public static void SaveProgression()
	{
		var builder = new StringBuilder();

		int count = 0;
		foreach (var kv in storybooks)
		{
			// Lines are joined by '\n' with no trailing newline, matching the split in
			// LoadProgression.
			if (count > 0)
			{
				builder.Append('\n');
			}

			builder.Append(kv.Key);
			builder.Append(':');

			kv.Value.Serialize(builder);

			count++;
		}

		if (Storage.Upload(StorageCellKey, builder))
		{
			// Trigger a synchronization to make sure the data is saved.
			if (!Storage.IsSynchronized)
			{
				Storage.QueueSynchronize();
			}
		}
	}
}
