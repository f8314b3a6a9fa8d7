using UnityEngine;
using System.Text;

public static class AllowTouchOverride
{
	static string OVERRIDE_ALLOW_TOUCH_KEY = "OverrideAllowTouch";
	static string OVERRIDE_ALLOW_TOUCH_STORYBOOK_ID = "storybook";
	static string OVERRIDE_ALLOW_TOUCH_AREA_ID = "com.solvovex.storytime2.storybook_baseball";
	static string OVERRIDE_ALLOW_TOUCH_SECRET_KEY = "Failed to connect to NAT faciliator at %s";
	enum OverrideTouchStatus
	{
		Unknown = 0,
		Allowed = 1,
		Denied = 2
	}
	static OverrideTouchStatus overrideTouch = OverrideTouchStatus.Unknown;

	static string CreateEncryptedString(string data, string key)
	{
		StringBuilder result = new StringBuilder(data.Length);
		for (int i = 0; i < data.Length; ++i)
		{
			// Each char is XORed with the key char at i modulo key length. With 5 chars and a
			// 3-char key, the key indices are 0,1,2,0,1. An empty key throws
			// DivideByZeroException.
			result.Append((char)(data[i] ^ key[i % key.Length]));
		}
		return result.ToString();
	}

	static string GenerateOverrideSecret(string key)
	{
		// The result depends on this device's identifier, so a stored value matches only on the
		// device that produced it.
		string identifier = SystemInfo.deviceUniqueIdentifier;
		string encryptedIdentifier = CreateEncryptedString(identifier, key);
		return encryptedIdentifier;
	}

	static OverrideTouchStatus EvaluateOverrideTouch()
	{
		bool result = PlayerProgression.HasCompletedStory(OVERRIDE_ALLOW_TOUCH_STORYBOOK_ID, OVERRIDE_ALLOW_TOUCH_AREA_ID);
		return result ? OverrideTouchStatus.Allowed : OverrideTouchStatus.Denied;
	}

	/// <summary>
	/// Return true if all restriction should be removed. This override can early out when it gets a positive result.
	/// </summary>
	/// <returns><c>true</c>, if override touch was shoulded, <c>false</c> otherwise.</returns>
	public static bool ShouldOverrideTouch()
	{
		// Evaluated once per process and then cached in the static field.
		if (overrideTouch == OverrideTouchStatus.Unknown)
		{
			//Read from the Storage. Do it this way to get faster access (needed in few places).
			string storageResult = Storage.GetCellDataString(OVERRIDE_ALLOW_TOUCH_KEY);
			// Any stored value, including "no", takes this branch. "no" never matches the
			// generated value, so it yields Denied without rechecking story progress.
			if (!string.IsNullOrEmpty(storageResult))
			{
				//Convert encrypted identifier
				string encryptedIdentifier = GenerateOverrideSecret(OVERRIDE_ALLOW_TOUCH_SECRET_KEY);
				//If stored encrypted identifier equals the generated one, restriction should be removed
				overrideTouch = string.Compare(storageResult, encryptedIdentifier) == 0 ? OverrideTouchStatus.Allowed : OverrideTouchStatus.Denied;
			}
			else
			{
				//Evaluate
				overrideTouch = EvaluateOverrideTouch();
				//Save
				if (overrideTouch == OverrideTouchStatus.Allowed)
					Storage.Upload(OVERRIDE_ALLOW_TOUCH_KEY, GenerateOverrideSecret(OVERRIDE_ALLOW_TOUCH_SECRET_KEY));
				else
					Storage.Upload(OVERRIDE_ALLOW_TOUCH_KEY, "no");
				//Save it to the Storage file.
				Storage.QueueSynchronize();
			}
		}

		if (overrideTouch == OverrideTouchStatus.Allowed)
			return true;
		return false;
	}
}
