using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies the serialized alpha every LateUpdate, overriding any other write to the image alpha
/// that frame.
/// </summary>
[RequireComponent(typeof(Image))]
public class ImageFadeIn : MonoBehaviour
{
    [SerializeField, Range(0, 1)]
    private float alpha = 1;

    [SerializeField]
    private bool linearToGammaConversion = true;

    private Image _image;

    private void Start()
    {
        _image = GetComponent<Image>();
    }

    private void LateUpdate()
    {
        var col = _image.color;

        // Linear color represents intensity as a linear factor as opposed to sRGB which represents it with a
        // curve to try and pack more values into the same space a u-int8 would. Our graphs map linearly which
        // means we need to convert to sRGB space when applying disregarding gamma conversions.
        col.a = linearToGammaConversion ? Mathf.Pow(alpha, 1.0f / 2.2f) : alpha;

        _image.color = col;
    }
}
