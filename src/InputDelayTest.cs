using UnityEngine;
using UnityEngine.UI;

public class InputDelayTest : MonoBehaviour {
	
	private Vector3 incontrolPivotPos;
	public Transform InControlPivot;
	private Vector3 unityPivotPos;
	public Transform UnityInputPivot;
	public Text InControlText;
	public Text UnityText;
	
	void Awake ()
	{
		// Actions is null when PlayerInput has not been initialised by an earlier scene.
		if (PlayerInput.Actions == null)
		{ // If we weren't made in the Controller Setup scene (in case it's a build of the game)
			PlayerInput.Initialize();
		}
		
		PlayerInput.SetInputConfig(GameConfig.InputType.InControl);
		
		PlayerInput.inputFrozen = false;
		incontrolPivotPos = InControlPivot.position;
		unityPivotPos = UnityInputPivot.position;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 incontrolPos = PlayerInput.GetMoveInput();
		InControlText.text = incontrolPos.ToString();
		// Each pivot is offset from its start position by the raw stick vector, so the two markers
		// show any lag between the input paths side by side.
		InControlPivot.position = incontrolPivotPos + incontrolPos;
		
		// Unity's raw axes with no smoothing, mapped to x/z to match the ground plane.
		Vector3 unityPos = new Vector3(Input.GetAxisRaw("Horizontal"),0,Input.GetAxisRaw("Vertical"));
		UnityText.text = unityPos.ToString();
		UnityInputPivot.position = unityPivotPos + unityPos;
	}
}
