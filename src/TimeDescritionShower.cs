using System;

/// <summary>
/// A tip whose "%time%" shows the time left until timeToCount (server time).
/// </summary>
public class TimeDescritionShower : DescriptionShower
{
	public DateTime timeToCount;

	protected override string GetTip()
	{
		TimeSpan left = timeToCount - UserDataStorage.serverNowTime;
		return tipString.Replace("%time%", MyUtil.GetShortTimeFormat(left < TimeSpan.Zero ? TimeSpan.Zero : left));
	}
}
