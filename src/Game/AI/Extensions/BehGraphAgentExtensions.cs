using System;
using Unity.Behavior;

namespace Game.AI.Extensions
{
  public static class BehGraphAgentExtensions
  {
    /// <summary>
    ///  Бросает исключение, если не удалось обновить
    /// </summary>
    public static void SetVarToBoardWithCheck<T>(this BehaviorGraphAgent behAgent, string varName, T value)
    {
      // The blackboard returns false when the name or type does not match; that case is turned
      // into an exception here.
      var result = behAgent.BlackboardReference.SetVariableValue(varName, value);
      if (result)
      {
        return;
      }
      
      throw new Exception($"Failed: set {value} to var with name : {varName} on behavior graph agent {behAgent.name}. Check var name and type.");
    }
    
    /// <summary>
    /// True - если удальось получить
    /// </summary>
    /// <param name="behAgent"></param>
    /// <param name="varName"></param>
    /// <param name="value">Если false = default</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static bool TryGetVarFromBoard<T>(this BehaviorGraphAgent behAgent, string varName, out T value)
    {
      // value is default whenever false is returned, including a null agent or blackboard.
      value = default;

      if (behAgent?.BlackboardReference == null)
      {
        return false;
      }
      
      // T must match the variable's type exactly, or the lookup fails.
      var result = behAgent.BlackboardReference.GetVariable(varName, out BlackboardVariable<T> variable);
      if (result)
      {
        value = variable.Value;
        return true;
      }

      return false;
    }
  }
}
