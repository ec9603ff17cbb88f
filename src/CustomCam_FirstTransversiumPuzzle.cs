/*
 * Switches between two sets of objects as the pull rotater's value crosses 0.5. Above it the up
 * set is active and the down set is off; below it the reverse.
 */
using UnityEngine;

public class CustomCam_FirstTransversiumPuzzle : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Only the up set is cleared here, because downEnabled starts true and the down set is
		// left as placed in the scene.
		for (int i = 0; i < zonesToEnableWhenUp.Length; i++) {
			zonesToEnableWhenUp[i].SetActive(false);
		}
	}
	bool downEnabled=true;
	// Update is called once per frame
	void Update () {
		if(downEnabled&&pullRotater.GetPullFracValue()>.5f){
			downEnabled=false;
			for (int i = 0; i < zonesToEnableWhenUp.Length; i++) {
				zonesToEnableWhenUp[i].SetActive(true);
			}
			for (int i = 0; i < zonesToEnableWhenDown.Length; i++) {
				zonesToEnableWhenDown[i].SetActive(false);
			}
		}else if(!downEnabled&&pullRotater.GetPullFracValue()<.5f){
			downEnabled=true;
			for (int i = 0; i < zonesToEnableWhenUp.Length; i++) {
				zonesToEnableWhenUp[i].SetActive(false);
			}
			for (int i = 0; i < zonesToEnableWhenDown.Length; i++) {
				zonesToEnableWhenDown[i].SetActive(true);
			}
		}
	}

	public PullRotater pullRotater;
	public GameObject[] zonesToEnableWhenUp;
	public GameObject[] zonesToEnableWhenDown;
}
