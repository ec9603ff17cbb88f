/*
 * Moves a hovering creature around its parent's local space. Each leg targets a random point
 * inside a sphere around one of the configured positions and starts after a random pause. A leg
 * either drifts in a straight eased line to another point in the same sphere, or follows a cubic
 * Bezier curve to the next sphere in order while turning to face along it. NextPosition plans each
 * leg: its endpoints, control points, lean, pause and duration. Update flaps the wings, adds a
 * vertical wobble, banks the body and calls NextPosition again when the leg ends.
 */
using UnityEngine;

public class DragonFly : MonoBehaviour {
	[SerializeField] private Transform wingLeft;
	[SerializeField] private Transform wingRight;

	[Header("MOVEMENT")]
	[Space]
	[SerializeField] private float     moveSpeed                = 1;
	[SerializeField] private float     wobbleSpeed              = 15;
	[SerializeField] private float     wobbleAmount             = 0.1f;
	[SerializeField, Range(0, 90)] private float     leanAmount               = 90;
	/// <summary>
	/// Chance per leg of staying around the current location; with 0.75, about three legs in four
	/// stay and the rest move on to the next index.
	/// </summary>
	[SerializeField, Range(0, 1)]  private float     sameNextRatio            = 0.75f;
	[SerializeField, Min(0)]       private float     maxTimeBetweenMovements  = 1;

	[Header("WINGS")]
	[Space]
	[SerializeField] private float     wingSpeed                = 40;
	[SerializeField] private float     wingAngle                = 10;

	[Header("LOCATIONS")]
	[Space]
	[SerializeField] private Vector3[] localPositions;
	[SerializeField] private float     locationRadius           = 0.5f;
	// positions and points between, to move to

	private bool initialized = false;
	
	// animation
	private Transform _transform;
	private Quaternion _currentRotation = Quaternion.identity;
	private Quaternion _leanRotation = Quaternion.identity;
	
	private Vector3 _currentPosition;
	private Vector3 _nextPosition;
	private Vector3 _controlPosition1;
	private Vector3 _controlPosition2;
	
	private int     _currentPositionIndex;

	private float   _transitionTime;
	private float   _transitionDuration;

	private float   _wobble;

	private Vector3 _movePosition;

	private bool    _lookForward;

	private float   _leanDirection;

	private void Awake ()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start () {
		_transform = transform;
		// An empty list falls back to the starting local position, so every index lookup finds an
		// entry and the modulo in NextPosition never divides by zero.
		if (localPositions.Length == 0) {
			localPositions = new [] { _transform.localPosition };
		}
		
		// set initial values
		_currentPosition = _nextPosition = GetRandomInsideLocation(_currentPositionIndex);

		_transform.localPosition = _currentPosition;
		_transform.localRotation = _currentRotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
		
		NextPosition(); // random next position
		initialized = true;
	}

	void Update () {
		if(!initialized || Time.deltaTime <= 0f)
			return;
		// wings yooo
		var wingZ = FastSin(Time.time * wingSpeed) * wingAngle;
		wingLeft.localRotation  = Quaternion.Euler(0, 0, wingZ);
		wingRight.localRotation = Quaternion.Euler(0, 0, -wingZ);
		
		// gentle wobble to add more liveliness
		_wobble = FastSin(Time.time * wobbleSpeed) * wobbleAmount;
		
		if (_transitionTime >= 0f) {
			// progress in translation to next position
			_transitionTime = Mathf.Min(_transitionDuration, _transitionTime + Time.deltaTime);
			var lt = Mathf.Clamp01(_transitionTime / _transitionDuration);
			var t  = EaseOutQuad(lt);
			
			if (_lookForward) { // translate by a bezier curve

				var pos = CubicBezierCurve(
					_currentPosition,
					_controlPosition1,
					_controlPosition2,
					_nextPosition,
					t
				);
				
				// Skipped on the leg's final frame, where the eased curve flattens out, so the
				// heading set on the previous frame carries into the next leg's control points.
				if(_transitionTime < _transitionDuration) {
					_currentRotation = Quaternion.LookRotation(new Vector3(
						pos.x - _movePosition.x,
						0,
						pos.z - _movePosition.z
					));
				}

				_movePosition = pos;
			} else { // simple translation
				_movePosition = Vector3.LerpUnclamped(_currentPosition, _nextPosition, t);
			}

			// do that fancy thing. sine y y y y y
			var lean = lt * 2f - 1f;
			// A parabola that is 0 at both ends of the leg and 1 at its middle; for lt = 0.25,
			// lean is -0.5 and becomes 0.75.
			lean = 1f - lean * lean;
			_leanRotation = Quaternion.Euler(0, 0, lean * _leanDirection * leanAmount);
			
			if(_transitionTime >= _transitionDuration) // done progressing, set next position
				NextPosition();
		} else {
			_transitionTime += Time.deltaTime;
		}

		var position = _movePosition;
		position.y += _wobble;

		_transform.localPosition = position;
		_transform.localRotation = _currentRotation * _leanRotation;
	}

	private Vector3 CubicBezierCurve (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		var u = 1f - t;
		var tt = t * t;
		var uu = u * u;

		return uu * u * p0 + 3f * uu * t * p1 + 3f * u * tt * p2 + tt * t * p3;
	}

	private void NextPosition () {
		_currentPosition = _nextPosition;
		
		float curveLength;

		if (Random.Range(0f, 1f) < sameNextRatio) { // move away and towards same position, don't use control points
			_nextPosition = GetRandomInsideLocation(_currentPositionIndex);
			// The doubled straight distance makes these in-place legs slower; a 0.4 unit hop at
			// moveSpeed 1 lasts 0.8 s.
			curveLength = Vector3.Distance(_currentPosition, _nextPosition) * 2;
			_lookForward = false;
		} else { // go to next position with a custom rotation

			_currentPositionIndex = (_currentPositionIndex + 1) % localPositions.Length;
			_nextPosition = GetRandomInsideLocation(_currentPositionIndex);
			
			curveLength = Vector3.Distance(_currentPosition, _nextPosition);
			// Both control points are pushed ahead along the current heading by half the straight
			// distance, the first from the start and the second from the midpoint, so the curve
			// leaves in the facing direction before bending toward the target.
			_controlPosition1 = _currentPosition + _currentRotation * Vector3.forward * (curveLength / 2);
			_controlPosition2 = (_currentPosition + _nextPosition) / 2 + _currentRotation * Vector3.forward * (curveLength / 2);
			
			// simulate a bezier curve, get approximate length
			var lastPosition = _currentPosition;
			curveLength = 0f;
			// Sums 20 chord lengths as an approximate arc length, so moveSpeed reads as units per
			// second along the curve.
			for (var i = 1; i <= 20; i++) {
				var pos = CubicBezierCurve(
					_currentPosition,
					_controlPosition1,
					_controlPosition2,
					_nextPosition,
					i / 20f // 0.05 increments
				);
				curveLength += Vector3.Distance(lastPosition, pos);
				lastPosition = pos;
			}
			
			_lookForward = true;
		}

		Vector3 forward = _currentRotation * Vector3.forward;
		
		// explicit curve looks
		_leanDirection = Vector2.SignedAngle(
			new Vector2(forward.x, forward.z),
			new Vector2(_nextPosition.x - _currentPosition.x, _nextPosition.z - _currentPosition.z)
		) / 180;
		
		// Remaps the signed angle fraction x as 1 - (1 - x)^2. For example, x = 0 gives 0, x = 0.5
		// gives 0.75, x = 1 gives 1 and x = -0.5 gives -1.25, so the sign follows the turn side
		// when it scales the roll in Update.
		_leanDirection = 1f - _leanDirection;
		_leanDirection = 1f - _leanDirection * _leanDirection;
		
		// The negative start makes Update wait up to maxTimeBetweenMovements before the leg
		// begins; the 0.1 s floor keeps the later division by the duration away from zero.
		_transitionTime     = Random.Range(-maxTimeBetweenMovements, 0f);
		_transitionDuration = Mathf.Max(0.1f, curveLength / moveSpeed);
	}
	
	/// <summary>
	/// The input here is a non-negative time times a speed, so % keeps it in 0 to 2π and the shift
	/// moves it to -π to π; the outer negation undoes that shift, since sin(x - π) = -sin(x).
	/// </summary>
	private static float FastSin(float t)
	{
		// Always wrap input angle between -PI and PI
		t = t % (Mathf.PI * 2) - Mathf.PI;
		return -(1.27323954f * t + -0.405284735f * t * (t < 0.0f ? -t : t));
	}
	
	private static float EaseOutQuad (float t) {
		return 1f - (1 - t) * (1 - t);
	}
	
	private Vector3 GetRandomInsideLocation (int index) {
		return localPositions[index] + Random.insideUnitSphere * locationRadius;
	}

	private void OnDrawGizmosSelected () {
		if(localPositions.Length == 0) return;
		
		Gizmos.color = Color.yellow;
		// localPositions are relative to the parent, so gizmos are drawn in the parent's space;
		// starting from the last entry closes the loop of lines.
		if (transform.parent != null) {
			Gizmos.matrix = transform.parent.localToWorldMatrix;
		}

		var lastPosition = localPositions[localPositions.Length - 1];
		foreach (var position in localPositions) {
			Gizmos.DrawSphere(position, locationRadius);
			Gizmos.DrawLine(lastPosition, position);
			lastPosition = position;
		}
	}
}
