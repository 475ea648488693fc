/*
 * Behavior-graph condition that is true exactly when the DetectCharacter call on the blackboard's
 * DetectCharacterType value returns true; it keeps no state of its own.
 */
using System;
using Game.Characters.Resident.Actions;
using Unity.Behavior;
using UnityEngine;
using Condition = Unity.Behavior.Condition;
using Unity.Properties;

[Serializable, GeneratePropertyBag]
[Condition(name: "DetectCharacter", story: "Can I [detect]", category: "Conditions", id: "1842dbcbb19f3a25166e1a66f54068b7")]
public class TmDetectCharacterCondition : Condition
{
    [SerializeReference] public BlackboardVariable<DetectCharacterType> Detect;
    
    public override bool IsTrue()
    {
        return Detect.Value.DetectCharacter();
    }
}
