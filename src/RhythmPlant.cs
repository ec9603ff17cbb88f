/*
 * Makes the renderer's emission glow after a blink and fade to nothing over 3.5 s, using a private
 * material copy.
 */
using UnityEngine;

public class RhythmPlant : MonoBehaviour {

	/// <summary>
	/// Starts past the fade window, so the plant begins unlit.
	/// </summary>
	float blinkTimer = 10;

	public Color dim;
	public Color glow;

	Material materialInstance;
	OrbCloakAbility rhythmAbility;

	void Start() {
		Renderer r = GetComponent<Renderer>();
		materialInstance = new Material(r.sharedMaterial);
		r.sharedMaterial = materialInstance;
	}


	void Blink() {

		blinkTimer = 0;
	}

	void Update() {
		

        if (rhythmAbility == null) {
			rhythmAbility = Globals.orbRhythmAbility;
		}

		bool possible = rhythmAbility;



		blinkTimer += Time.deltaTime;


        float decayRate = Mathf.InverseLerp(0, 3.5f, blinkTimer);


		float intensity = Mathf.Lerp(0, 1.8f, (1- decayRate));


		// For example, at 1.75 s the decay is 0.5, giving a colour midway between dim and glow at
		// intensity 0.9.
		materialInstance.SetColor("_EmissionColor", Color.Lerp(dim, glow, ( 1- decayRate)) * intensity);
	}



}
