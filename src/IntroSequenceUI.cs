/*
 * Exposes the cocoonTitle and pressToStart CanvasGroup references, with no logic of its own.
 */
using UnityEngine;

public class IntroSequenceUI : MonoBehaviour
{
    public CanvasGroup cocoonTitle;
    public CanvasGroup pressToStart;
}
