/*
 * Tracks progress through one combo of object type ids, fed by HandleObject and timed by Update;
 * completing it grants any achievement, bonus points and announcement, then starts over.
 */
using System;
using UnityEngine;

[Serializable]
public class SequenceCombo
{
	public SequenceComboTimeMode TimeMode;

	public float TimeRequired;

	public int[] Types;

	public int AchievementID;

	public int BonusPoints;

	public string AnnouncementMessage;

	public Color AnnouncementColor;

	public bool ResetOnMissedOrder = true;

	public bool ResetOnWrongType = true;

	private int currentCount;

	private float currentTimeElapsed;

	public void Reset()
	{
		this.currentCount = 0;
		this.currentTimeElapsed = 0f;
	}

	public void Update(float dt)
	{
		// The timer only runs once a first match is made; with RequireTimeBetween each in-order
		// match restarts it, so TimeRequired limits the gap between hits rather than the whole
		// run.
		if (this.TimeMode != SequenceComboTimeMode.NoTimeRequirement && this.currentCount > 0)
		{
			this.currentTimeElapsed += dt;
			if (this.currentTimeElapsed > this.TimeRequired)
			{
				this.Reset();
			}
		}
	}

	public void HandleObject(int typeID)
	{
		if (this.ResetOnMissedOrder)
		{
			if (this.Types[this.currentCount] == typeID)
			{
				this.currentCount++;
				if (this.TimeMode == SequenceComboTimeMode.RequireTimeBetween)
				{
					this.currentTimeElapsed = 0f;
				}
			}
			else
			{
				this.Reset();
			}
		}
		else
		{
			// Unordered mode counts any listed type, repeats included: with Types {1, 2, 3}, three
			// objects of type 1 complete it.
			bool isListedType = false;
			for (int i = 0; i < this.Types.Length; i++)
			{
				if (typeID == this.Types[i])
				{
					isListedType = true;
					break;
				}
			}
			if (isListedType)
			{
				this.currentCount++;
			}
			else if (this.ResetOnWrongType)
			{
				this.Reset();
			}
		}
		if (this.currentCount == this.Types.Length)
		{
			if (this.AchievementID != 0)
			{
				Achievement.SetProgress(this.AchievementID, 1f);
			}
			Game.Instance.AwardPoints(this.BonusPoints);
			if (this.AnnouncementMessage != null && this.AnnouncementMessage != string.Empty)
			{
				// The message's {0} placeholder is filled with BonusPoints.
				Game.Instance.AnnounceScreenMessage(string.Format(this.AnnouncementMessage, this.BonusPoints), this.AnnouncementColor, null);
			}
			this.Reset();
		}
	}
}
