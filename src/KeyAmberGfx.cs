/*
 * Animates the inner amber mesh of the KeyAmber found among its parents. It clones the renderer's
 * material in Start, optionally scrolls its texture, spins the mesh once AllowAmberToRotate has
 * been called, and tints _BaseColor toward chargeColor from the parent's charge fraction mapped
 * through chargeColorsCurve.
 */
using UnityEngine;

public class KeyAmberGfx : MonoBehaviour
{
    public Color chargeColor;
    public AnimationCurve chargeColorsCurve;
    private Material amberMaterialInstance;
    public Renderer myRenderer;
    public bool applyTextureOffset;

    private KeyAmber amberLogic;
    private Color amberStartColor;

    private bool doRotate = false;
    private float timer = 0f;
    private float rotateTimer = 0f;
    private float rotateEaseIn = 0f;

    private void Start()
    {
        amberLogic = GetComponentInParent<KeyAmber>();

        amberMaterialInstance = new Material(myRenderer.sharedMaterial);
        myRenderer.sharedMaterial = amberMaterialInstance;

        amberStartColor = amberMaterialInstance.GetColor("_BaseColor");
    }

    private void OnDestroy()
    {
        if (amberMaterialInstance)
            Destroy(amberMaterialInstance);
    }

    public void AllowAmberToRotate()
    {
        doRotate = true;
    }

    private void Update()
    {
        timer += Time.deltaTime * 0.25f;

        if (applyTextureOffset)
        {
            amberMaterialInstance.mainTextureOffset = new Vector2(-timer * 0.1f, timer * 0.05f);
        }

        if (doRotate)
        {
            rotateEaseIn = Mathf.MoveTowards(rotateEaseIn, 1, Time.deltaTime);

            // Spin eases in over one second and scales with charge: 15 degrees per second at rest,
            // up to 15 * 14 = 210 at full charge.
            rotateTimer += rotateEaseIn * Time.deltaTime * (1 + (13 * amberLogic.GetChargeFrac()));
            Vector3 eulerG = new Vector3(0, -rotateTimer * 15, 0);
            transform.localRotation = Quaternion.Euler(eulerG);
        }

        float chargeFr = amberLogic.GetChargeFrac();
        chargeFr = chargeColorsCurve.Evaluate(chargeFr);
        amberMaterialInstance.SetColor("_BaseColor", Color.Lerp(amberStartColor, chargeColor, chargeFr));
    }
}
