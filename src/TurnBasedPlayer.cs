/// <summary>
/// One participant of a turn-based match as this device sees it: the local player takes the colour
/// chosen in Settings, the others the lowest colours left, in turn order.
/// </summary>
public class TurnBasedPlayer : ITBPlayer
{
	private int m_colourIndex;
	private int m_playerIndex;
	private string m_name;

	public TurnBasedPlayer(int _colourIndex, int _playerIndex, string _name)
	{
		m_colourIndex = _colourIndex;
		m_playerIndex = _playerIndex;
		m_name = _name;
	}

	public int ColourIndex
	{
		get { return m_colourIndex; }
	}

	public int PlayerIndex
	{
		get { return m_playerIndex; }
	}

	public string Name
	{
		get { return m_name; }
	}
}
