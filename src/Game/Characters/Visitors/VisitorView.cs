/*
 * Passes a tavern visitor's targets and flags into its behavior graph blackboard by variable name,
 * and raises events when callers report arriving at or leaving the order station. It also snaps
 * the visitor onto a seat and turns it toward its dish.
 */
using System;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.AI;
using Action = System.Action;

namespace Game.Characters.Visitors {
  public class VisitorView : MonoBehaviour {
    [SerializeField]
    private BehaviorGraphAgent behaviorGraphAgent;

    public EVisitorState CurrentState { get; private set; }
    public event Action OnArrivedAtStation;
    public event Action OnLeavedAtStation;

    public void SetOrderStationPos(Transform pos) {
      // Each setter writes a blackboard variable by name, so the string must match the variable in
      // the assigned graph.
      behaviorGraphAgent.BlackboardReference.SetVariableValue("OrderStation", pos);
    }

    public void SetDishPos(Transform pos) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("DishPos", pos);
    }

    public void SetTavernEntrancePos(Transform pos) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("TavernEntrance", pos);
    }

    public void SetTavernExitPos(Transform pos) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("TavernExit", pos);
    }

    public void SetCanEatingValue(bool canEating) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("CanEating", canEating);
    }

    public void SetEatingDurationS(float seconds) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("EatingDurationS", seconds);
    }

    public void SetCanPayValue(bool canPay) {
      behaviorGraphAgent.BlackboardReference.SetVariableValue("CanPay", canPay);
    }

    public void SetVisitorState(EVisitorState state) {
      // State is kept both locally, for code reading CurrentState, and on the blackboard for the
      // graph.
      CurrentState = state;
      behaviorGraphAgent.BlackboardReference.SetVariableValue("EVisitorState", state);
    }

    public void NotifyArrivedAtStation() {
      OnArrivedAtStation?.Invoke();
    }

    public void NotifyLeavedAtStation() {
      OnLeavedAtStation?.Invoke();
    }

    public void SnapToSeatAndFaceDish(Transform seatPoint, Transform dishPoint) {
      if (seatPoint == null) {
        return;
      }

      Vector3 snappedPosition = seatPoint.position;
      NavMeshAgent navMeshAgent = GetComponentInChildren<NavMeshAgent>();
      // When the agent is active on the NavMesh it is warped and its path and velocity cleared so
      // it stays on the seat; otherwise the transform is moved directly.
      if (navMeshAgent != null && navMeshAgent.enabled) {
        if (navMeshAgent.isOnNavMesh) {
          navMeshAgent.Warp(snappedPosition);
          navMeshAgent.ResetPath();
          navMeshAgent.velocity = Vector3.zero;
        } else {
          transform.position = snappedPosition;
        }
      }
      else {
        transform.position = snappedPosition;
      }

      if (dishPoint == null) {
        return;
      }

      Vector3 toDish = dishPoint.position - transform.position;
      // Flattened so the visitor only turns about its vertical axis; under 0.01 units apart the
      // rotation is left as is, since LookRotation needs a non-zero direction.
      toDish.y = 0f;
      if (toDish.sqrMagnitude > 0.0001f) {
        transform.rotation = Quaternion.LookRotation(toDish);
      }
    }
  }
}
