/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using BitCode;

public class GameplayAudioVolController : MonoBehaviour
{
}
