/*
 * Runs a timed attack sequence for SunBoss. The head follows the player, the boss waits, rises
 * while jittering, holds and jitters while firing, then sinks back to where it started. OnEnter
 * starts the Anticipate sub-state, and each OnUpdate call runs the current sub-state, whose Set
 * method resets the shared timer first. Complete does nothing, so callers poll GetSubState to see
 * when the sequence has ended.
 */
using Gameplay.StateMachine;
using UnityEngine;

namespace Gameplay.Bosses.Sun {
  [System.Serializable]
  public class AggressiveState : MiniStateBase<SunBoss> {
    public float anticipateDuration = 2f;
    /// <summary>
    /// Boss position saved when the raise begins; the jitter and the final descent are both
    /// measured from it.
    /// </summary>
    private Vector3 bossPosOrignal;
    private Vector3 offset;

    private float subStateTimer;
    public enum SubState { Unknown, Anticipate, Raise, Fire, Lower, Complete }
    private SubState subState;
    private bool wakeup;

    /// <summary>
    /// Read only when firing starts, and OnEnter does not reset it, so a value set before one run
    /// carries into the next.
    /// </summary>
    public void PrepareState(bool wakeupSet) {
      wakeup = wakeupSet;
    }

    public override void OnEnter() {
      stateMachine.SetLookAtFollow();
      SetAnticipateState();
    }

    private void SetAnticipateState() {
      subStateTimer = 0f;
      subState = SubState.Anticipate;
    }
    private void AnticipateState() {
      subStateTimer += Time.deltaTime;
      if (subStateTimer > anticipateDuration) {
        SetRaiseState();
      }
    }

    private void SetRaiseState() {
      bossPosOrignal = stateMachine.bossTransform.position;
      subStateTimer = 0f;
      subState = SubState.Raise;
    }

    /// <summary>
    /// Upward speed grows with fraction, so over the 1.75 s raise the boss climbs about 0.875 units
    /// (the integral of t/1.75 from 0 to 1.75).
    /// </summary>
    private void RaiseState() {
      subStateTimer += Time.deltaTime;
      float fraction = subStateTimer / 1.75f;
      // Jitter is added to the saved x and z each frame rather than to the current position, so it
      // never drifts; offset.y stays zero.
      offset.x = Random.Range(-0.2f, 0.2f);
      offset.z = Random.Range(-0.2f, 0.2f);
      Vector3 pos = bossPosOrignal;
      pos.y = stateMachine.bossTransform.position.y;
      pos.y += 1f * fraction * Time.deltaTime;
      pos += offset;
      stateMachine.bossTransform.position = pos;

      if (fraction >= 1f) {
        SetFireState();
      }
    }

    private void SetFireState() {
      // Calm visuals are swapped for aggressive ones only when PrepareState was given true.
      if (wakeup) {
        stateMachine.bossVisualsCalm.SetActive(false);
        stateMachine.bossVisualsAggressive.SetActive(true);
      }
      subStateTimer = 0f;
      subState = SubState.Fire;
    }

    private void FireState() {
      subStateTimer += Time.deltaTime;
      float fraction = subStateTimer / 1f;
      offset.x = Random.Range(-0.2f, 0.2f);
      offset.z = Random.Range(-0.2f, 0.2f);

      Vector3 pos = bossPosOrignal;
      pos.y = stateMachine.bossTransform.position.y;
      pos += offset;
      stateMachine.bossTransform.position = pos;

      if (fraction >= 1f) {
        SetLowerState();
      }
    }

    private void SetLowerState() {
      subStateTimer = 0f;
      subState = SubState.Lower;
    }

    private void LowerState() {
      // Moves back toward the saved position at 4 units per second, so undoing the roughly
      // 0.875-unit rise takes about 0.22 s.
      var pos = Vector3.MoveTowards(stateMachine.bossTransform.position, bossPosOrignal, 4f * Time.deltaTime);
      stateMachine.bossTransform.position = pos;

      float diffY = Mathf.Abs(pos.y - bossPosOrignal.y);
      if (diffY < 0.01f) {
        SetCompleteState();
      }
    }

    private void SetCompleteState() {
      // Snaps exactly onto the saved position, removing the leftover gap under 0.01 units and any
      // x/z jitter.
      stateMachine.bossTransform.position = bossPosOrignal;
      subState = SubState.Complete;
    }

    private void CompleteState() {

    }

    public override void OnUpdate(float stateTime) {
      switch (subState) {
        case SubState.Anticipate:
          AnticipateState();
          break;
        case SubState.Raise:
          RaiseState();
          break;
        case SubState.Fire:
          FireState();
          break;
        case SubState.Lower:
          LowerState();
          break;
        case SubState.Complete:
          CompleteState();
          break;
      }
    }

    public override string ToString() {
      return base.ToString() + " " + subState.ToString();
    }

    public SubState GetSubState() {
      return subState;
    }
  }
}
