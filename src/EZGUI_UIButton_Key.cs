/*
 * Lets a keyboard key trigger the UIButton on the same object by invoking that button's configured
 * method after the button's configured delay.
 */
using UnityEngine;

public class EZGUI_UIButton_Key : MonoBehaviour {

    public KeyCode m_key;

    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    if(Input.GetKeyDown(m_key))
        {
            UIButton button = GetComponent<UIButton>();
            if(button != null)
            {
                button.scriptWithMethodToInvoke.Invoke(button.methodToInvoke, button.delay);
            }
        }
	}
}
