/*
 * Sets this GameObject active or inactive from initialState in Start, then flips it on each
 * plateDown event from an optional pressure plate.
 */
using UnityEngine;

public class PrototypeObjectToggle : MonoBehaviour
{
    public bool initialState;

    bool _currentState;
    public PressurePlateInteractive pressurePlateInteractive;


	void Start ()
    {
	    if(pressurePlateInteractive != null)
        {
	        // The handler is attached before any deactivation below, so the plate can still
	        // reactivate this object while it is inactive.
	        pressurePlateInteractive.plateDown += Toggle;
        }

        _currentState = initialState;
        gameObject.SetActive(_currentState);
    }
	

    void Toggle()
    {
        _currentState = !_currentState;
        gameObject.SetActive(_currentState);
    }
}
