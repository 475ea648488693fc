/*
 * Guards for NavMeshAgent calls: IsUsable tells whether the agent can be driven right now, and
 * TryEnsureOnNavMesh tries to warp an enabled, active agent that is off the mesh onto a nearby
 * mesh point.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Game.AI.Extensions
{
  public static class NavMeshAgentExtensions
  {
    public static bool IsUsable(this NavMeshAgent agent)
    {
      return agent != null
             && agent.enabled
             && agent.gameObject.activeInHierarchy
             && agent.isOnNavMesh;
    }

    public static bool TryEnsureOnNavMesh(this NavMeshAgent agent, float maxDistance = 2f,
                                          int areaMask = NavMesh.AllAreas)
    {
      if (agent == null || !agent.enabled || !agent.gameObject.activeInHierarchy)
      {
        return false;
      }

      if (agent.isOnNavMesh)
      {
        return true;
      }

      // Searches within maxDistance (2 by default) of the current position; on a miss the agent is
      // not moved and the off-mesh state is returned as is.
      if (NavMesh.SamplePosition(agent.transform.position, out var hit, maxDistance, areaMask))
      {
        agent.Warp(hit.position);
      }

      return agent.isOnNavMesh;
    }
  }
}
