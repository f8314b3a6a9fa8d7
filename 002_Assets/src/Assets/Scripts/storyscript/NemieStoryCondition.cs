/*
 * Counts characters passed to Activate and becomes met once the count reaches waitCount. An empty
 * waitForCharacters accepts any character.
 */
using UnityEngine;
using System;

public class NemieStoryCondition : StoryCondition
{
	public string waitForCharacters = string.Empty;

	public int waitCount = 1;

	private int foundCount = 0;

	public override Color SchemeColor
	{
		get
		{
			return new Color(1.0f, 1.0f, 0.11f);
		}
	}

	public override void InitializeCondition()
	{
		this.foundCount = 0;

		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return this.foundCount >= this.waitCount;
	}

	public override void DeinitializeCondition()
	{
		this.foundCount = 0;

		base.DeinitializeCondition();
	}

	public override void ResetCondition()
	{
		this.foundCount = 0;
	}

	/// <summary>
	/// A waitCount of zero or less is an error because foundCount starts at 0, so 0 &gt;= 0 would
	/// be met before anything is found.
	/// </summary>
	public override bool EvaluateErrors()
	{
		if (this.waitCount <= 0)
		{
			return true;
		}

		return base.EvaluateErrors();
	}

	void OnNemieFound()
	{
		this.foundCount++;
	}

	/// <summary>
	/// Returns whether the call was accepted, meaning active and awaited by at least one action,
	/// not whether the character matched. Matching ignores case, so 'a' counts for "XA". A call
	/// adds at most one even if the character repeats in the list.
	/// </summary>
	public bool Activate(char nemieCharacter)
	{
		if (IsActive && this.WaitingForCount > 0)
		{
			if (string.IsNullOrEmpty(this.waitForCharacters))
			{
				OnNemieFound();
			}
			else
			{
				nemieCharacter = Char.ToUpper(nemieCharacter);
				string waitForChars = this.waitForCharacters.ToUpper();
				for (int i = 0; i < waitForChars.Length; i++)
				{
					if (waitForChars[i] == nemieCharacter)
					{
						OnNemieFound();
						break;
					}
				}
			}

			return true;
		}

		return false;
	}
}
