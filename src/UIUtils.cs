/*
 * Helpers for sizing scroll lists and for formatting best times; a time at or above
 * RaceCampaignSave.MaxTimeThreshold is shown as dashes.
 */
using UnityEngine;

public static class UIUtils
{
	public static void MakeListCountEqual(UIScrollList _list, int _count)
	{
		MakeListCountEqual(_list, _count, _list.prefabItems[0].item);	
	}
	
	public static void MakeListCountEqual(UIScrollList _list, int _count, GameObject _prefab)
	{
		// Trims items from the end of the list; a negative count empties the list, and the add
		// loop below then runs zero times.
		while (_list.Count > Mathf.Max(_count, 0))
		{
			_list.RemoveItem(_list.Count -1, true);	
		}
		
		int numItems = _count - _list.Count;
		for (int i = 0; i < numItems; ++i)
		{
			_list.CreateItem(_prefab);
		}
	}
	
	public static string FormatBestLapTime(float _time)
	{
		if (_time < RaceCampaignSave.MaxTimeThreshold)
		{
			return string.Format("{0:0.000}", _time);
		}
		else
		{
			return "-.---";
		}
	}
	
	public static string FormatBestRaceTime(float _time)
	{
		if (_time < RaceCampaignSave.MaxTimeThreshold)
		{
			System.TimeSpan time = System.TimeSpan.FromSeconds(_time);
			// For example, 83.5 seconds gives 01:23.500.
			return string.Format("{0:D2}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds);
		}
		else
		{
			return "--:--.---";
		}
	}
}
