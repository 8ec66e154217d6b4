/*
 * Drives the freeplay player setup screen, made of four slot buttons found by scene object name
 * and an AI difficulty toggle. Start loads the saved difficulty, seeds each slot from the game
 * manager's human and AI bit masks, and Refresh enables Next only while at least one slot is
 * human. Next packs the slots back into masks and stores them, together with the difficulty, on
 * the game manager before moving forward. The difficulty is also written to settings when the
 * object is destroyed.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/FreeplayPlayerSelection")]
public class PipeGUI_FreeplayPlayerSelection : MonoBehaviour
{
	GameManager						m_gameManager;
	PipeGUI_FreeplayPlayerSelectButton[]	m_playerButtons;

	public UIButton					m_nextButton;
	public UIStateToggleBtn			m_aiDifficultyButton;
	
	private static readonly string s_freeplayAIDifficulty= "Freeplay_AIDifficulty";

	void Start()
	{
		LoadSettings();

		m_gameManager = GameObjectUtils.FindComponentWithTag< GameManager >("RaceControl");
		m_nextButton.controlIsEnabled = false;

		m_playerButtons = new PipeGUI_FreeplayPlayerSelectButton[4];
		// Array index i stands for bit 1 << i in both masks, so this order fixes the meaning of
		// each bit: bit 0 is bottom-left and bit 3 is top-right.
		m_playerButtons[0] = GameObject.Find("PipeGUI_PlayerSelectButton_BL").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
		m_playerButtons[1] = GameObject.Find("PipeGUI_PlayerSelectButton_BR").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
		m_playerButtons[2] = GameObject.Find("PipeGUI_PlayerSelectButton_TL").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();
		m_playerButtons[3] = GameObject.Find("PipeGUI_PlayerSelectButton_TR").GetComponent<PipeGUI_FreeplayPlayerSelectButton>();

		int humanPlayerMask = m_gameManager != null ? m_gameManager.FreeplayHumanPlayerMask : 0;
		// Without a game manager every slot defaults to AI, since (1 << 4) - 1 is 15, which sets
		// bits 0 to 3.
		int aiPlayerMask    = m_gameManager != null ? m_gameManager.FreeplayAIPlayerMask    : (1 << 4) - 1;

		for (int i= 0; i != 4; ++i)
		{
			m_playerButtons[i].Controller = this;
			// Human wins when a bit is set in both masks, and a slot found in neither mask keeps
			// whatever state its toggle already has.
			if ((humanPlayerMask & (1 << i)) != 0)
			{
				m_playerButtons[i].StateNum = PipeGUI_FreeplayPlayerSelectButton.State.Human;
			}
			else if ((aiPlayerMask & (1 << i)) != 0)
			{
				m_playerButtons[i].StateNum = PipeGUI_FreeplayPlayerSelectButton.State.AI;
			}
			
			PipeGUI_Audio.EnableAudioInChildren(m_playerButtons[i].gameObject);
		}

		// Allow the AI difficulty setting to play sounds too
		PipeGUI_Audio.EnableAudioInChildren(m_aiDifficultyButton.gameObject);

		// Make the AI difficulty button punch too
		PipeGUI_PunchAnim.EnableInChildren(m_aiDifficultyButton.gameObject);
		
		Refresh();
	}

	void OnDestroy()
	{
		SaveSettings();
	}
	
	void LoadSettings()
	{
		// The toggle's state index is stored as the AIDifficulty value and defaults to Medium when
		// nothing has been saved.
		m_aiDifficultyButton.SetToggleState(Settings.GetInt(s_freeplayAIDifficulty, (int)AIDifficulty.Medium));
		RefreshAIText();
	}

	void SaveSettings()
	{
		Settings.SetInt(s_freeplayAIDifficulty, m_aiDifficultyButton.StateNum);
	}
	
	public void Refresh()
	{
		bool isEnabled = false;
		
	    for (int i= 0; i != 4; ++i)
		{
			if (m_playerButtons[i].StateNum == PipeGUI_FreeplayPlayerSelectButton.State.Human)
			{
				isEnabled = true;
				break;
			}
		}
		
	    m_nextButton.controlIsEnabled = isEnabled;
	}

	void OnBackSelected()
	{
		if(m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
	
	void RefreshAIText()
	{
		SpriteText text = m_aiDifficultyButton.GetComponentInChildren<SpriteText>();
		if(text != null)
		{
			string key = "ID_" + m_aiDifficultyButton.StateName + "AIDifficulty";
			text.Text = Localisation.Strings.GetString(key);
		}
	}
	
	void OnNextSelected()
	{
		if(m_gameManager != null)
		{
			int humanPlayerMask = 0;
			int aiPlayerMask = 0;
			
			for (int i= 0; i != 4; ++i)
			{
				if (m_playerButtons[i].StateNum == PipeGUI_FreeplayPlayerSelectButton.State.Human)
				{
					humanPlayerMask |= (1 << i);
				}
				else if (m_playerButtons[i].StateNum == PipeGUI_FreeplayPlayerSelectButton.State.AI)
				{
					aiPlayerMask |= (1 << i);
				}
			}
			
			m_gameManager.FreeplayHumanPlayerMask = humanPlayerMask;
			m_gameManager.FreeplayAIPlayerMask = aiPlayerMask;
			m_gameManager.FreeplayAiDifficulty = (AIDifficulty)m_aiDifficultyButton.StateNum;
			m_gameManager.GoForward();
			m_gameManager = null;
		}
	}
}
