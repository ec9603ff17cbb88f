/*
 * Moves a sound along a path of points at intervals. Start caches the segment lengths and creates
 * a child travel point that the travelling sound follows. Update waits a random time between
 * minInterval and maxInterval, then starts the sound and moves the travel point along each segment
 * at speed units per second. Each play point's one-shot fires once per trip when its segment and
 * fraction are reached. At the end of the path it stops the sound, resets the play points and
 * waits again.
 */
using UnityEngine;

public class AudioEnvPipe : MonoBehaviour {
    /*********************************************************************/
    /***                              VARIABLES                        ***/
    /*********************************************************************/
    [SpaceAttribute]
    private float currentInterval;
    private float counter;

    [Header ("Travel Event")]
    public AudioSourceController travelAud;

    [Header ("Speed")]
    public float speed;

    [Header ("Interval")]
    public float minInterval = 10.0f;
    public float maxInterval = 20.0f;

    public bool isActive = true;
    private bool isTraveling = false;
    private int currentPath = 0;
    /// <summary>
    /// Fraction from 0 to 1 along the current segment.
    /// </summary>
    private float t;

    private Vector3 currentPlayPos;

    [Header ("Path")]
    public bool showPath = false;
    /// <summary>
    /// Needs at least two points; Start sizes distances as one fewer than the points.
    /// </summary>
    public Transform[] points;
    private float[] distances;
    private Transform travelPoint;

    [System.Serializable]
    public class PlayPoint {
        public int pathIndex;

        [Range (0, 1)]
        public float frac;
        public AudioSourceController audioEvent;
        bool hasPlayed;

        public void PlaySound (Vector3 playPos, MonoBehaviour ctx) {
            Audio.PlayAtPos (audioEvent, playPos, ctx);
            hasPlayed = true;
        }

        public void Reset () {
            hasPlayed = false;
        }

        public bool HasPlayed () {
            return hasPlayed;
        }
    }

    [SpaceAttribute]
    public PlayPoint[] playPoints;

    // Use this for initialization
    void Start () {
        distances = new float[points.Length - 1];
        for (int i = 0; i < distances.Length; i++) {
            float d = Vector3.Distance (points[i].position, points[i + 1].position);
            // Zero-length segments get 0.1 so Update never divides by zero.
            if (d == 0) { d = 0.1f; }
            distances[i] = d;
        }

        // First wait is chosen here; each later wait is picked when a trip starts.
        currentInterval = Random.Range (minInterval, maxInterval);

        // The travelling sound follows this created transform, not the pipe object.
        travelPoint = new GameObject ().transform;
        travelPoint.name = "Travel Point";
        travelPoint.parent = transform;
        travelPoint.position = points[0].position;
        travelAud.transformToFollow = travelPoint;
    }

    // Update is called once per frame
    void Update () {
        if (!isActive) { return; }

        if (!isTraveling) {
            // Counts only while idle, so the interval is the gap between trips.
            counter += Time.deltaTime;
            if (counter >= currentInterval) {
                isTraveling = true;
                currentInterval = Random.Range (minInterval, maxInterval);
                counter = 0;
                Audio.Play (travelAud, this);
            }
        }

        if (!isTraveling) { return; }

        // Dividing by segment length keeps the speed constant: a 10-unit segment at speed 5 takes
        // 2 s.
        t += ((Time.deltaTime / distances[currentPath]) * speed);

        if (t >= 1) {
            currentPath++;
            // The leftover fraction carries into the next segment instead of being dropped.
            t--;
            // Past the last segment the trip ends and t and currentPath return to 0, so the
            // position below resolves to the first point.
            if (currentPath >= distances.Length) {
                isTraveling = false;
                currentPath = 0;
                t = 0;

                //Reset Play Points
                for (int i = 0; i < playPoints.Length; i++) {
                    playPoints[i].Reset();
                }

                Audio.Stop (travelAud, this);
            }
        }

        currentPlayPos = Vector3.Lerp (points[currentPath].position, points[currentPath + 1].position, t);
        travelPoint.position = currentPlayPos;

        //Check Points
        for (int i = 0; i < playPoints.Length; i++) {
            // A point whose fraction is stepped over within a frame still fires on the first frame
            // past it, at the current position rather than its own.
            if (playPoints[i].pathIndex == currentPath && t >= playPoints[i].frac && !playPoints[i].HasPlayed()) {
                playPoints[i].PlaySound (currentPlayPos, this);
            }
        }
    }

    void OnDrawGizmosSelected () {
        DrawDebug ();
    }

    /// <summary>
    /// Unselected gizmos draw only when showPath is set; OnDrawGizmosSelected draws regardless.
    /// </summary>
    void OnDrawGizmos () {
        if (!showPath) { return; }
        DrawDebug ();
    }

    /// <summary>
    /// The current-position sphere is drawn only in play mode; each play point's sphere reads the
    /// next point after its pathIndex, so that index must be below the last point.
    /// </summary>
    private void DrawDebug () {
        //Current Pos
        if (Application.isPlaying) {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere (currentPlayPos, 2.0f);
        }

        //Lines
        Gizmos.color = Color.red;
        if (points.Length > 1) {
            for (int i = 0; i < points.Length - 1; i++) {
                Gizmos.DrawLine (points[i].position, points[i + 1].position);
            }
        }

        //Play Points
        Gizmos.color = Color.yellow;
        if (playPoints.Length != 0) {
            for (int i = 0; i < playPoints.Length; i++) {
                Gizmos.DrawSphere (Vector3.Lerp (points[playPoints[i].pathIndex].position, points[playPoints[i].pathIndex + 1].position, playPoints[i].frac), 1.7f);
            }
        }
    }
}
