/*
 * Spawns bird-prefab flocks that fly across the vista and despawns them when they pass an end
 * area. Awake disables the component, and Init enables it with an empty flock list. Update counts
 * down a random timer and launches a flock whenever fewer than the maximum are flying. It moves
 * each flock at 10 units per second and destroys it once its tail is past the end box's plane.
 * Each frame, one bird animator in round-robin order gets a new random value.
 */
using System.Collections.Generic;
using Welbelor;
using UnityEngine;

public class IntroSequenceBirds : MonoBehaviour
{
    [System.Serializable]
    public struct Flock
    {
        public Transform    transform;
        public Vector3      startWorldPos;
        public Vector3      dir;
        public List<Animator> birdAnimators;
        public float        length;
    }

    [Header("Flock Settings")]
    [SerializeField] private float    _timeBetweenFlocksMin = 15;
    [SerializeField] private float    _timeBetweenFlocksMax = 30;
    [SerializeField] private int      _maxFlocksAtOnce      = 3;
    [SerializeField] private int      _birdsPerFlockMin     = 4;
    [SerializeField] private int      _birdsPerFlockMax     = 12;
    [SerializeField] private float    _birdSizeMin          = 2.2f;
    [SerializeField] private float    _birdSizeMax          = 3.3f;

    [SerializeField] private GameObject   _birdPrefab;
    [SerializeField] private BoxCollider  _startRangeCollider;
    [SerializeField] private BoxCollider  _endRangeCollider;
    [SerializeField] private LayerMask    _avoidLayerMask;

    private List<Flock>          _flocks;
    private float                _launchTimer;
    private int                  _flockIndex;
    private int                  _birdIndex;

    public void Awake()
    {
        // Starts disabled so no flocks fly until Init is called.
        this.enabled = false;
    }

    public void Init()
    {
        this.enabled = true;
        // _launchTimer starts at zero, so the first Update after the first Init launches a flock
        // at once.
        _flocks      = new List<Flock>();
    }

    private void LaunchNewFlock()
    {
		Flock newFlock = new Flock();
		newFlock.transform = new GameObject("Flock").transform;
	    // Random point within the start box's local x and y extent, taken as size times a value in
	    // -0.5..0.5, with z at 0.
	    var rand = new Vector2(Random.Range(-0.5f, 0.5f) * _startRangeCollider.size.x, Random.Range(-0.5f, 0.5f) * _startRangeCollider.size.y);
	    var zeroToOneStartPoint = new Vector3(rand.x, rand.y, 0.0f);
		newFlock.startWorldPos     = _startRangeCollider.transform.TransformPoint(zeroToOneStartPoint);

		Vector2 randEnd = Vector2.zero;
		bool     needsRandomEnd = true;
		// End points are retried until a ray cast from 50 units along the flight direction hits
		// nothing on the avoid layers. The end is held at start height, so flocks fly level.
		while (needsRandomEnd)
		{
			randEnd = new Vector2(Random.Range(-0.5f, 0.5f) * _endRangeCollider.size.x, Random.Range(-0.5f, 0.5f) * _endRangeCollider.size.y);
			var zeroToOneEndPoint = new Vector3(randEnd.x, randEnd.y, 0.0f);
			var endWorldPos = _endRangeCollider.transform.TransformPoint(zeroToOneEndPoint);
			endWorldPos.y          = newFlock.startWorldPos.y;
			newFlock.dir = (endWorldPos - newFlock.startWorldPos).normalized;

			needsRandomEnd = Physics.Raycast(newFlock.startWorldPos + newFlock.dir * 50.0f, newFlock.dir, out var _, float.MaxValue, _avoidLayerMask);
		}

		newFlock.birdAnimators = new List<Animator>();

		// The int overload excludes its maximum, so +1 makes the range 4 to 12 inclusive with the
		// defaults.
		int   birdsToSpawn = Random.Range(_birdsPerFlockMin, _birdsPerFlockMax + 1);
		float birdsToSpawnAsFloat = birdsToSpawn;
		if (birdsToSpawn > 2)
		{
			// Starting in the left 30% of the start box, or ending in the right 30% of the end
			// box, cuts a flock of three or more birds to 1 or 2. Random.Range(1, 3) on ints
			// returns only 1 or 2.
			if((rand.x / (_startRangeCollider.size.x * 0.5f) <= -0.4f) || (randEnd.x / (_endRangeCollider.size.x * 0.5f) >= 0.4f))
			{
				birdsToSpawnAsFloat = Random.Range(1, 3);
			}
		}

		birdsToSpawn = (int)birdsToSpawnAsFloat;

		for (int b = 0; b < birdsToSpawn; ++b)
        {
	        Transform bird    = Instantiate(_birdPrefab).transform;
            bird.parent = newFlock.transform;
		    float maxPositionOffsetX = 3.0f;
		    float maxPositionOffsetY = 1.5f;
		    float maxPositionOffsetZ = 3.0f;
		    // Birds fan out alternately to each side and backward. Bird 0 sits at the origin, bird
		    // 1 at x -3 z -3, and bird 2 at x 6 z -6.
		    float offsetX =  ((b % 2) == 0) ? 1.0f : -1.0f;
		    bird.localPosition = new Vector3(b * maxPositionOffsetX * offsetX, Random.Range(-maxPositionOffsetY, maxPositionOffsetY), -b * maxPositionOffsetZ);
            bird.localRotation = Quaternion.identity;
		    float birdSize = Random.Range(_birdSizeMin, _birdSizeMax);
		    bird.localScale    = Vector3.one * birdSize;
            Animator anim = bird.GetComponent<Animator>();
            anim.Play((Random.Range(0.0f, 1.0f) > 0.5f) ? "VistaFlyIdle01" : "VistaFlyIdle02", 0, Random.Range(0.0f, 1.0f));
		    // Smaller birds animate faster: size 2.2 gives t 1 and speed 1.3, while size 3.3 gives
		    // t -1 and speed 0.7.
		    float t = Mathf.InverseLerp(_birdSizeMax, _birdSizeMin, birdSize) * 2.0f - 1.0f;
		    anim.SetFloat("_AnimSpeed", 1.0f + t * 0.3f);
            newFlock.birdAnimators.Add(anim);
        }

		// Six units per bird; with 4 birds the tail length is 24.
		newFlock.length = birdsToSpawn * 3.0f * 2;

		newFlock.transform.parent        = transform;
		newFlock.transform.position      = newFlock.startWorldPos;
		newFlock.transform.rotation      = Quaternion.LookRotation(newFlock.dir);

		_flocks.Add(newFlock);
		newFlock.transform.gameObject.SetActive(true);

		// The next launch waits 15 to 30 s with the defaults, and counting starts only after this
		// flock is created.
		_launchTimer = Random.Range(_timeBetweenFlocksMin, _timeBetweenFlocksMax);
    }

    private void Update()
    {
        _launchTimer    -= Time.deltaTime;

        if (_launchTimer < 0.0f && _flocks.Count < _maxFlocksAtOnce)
        {
            LaunchNewFlock();
        }

        for (int f = 0; f < _flocks.Count; ++f)
        {
            // Each flock moves 10 units per second along its direction.
            _flocks[f].transform.localPosition += _flocks[f].dir * Time.deltaTime * 10.0f;

            // The test point is length behind the flock's position along its forward axis. The
            // flock is destroyed once that point lies behind the end box's local z = 0 plane.
            if (_endRangeCollider.transform.InverseTransformPoint(_flocks[f].transform.position - _flocks[f].transform.forward * _flocks[f].length).z < 0.0f)
            {
                Destroy(_flocks[f].transform.gameObject);
                _flocks.RemoveAt(f);
            }
        }

        // One animator per frame receives a random _RandNext of 0 or 1. The indices walk through
        // each flock's birds, then on to the next flock, wrapping to the start.
        _birdIndex++;
        if (_flocks.Count > 0)
        {
            if (_flockIndex >= _flocks.Count)
            {
                _flockIndex = 0;
                _birdIndex = 0;
            }

            if (_birdIndex >= _flocks[_flockIndex].birdAnimators.Count)
            {
                _birdIndex = 0;
                _flockIndex++;

                if (_flockIndex >= _flocks.Count)
                {
                    _flockIndex = 0;
                    _birdIndex = 0;
                }
            }
            _flocks[_flockIndex].birdAnimators[_birdIndex].SetInteger("_RandNext", (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f) ? 0 : 1);
        }
    }
}
