/*
 * Reveals a symbol inside a sphere as the referenced Orb comes near, and drives an audio intensity
 * from the orb's distance. A hide fraction of 1 means fully hidden. Start records the symbol's
 * initial position and scale, clones both materials and applies the hidden look once. Each Update
 * sets a target fraction from the flat distance to revealPivot, then eases toward it, moving and
 * scaling the symbol and darkening the materials.
 */
using UnityEngine;

public class KeySphere : MonoBehaviour
{
	public Transform symbol;
	public Transform symbolPivot;
	public GuidReference bulletOrb_ref;

	/// <summary>
	/// Scale multiplier applied to the symbol when it is fully hidden.
	/// </summary>
	public float hiddenScale = 2.0f;

	/// <summary>
	/// Within revealInner the symbol is fully shown; beyond revealOuter it is fully hidden.
	/// </summary>
	public float revealInner = 1f;
	public float revealOuter = 3f;
	public float revealSpeed = 5f;

	[Space]
	public Renderer sphereRenderer;
	public Renderer symbolRenderer;

	public float hiddenPosZ;
    public Transform revealPivot;

    public bool debug;

	[ReadOnly][SerializeField]
	private float currentHideFraction;
	private float targetHideFraction;

	private Material sphereMatIntance;
	private Material symbolMatIntsance;

	private float initialPosZ;
	private Vector3 initialScale;
	
    [Header( "Audio" )]
    public AudioSourceController audTone;
	public AnimationCurve audioDistanceCurve;
	[Space]
	readonly float minDistance = 4;
	readonly float maxDistance = 12;
	/// <summary>
	/// Per-second rate at which the audio proximity falls; it rises instantly.
	/// </summary>
	public float proximityDownSpeed=8;

    private AudioParameter paramIntensity;
	private Orb bulletOrb;

	private Color matLightColorStart;

	private float proximity;

	void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded( this );
	}

    void Start()
	{
		bulletOrb = bulletOrb_ref.gameObject.GetComponent<Orb>();

		initialPosZ = symbol.localPosition.z;
		initialScale = symbol.localScale;
		// Begins fully hidden, so the first UpdateSymbol places the symbol at hiddenPosZ and
		// hiddenScale.
		currentHideFraction = 1f;
		targetHideFraction = 1f;

		sphereMatIntance = new Material( sphereRenderer.sharedMaterial );
		sphereRenderer.sharedMaterial = sphereMatIntance;
		matLightColorStart = sphereMatIntance.GetColor( "_FogColor" );

        symbolMatIntsance = new Material( symbolRenderer.sharedMaterial );
        symbolRenderer.sharedMaterial = symbolMatIntsance;

        UpdateSymbol();

        paramIntensity = new AudioParameter( audTone, "intensity", this );
	}

	void Update()
	{
		Vector3 orbPos = bulletOrb.transform.position;
		float dist = orbPos.DistanceFlat( revealPivot.position );
		// Example: inner 1, outer 3 and distance 2 give 0.5, so the symbol is half revealed.
		targetHideFraction = Mathf.InverseLerp( revealInner, revealOuter, dist );


		// audio
		{
			// Also a flat distance, but measured to this transform rather than revealPivot.
			float dist3d = orbPos.DistanceFlat( transform.position );
			// Arguments are reversed, so 12 or more maps to 0 and 4 or less to 1. Example: a
			// distance of 8 gives 0.5 before the curve.
			float scalar = Mathf.InverseLerp( maxDistance, minDistance, dist3d );

			scalar = audioDistanceCurve.Evaluate( scalar );

			if( scalar > proximity )
			{
				proximity = scalar;
			}
			else
			{
				proximity = Mathf.MoveTowards( proximity, scalar, Time.deltaTime * proximityDownSpeed );
			}

			paramIntensity.Set( proximity );
		}

		
		// Skips material and transform writes once the fraction has settled.
		if( !Mathf.Approximately( currentHideFraction, targetHideFraction ) )
		{
			UpdateSymbol();
		}
	}



	private void UpdateSymbol()
	{
		// Frame-rate dependent ease. At revealSpeed 5 and 60 fps, each frame closes about 8% of
		// the gap. If revealSpeed × deltaTime reaches 1, Lerp clamps and snaps to the target.
		currentHideFraction = Mathf.Lerp( currentHideFraction, targetHideFraction, revealSpeed * Time.deltaTime );

		Vector3 symbolPos = symbol.localPosition;
		symbolPos.z = Mathf.Lerp( initialPosZ, hiddenPosZ, currentHideFraction );
		symbol.localPosition = symbolPos;

		Vector3 symbolScale = Vector3.Lerp( initialScale, initialScale * hiddenScale, currentHideFraction );
		symbol.localScale = symbolScale;

		sphereMatIntance.SetColor( "_FogColor", Color.Lerp( matLightColorStart, Color.black, currentHideFraction ) );
		symbolMatIntsance.SetColor( "_BaseColor", Color.Lerp( Color.white, Color.black, currentHideFraction ) );
	}



	void OnDrawGizmos()
	{
		if( debug )
		{
			Color col = Color.green;
			col.a = 0.2f;
			Gizmos.color = col;

			Gizmos.DrawSphere( revealPivot.position, revealInner );

			col = Color.yellow;
			col.a = 0.1f;
			Gizmos.color = col;

			Gizmos.DrawSphere( revealPivot.position, revealOuter );
		}
	}
}
