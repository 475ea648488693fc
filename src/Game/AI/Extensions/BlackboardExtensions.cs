/*
 * Returns true when a blackboard variable holds a non-null value; otherwise it logs an error
 * naming varName and returns false.
 */
using ModestTree;
using Unity.Behavior;

namespace Game.AI.Extensions
{
  public static class BlackboardExtensions
  {
    public static bool CheckVar<T>(this BlackboardVariable<T> variable, string varName)
    {
      if (variable.Value != null) return true;
      
      Log.Error($"BlackboardVar: {varName} is null");
      return false;
    }
  }
}
