using UnityEngine;

[ExecuteInEditMode]
public class GUIScript : MonoBehaviour
{
	private GUIContent m_menuButtonText;
	
	public GUISkin guiSkin;

	//===============================================
	// Make sure everything's deleted properly
	//===============================================
	void OnDestroy()
	{
		// Dropping all handlers so registered objects are not kept alive by this event.
		DoGUIEvent = null;
		guiSkin = null;
	}
	
	// Callback for handling GUI events. 
	// You can register a function callback with this delegate
	public delegate void DoGUI();
	public event DoGUI DoGUIEvent;
	
	void Awake()
	{
		// No GUILayout is used, so Unity skips the layout pass of OnGUI.
		useGUILayout = false;
	}
	
	//========================================
	// Start
	//========================================
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	// All GUI drawing must happen in OnGUI.
	// We call the DoGUI delegate function 
	// to handle our GUI drawing outside of 
	// the OnGUI scope.
	//
	void OnGUI () 
	{
		if(guiSkin == null)
		{
			return;
		}
		
		GUI.skin = guiSkin;
		// Scales a 1920x1200 design space to the real screen, so all rects below are in design
		// pixels.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, 
				new Vector3(Screen.width / 1920.0f, Screen.height / 1200.0f, 1.0f)); 
	
		if (m_menuButtonText == null) 
		{
			m_menuButtonText = new GUIContent ("Menu");
		}
				
		if(GUI.Button(new Rect(10, 10,300,100), m_menuButtonText))
		{
			// Always drawn before the delegates, so delegate GUI is painted over it.
			Application.LoadLevel("Menu");
		}

		// Call all registered OnGUI delegates
		if(DoGUIEvent != null)
		{
			DoGUIEvent();
		}
	}
	
	
/////// Handler management ////////////
	
	public static GUIScript[] Get()
	{
		// Finds only GUIScript instances that exist now; ones created later never receive earlier
		// registrations.
		return FindObjectsOfType(typeof(GUIScript)) as GUIScript[];
	}
	
	// Register a function
	public static void Register(DoGUI _func)
	{
		GUIScript[] guiscripts = Get();
		if(guiscripts != null)
		{
			for (int i = 0; i < guiscripts.Length; ++i)
			{
				// Registering twice adds the handler twice, so it would be called twice per OnGUI.
				guiscripts[i].DoGUIEvent += _func;
			}
		}
	}
		
	public static void Unregister(DoGUI _func)
	{
		GUIScript[] guiscripts = Get();
		if(guiscripts != null)
		{
			for (int i = 0; i < guiscripts.Length; ++i)
			{
				guiscripts[i].DoGUIEvent -= _func;
			}
		}
	}
}
