/*
 * Holds the pedestal material copy shared by the KeyKillerStalk components that reference it.
 */
using UnityEngine;

public class KeyKillerStalkGroup : MonoBehaviour
{
	public Material matInstance;
}
