/*
 * Drives one row of a race results table, the row for finishing position m_position. It listens to
 * the race manager: a clear invalidates and hides the row, and a result for its position stores
 * name, colour, times and points and marks the row valid. A display event slides panels in or out
 * for times or points. The last display mode is kept, so a result that arrives while the table is
 * up shows at once. TextPlate wraps one child SpriteText and formats times or points into it.
 */
using UnityEngine;
using System;

public class PipeGUI_NameTimeLapPoints : MonoBehaviour {

	/// <summary>
	/// Set up in the inspector. FindText must run, as Start does, before any setter has an effect,
	/// and the setters do nothing if no SpriteText is found.
	/// </summary>
	[Serializable]
	public class TextPlate
	{
		public GameObject m_object;
		private SpriteText m_text;
		
		public TextPlate()
		{
		}

		public void FindText()
		{
			m_text = m_object != null? m_object.GetComponentInChildren<SpriteText>(): null;
		}
		
		public void SetTime(int _lapsBehind, float _time)
		{
			if (m_text != null)
			{
				// A negative _lapsBehind means this racer finished on the lead lap, so the
				// absolute time is shown. Zero shows a "+" gap, and above zero shows laps down.
				// For example, 83.5 seconds shows as "1:23.500".
				if (_lapsBehind < 0)
				{
					TimeSpan timeSpan = TimeSpan.FromSeconds(_time);
					// TimeSpan.Minutes is the minutes within the hour, so the hour part of a time
					// is not shown.
					m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
				}
				else if (_lapsBehind == 0)
				{
					m_text.Text = "+" + UIUtils.FormatBestLapTime(_time);
				}
				else
				{
					// For two laps down, this reads "+2", a space and the localised laps word.
					m_text.Text = "+" + _lapsBehind.ToString() + " " + Localisation.Strings.GetString("ID_laps");
				}
			}
		}			
		
		public float Time
		{
			set {
				if (m_text != null)
				{
					// Zero or less counts as no time, so the row shows dashes; 61.25 shows as
					// "1:01.250".
					if (value > 0.0f)
					{
						TimeSpan timeSpan = TimeSpan.FromSeconds(value);
						m_text.Text = string.Format("{0:D1}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
					}
					else 
					{
						m_text.Text = "--:--.---";
					}
				}
			}
		}
		
		public int Points
		{
			set {
				if (m_text != null)
				{
					m_text.Text = value.ToString();
				}
			}
		}
		
		public bool Active
		{
			set {
				if (m_object != null)
				{
					// Only the plate object's own renderer is toggled, not those of its children.
					m_object.renderer.enabled = value;
				}
			}
		}		
	}

	private bool m_dataValid = false;
	private RaceManager m_raceManager;
	/// <summary>
	/// The last mode received; it starts at Hide, so results that arrive before any display stay
	/// hidden.
	/// </summary>
	private RaceManager.DisplayResults m_display = RaceManager.DisplayResults.Hide;

	// The finishing position (1 = winner) whose result this row of the table shows.
	public int m_position;

	public PackedSprite m_playerPlate;
	public SpriteText m_playerName;
	public TextPlate m_raceTime;
	public TextPlate m_bestLapTime;
	public TextPlate m_points;
	public UIBistateInteractivePanel m_displayName;
	public UIBistateInteractivePanel m_displayTimes;
	public UIBistateInteractivePanel m_displayPoints;

	
	// Use this for initialization
	void Start () {

		if (m_raceTime != null)
		{
			m_raceTime.FindText();
		}

		if (m_bestLapTime != null)
		{
			m_bestLapTime.FindText();
		}

		if (m_points != null)
		{
			m_points.FindText();
		}

		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");

		if (m_raceManager != null)
		{
			m_raceManager.OnClearResults += OnClearResults;
			m_raceManager.OnAddRaceResult += OnAddRaceResult;
			m_raceManager.OnDisplayResults += OnDisplayResults;
		}
	}

	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnClearResults -= OnClearResults;
			m_raceManager.OnAddRaceResult -= OnAddRaceResult;
			m_raceManager.OnDisplayResults -= OnDisplayResults;
		}
	}

	void OnClearResults(int _numEntries)
	{
		Invalidate();
		Hide();
	}

	void OnAddRaceResult(int _position, string _name, int _playerIndex, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points)
	{
		if (_position == m_position)
		{
			SetData(_name, _colourIndex, _lapsBehind, _raceTime, _bestLap, _points);
			// A racer who finishes while the table is up joins it
			if (m_display != RaceManager.DisplayResults.Hide)
			{
				OnDisplayResults(m_display);
			}
		}
	}

	// Rows without a result stay hidden.
	void OnDisplayResults(RaceManager.DisplayResults _display)
	{
		m_display = _display;
		// Medals and Hide both fall through to Hide, as does any mode when no result is stored.
		if (IsValid && (_display == RaceManager.DisplayResults.Times))
		{
			ShowTimes();
		}
		else if (IsValid && (_display == RaceManager.DisplayResults.Points))
		{
			ShowPoints();
		}
		else
		{
			Hide();
		}
	}
	
	public void SetData(string _name, int _colourIndex, int _points)
	{
		if (m_playerPlate != null)
		{
			m_playerPlate.gameObject.active = true;
			
			m_playerPlate.PlayAnim(_colourIndex);
			// The colour index doubles as the animation index.
			m_playerPlate.defaultAnim = _colourIndex;
		}
		
		if (m_playerName != null)
		{
			m_playerName.Text = _name;
		}

		if (m_points != null)
		{
			m_points.Points = _points;
		}
		
		m_dataValid = true;
	}	
	
	public void SetData(string _name, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points)
	{
		// The short overload sets name, colour and points; this one adds the race time and best
		// lap time.
		SetData(_name, _colourIndex, _points);
		
		if (m_raceTime != null)
		{
			m_raceTime.SetTime(_lapsBehind, _raceTime);
		}

		if (m_bestLapTime != null)
		{
			m_bestLapTime.Time = _bestLap;
		}
		
		m_dataValid = true;
	}
	
	public void Invalidate()
	{
		m_dataValid = false;
	}
	
	public void ShowTimes()
	{
		BringInHelper(m_displayName);
		BringInHelper(m_displayTimes);
		DismissHelper(m_displayPoints);
	}

	public void ShowPoints()
	{
		BringInHelper(m_displayName);
		BringInHelper(m_displayPoints);
		DismissHelper(m_displayTimes);
	}
	
	public void Hide()
	{
		DismissHelper(m_displayName);
		DismissHelper(m_displayTimes);
		DismissHelper(m_displayPoints);
	}

	/// <summary>
	/// Every panel field must be assigned, since a null panel throws here.
	/// </summary>
	private static void BringInHelper(UIBistateInteractivePanel _panel)
	{
		_panel.gameObject.active = true;
		
		_panel.SendMessage("BringIn");
	}

	private static void DismissHelper(UIBistateInteractivePanel _panel)
	{
		// Only active panels are sent Dismiss, so hiding an already hidden row sends nothing.
		if (_panel.gameObject.active)
		{
			_panel.SendMessage("Dismiss");
		}
	}

	public bool IsValid
	{
		get {
			return m_dataValid;
		}
	}
}
