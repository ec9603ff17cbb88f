/*
 * Cycles which group of cloak components is cloaked, one group at a time, and eases every cloak
 * toward its group's target each frame. Toggling hooks onto the global rhythm ability's event once
 * that object exists.
 */
using UnityEngine;

public class AtennaCloakToggle : MonoBehaviour
{
	[System.Serializable]
	public class CloakGroup
	{
		public Cloakify[] cloakers;

		public bool isCloaked;
		public float cloakifyValue;

		public void SetCloaked(bool state)
		{
			this.isCloaked = state;
			this.cloakifyValue = isCloaked ? 1 : 0;
		}
	}

	public CloakGroup[] cloakGroups;

	private int cloakState = 0;

	private bool hookedOntoEvent;

    // Use this for initialization
    void Start()
    {
        // Group 0 starts cloaked to match cloakState 0, so the first toggle moves to group 1.
        cloakGroups[0].SetCloaked(true);   
    }

	public void OnToggle()
	{
		cloakState++;
		// Wraps around: with 3 groups the toggles give states 1, 2, 0.
		if (cloakState == cloakGroups.Length)
		{
			cloakState = 0;
		}

		for (int i = 0; i < cloakGroups.Length; ++i)
		{
			cloakGroups[i].SetCloaked(i == cloakState);
		}
	}

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < cloakGroups.Length; ++i)
        {
            CloakGroup cg = cloakGroups[i];
            for (int j = 0; j < cg.cloakers.Length; ++j)
            {
                float oldCloakify = cg.cloakers[j].cloakify;
                // Moves at one unit per second, so a full 0-to-1 change takes one second.
                cg.cloakers[j].cloakify = Mathf.MoveTowards(oldCloakify, cg.cloakifyValue, Time.deltaTime);
            }
        }

		// Retried every frame until the global is set. The flag keeps it to a single subscription.
		if (Globals.orbRhythmAbility != null && !hookedOntoEvent)
		{
			hookedOntoEvent = true;
			Globals.orbRhythmAbility.toggleObjectsEvent += OnToggle;
		}
    }

	void OnDestroy()
	{
		if (Globals.orbRhythmAbility != null && hookedOntoEvent)
		{
			Globals.orbRhythmAbility.toggleObjectsEvent -= OnToggle;
		}
	}
}
