/*
 * Drives groups of light meshes and bulb meshes every frame, in the editor as well as in play
 * mode. In each group, the parents of lights 0, 3 and 6 define a plane. Every light starts facing
 * along the plane normal and is blended toward a fanned outward direction, then toward the orb,
 * then toward the ancestor. It is then placed behind its bulb. Noise seeded by group and light
 * index varies the blend weights per light and sets when each light and bulb fades in. Colours
 * reach the renderers through two reused property blocks. The sun's intensity and colour are
 * captured on enable and put back on disable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AncestorLights : MonoBehaviour
{
    /// <summary>
    /// One group of lights. lights, bulbs and the component-wide radii array are indexed together,
    /// so bulbs and radii need at least as many entries as lights, and lights needs at least seven
    /// entries for the plane reference points.
    /// </summary>
    [System.Serializable]
    public struct LightArray
    {
        public MeshRenderer[] lights;
        public MeshRenderer[] bulbs;
        public float scale;
    }

    public LightArray[] lightArrays;
    public float[] radii;
    public Transform ancestor;
    public Transform orb;
    public Color volumeColor;
    public Color bulbColor;
    [Range(0, 1)]
    public float lookAtAncestor;
    [Range(0, 1)]
    public float lookAtOrb;
    [Range(0, 1)]
    public float fanning;

    [Range(0, 1)]
    public float fade;
    /// <summary>
    /// Added to a fresh Random.value each frame to form the z coordinate of the fade noise.
    /// </summary>
    public float randomInput;
    /// <summary>
    /// Strength of the per-light variation of the look weights. At 0 every light uses the slider
    /// value unchanged; at 1 the exponent ranges from 0.5 to 2.
    /// </summary>
    [Range(0, 1)]
    public float randomOutput;

    public Vector3 scale;
    /// <summary>
    /// Scaled by radii[i] to give how far each light is pulled back from its bulb along its forward
    /// axis.
    /// </summary>
    public float offset;

    public float sunMultiplier = 1;

    float startIntensity;
    Color startColor;
    MaterialPropertyBlock propertyBlock;
    MaterialPropertyBlock propertyBlock2;

    /// <summary>
    /// Captures the sun's values at enable time so OnDisable can put them back; both methods do
    /// nothing when no sun is set.
    /// </summary>
    void OnEnable()
    {
        if (RenderSettings.sun != null)
        {
            startIntensity = RenderSettings.sun.intensity;
            startColor = RenderSettings.sun.color;
        }
    }

    void OnDisable()
    {
        if (RenderSettings.sun != null)
        {
            RenderSettings.sun.intensity = startIntensity;
            RenderSettings.sun.color = startColor;
        }
    }

    /// <summary>
    /// Mixes the four integer coordinates through two rounds of shift, xor and multiply, so each
    /// output component depends on all four inputs. Products wrap on overflow in C#'s default
    /// unchecked context.
    /// </summary>
    Vector4 hash(int xa, int ya, int za, int wa)
    {   
        int a = (xa >> 8 ^ ya) * 1103515245;
        int b = (ya >> 8 ^ za) * 1103515245;
        int c = (za >> 8 ^ wa) * 1103515245;
        int d = (wa >> 8 ^ xa) * 1103515245;
        xa = (a >> 8 ^ b) * 1103515245;
        ya = (b >> 8 ^ c) * 1103515245;
        za = (c >> 8 ^ d) * 1103515245;
        wa = (d >> 8 ^ a) * 1103515245;
        a = (xa >> 8 ^ ya) * 1103515245;
        b = (ya >> 8 ^ za) * 1103515245;
        c = (za >> 8 ^ wa) * 1103515245;
        d = (wa >> 8 ^ xa) * 1103515245;
        xa = (a >> 8 ^ b) * 1103515245;
        ya = (b >> 8 ^ c) * 1103515245;
        za = (c >> 8 ^ d) * 1103515245;
        wa = (d >> 8 ^ a) * 1103515245;

        // Dividing by int.MaxValue maps each signed result to about -1..1, and *0.5+0.5 moves it
        // to about 0..1.
        return new Vector4(xa, ya, za, wa) / 2147483647.0f * 0.5f + Vector4.one * 0.5f;
    }

    /// <summary>
    /// Quintic ease 6x^5 - 15x^4 + 10x^3: 0 at 0, 0.5 at 0.5 and 1 at 1, with zero slope at both
    /// ends.
    /// </summary>
    float smootherstep(float x)
    {
        return x * x * x * (x * (x * 6 - 15) + 10);
    }

    /// <summary>
    /// Interpolates hashed values at the 16 corners of the integer cell containing t, with each
    /// fractional part eased by SmoothStep; the nested Lerps go x, then y, then z, then w. With
    /// whole-number input every fraction is 0, so the result is exactly the hash of that point; for
    /// example, (2, 5, 0, 0) returns hash(2, 5, 0, 0).
    /// </summary>
    Vector4 Perlin(Vector4 t)
    {
        int tix = Mathf.FloorToInt(t.x);
        int tiy = Mathf.FloorToInt(t.y);
        int tiz = Mathf.FloorToInt(t.z);
        int tiw = Mathf.FloorToInt(t.w);

        Vector4 tf = new Vector4(Mathf.SmoothStep(0, 1, Mathf.Repeat(t.x, 1)),
                                 Mathf.SmoothStep(0, 1, Mathf.Repeat(t.y, 1)),
                                 Mathf.SmoothStep(0, 1, Mathf.Repeat(t.z, 1)),
                                 Mathf.SmoothStep(0, 1, Mathf.Repeat(t.w, 1)));

        Vector4 d0000 = hash(tix, tiy, tiz, tiw);
        Vector4 d0001 = hash(tix + 1, tiy, tiz, tiw);
        Vector4 d0010 = hash(tix, tiy + 1, tiz, tiw);
        Vector4 d0011 = hash(tix + 1, tiy + 1, tiz, tiw);

        Vector4 d0100 = hash(tix, tiy, tiz + 1, tiw);
        Vector4 d0101 = hash(tix + 1, tiy, tiz + 1, tiw);
        Vector4 d0110 = hash(tix, tiy + 1, tiz + 1, tiw);
        Vector4 d0111 = hash(tix + 1, tiy + 1, tiz + 1, tiw);

        Vector4 d1000 = hash(tix, tiy, tiz, tiw + 1);
        Vector4 d1001 = hash(tix + 1, tiy, tiz, tiw + 1);
        Vector4 d1010 = hash(tix, tiy + 1, tiz, tiw + 1);
        Vector4 d1011 = hash(tix + 1, tiy + 1, tiz, tiw + 1);

        Vector4 d1100 = hash(tix, tiy, tiz + 1, tiw + 1);
        Vector4 d1101 = hash(tix + 1, tiy, tiz + 1, tiw + 1);
        Vector4 d1110 = hash(tix, tiy + 1, tiz + 1, tiw + 1);
        Vector4 d1111 = hash(tix + 1, tiy + 1, tiz + 1, tiw + 1);

        return Vector4.Lerp(Vector4.Lerp(Vector4.Lerp(Vector4.Lerp(d0000, d0001, tf.x), Vector4.Lerp(d0010, d0011, tf.x), tf.y), Vector4.Lerp(Vector4.Lerp(d0100, d0101, tf.x), Vector4.Lerp(d0110, d0111, tf.x), tf.y), tf.z),
                            Vector4.Lerp(Vector4.Lerp(Vector4.Lerp(d1000, d1001, tf.x), Vector4.Lerp(d1010, d1011, tf.x), tf.y), Vector4.Lerp(Vector4.Lerp(d1100, d1101, tf.x), Vector4.Lerp(d1110, d1111, tf.x), tf.y), tf.z), tf.w);
    }

    void LateUpdate()
    {
        for (int j = 0; j < lightArrays.Length; ++j)
        {
            MeshRenderer[] bulbs = lightArrays[j].bulbs;
            MeshRenderer[] lights = lightArrays[j].lights;

            // Lights 0, 3 and 6 act as bottom-left, bottom-right and top-right corners. The normal
            // comes from the two edges between them, right runs along the BL-to-TR diagonal, and
            // up is perpendicular to both.
            Vector3 posBL = lights[0].transform.parent.position;
            Vector3 posBR = lights[3].transform.parent.position;
            Vector3 posTR = lights[6].transform.parent.position;

            Vector3 planeNormal = Vector3.Cross(posBR - posBL, posTR - posBR).normalized;
            Vector3 planeRight = (posTR - posBL).normalized;
            Vector3 planeUp = Vector3.Cross(planeRight, planeNormal).normalized;

            for (int i = 0; i < lights.Length; ++i)
            {
                MeshRenderer light = lights[i];
                MeshRenderer bulb = bulbs[i];

                // Projects the light's parent onto the plane axes, then remaps each axis to -1..1
                // between the corners. InverseLerp clamps, so lights beyond the span land on -1 or
                // 1. A light halfway from BL to TR along right gets x = 0.5*2-1 = 0.
                Vector2 pt = new Vector2(Vector3.Dot(light.transform.parent.position, planeRight),
                    Vector3.Dot(light.transform.parent.position, planeUp));

                pt.x = Mathf.InverseLerp(Vector3.Dot(posBL, planeRight), Vector3.Dot(posTR, planeRight), pt.x) * 2 - 1;
                pt.y = Mathf.InverseLerp(Vector3.Dot(posBL, planeUp), Vector3.Dot(posBR, planeUp), pt.y) * 2 - 1;

                // Candidate orientations, all using planeUp as the up hint: toward the ancestor,
                // toward the orb, along the plane normal, and outward in the plane by pt for
                // fanning.
                Quaternion lookAtABkp = Quaternion.LookRotation(ancestor.position - light.transform.parent.position, planeUp);
                Quaternion lookAtOBkp = Quaternion.LookRotation(orb.position - light.transform.parent.position, planeUp);
                Quaternion lookRotBkp = Quaternion.LookRotation(planeNormal, planeUp);
                Quaternion fanRotBkp = Quaternion.LookRotation(pt.x * planeRight + pt.y * planeUp, planeUp);

                // perlin is fixed for each group and light. perlin2's z changes every frame
                // through Random.value, so the fade window below shifts between frames within one
                // noise cell.
                Vector4 perlin = Perlin(new Vector4(j, i, 0, 0));
                Vector4 perlin2 = Perlin(new Vector4(j, i, randomInput + Random.value, 1));

                light.transform.localScale = lightArrays[j].scale * scale;

                // Each slider is raised to 2^((noise*2-1)*randomOutput), an exponent between
                // 2^-randomOutput and 2^randomOutput. Example: randomOutput 1, noise 0.75 and
                // lookAtOrb 0.5 give an exponent of about 1.414 and a weight of about 0.375. The
                // fanning exponent is multiplied by 0, so fr equals fanning.
                float la = Mathf.Pow(lookAtOrb, Mathf.Pow(2, (perlin.x * 2 - 1) * randomOutput));
                float lb = Mathf.Pow(lookAtAncestor, Mathf.Pow(2, (perlin.y * 2 - 1) * randomOutput));
                float fr = Mathf.Pow(fanning, Mathf.Pow(2, (perlin.z * 2 - 1) * randomOutput * 0));
                // The slerps apply in sequence, so later targets dominate: an ancestor weight of 1
                // faces the ancestor whatever the orb and fanning weights are.
                light.transform.rotation = Quaternion.Slerp(Quaternion.Slerp(Quaternion.Slerp(lookRotBkp, fanRotBkp, smootherstep(fr)), lookAtOBkp, smootherstep(la)), lookAtABkp, smootherstep(lb));

                // Uses the forward axis just set, so the rotation must be assigned before the
                // position.
                light.transform.position = bulb.transform.position - light.transform.forward * offset * radii[i];

                // Created on first use and shared by every renderer. SetPropertyBlock copies the
                // values, and the Clear calls below stop values carrying over from the previous
                // light.
                if (propertyBlock == null) { propertyBlock = new MaterialPropertyBlock(); }
                if (propertyBlock2 == null) { propertyBlock2 = new MaterialPropertyBlock(); }
                
                propertyBlock.Clear();
                propertyBlock2.Clear();

                // Each light fades in over a 0.1-wide window of fade that starts at 0.9*perlin2.w.
                // With w = 0.5 the window is 0.45 to 0.55, and fade = 0.5 gives 0.5, which stays
                // 0.5 after easing. The volume colour is also divided by the group scale, so
                // larger groups are dimmer.
                propertyBlock.SetColor("_Color", 0.33f * volumeColor * smootherstep(Mathf.InverseLerp(Mathf.Lerp(0, 0.9f, perlin2.w), Mathf.Lerp(0.1f, 1, perlin2.w), fade)) / lightArrays[j].scale);
                light.SetPropertyBlock(propertyBlock);

                // The bulb uses the same fade factor as its light, so the two fade in together.
                propertyBlock2.SetColor("_EmissiveColor", 1 * bulbColor * smootherstep(Mathf.InverseLerp(Mathf.Lerp(0, 0.9f, perlin2.w), Mathf.Lerp(0.1f, 1, perlin2.w), fade)));
                propertyBlock2.SetFloat("_Emission", 1);
                bulb.SetPropertyBlock(propertyBlock2);
            }
        }

    }

    /// <summary>
    /// At the centroid of the three reference points, draws red, green and blue lines for the
    /// right, up and normal axes. It then draws white polylines through the light parents and
    /// through the bulbs in array order.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        for (int j = 0; j < lightArrays.Length; ++j)
        {
            MeshRenderer[] lights = lightArrays[j].lights;

            Vector3 posBL = lights[0].transform.parent.position;
            Vector3 posBR = lights[3].transform.parent.position;
            Vector3 posTR = lights[6].transform.parent.position;

            Vector3 planeCenter = (posBL + posTR + posBR) / 3.0f;
            Vector3 planeNormal = Vector3.Cross(posBR - posBL, posTR - posBR).normalized;
            Vector3 planeRight = (posTR - posBL).normalized;
            Vector3 planeUp = Vector3.Cross(planeRight, planeNormal).normalized;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(planeCenter, planeCenter + planeRight);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(planeCenter, planeCenter + planeUp);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(planeCenter, planeCenter + planeNormal);

            Gizmos.color = Color.white;
            for (int i = 1; i < lights.Length; ++i)
            {
                Gizmos.DrawLine(lights[i - 1].transform.parent.position, lights[i].transform.parent.position);
            }

            for (int i = 1; i < lightArrays[j].bulbs.Length; ++i)
            {
                Gizmos.DrawLine(lightArrays[j].bulbs[i - 1].transform.position, lightArrays[j].bulbs[i].transform.position);
            }
        }
    }
}
