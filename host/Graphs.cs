using Db.AI.Areas.Impls;
using Game;
using Game.AI.Behaviors;
using Game.AI.Behaviors.Actions;
using Game.AI.Behaviors.Conditions;
using Game.Characters.Visitors;
using Unity.Behavior;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The behaviour graphs that are engine assets in Unity, built from the project's own nodes and the
    /// stand-in composites. Every resident node finds its resident in the registry by "Go", the agent's
    /// own GameObject; the controllers write "Id", "ResidentsRegistry" and the warrior's settings.
    /// </summary>
    public static class Graphs
    {
        // Villager: patrol until the player is in sight, then run to the closest shelter point and jump in (once).
        public static BehaviorGraph Villager() => Fleeing();

        // Prince: the villager's patrol and flee to shelter.
        public static BehaviorGraph Prince() => Fleeing();

        // Warrior: patrol until the player is in sight, then chase and attack each MeleeAttackDelay until it is beyond BreakawayDistance.
        public static BehaviorGraph Warrior() => Resident(new SequenceNode(
                new SetAgentSpeedToWalkAction(),
                PatrolUntilPlayerInSight(),
                new SetAgentSpeedToRunAction(),
                new AbortIfNode(new RepeatNode(new SequenceNode(
                        new ParallelNode(ParallelMode.UntilAnySucceed, new ChaseAction(),
                            new IsTargetReachedAction { Distance = BlackboardVariable.Link<float>("MeleeAttackDistance") }),
                        new ParallelNode(ParallelMode.UntilAnyComplete, new AttackAction(),
                            new WaitNode(BlackboardVariable.Link<float>("MeleeAttackDelay"))))),
                    new CheckDistanceBetweenResidentAndTargetCondition
                    {
                        Threshold = BlackboardVariable.Link<float>("BreakawayDistance"),
                        CondType = BlackboardVariable.Local(CondType.Greater)
                    })))
            .AddVariable("IsEscort", false)
            .AddVariable("MeleeAttackDistance", 1.5f)
            .AddVariable("RangeAttackDistance", 10f)
            .AddVariable("MeleeAttackDelay", 1f)
            .AddVariable("BreakawayDistance", 15f)
            .AddVariable("PointInspectionSec", 2f);

        // Visitor: clear the last visit's flags (pooled), walk to the table, arrive, wait for CanPay or GoToExit, walk out, leave.
        public static BehaviorGraph Visitor() => new BehaviorGraph(new SequenceNode(
                new SetVariableAction<bool>("CanEating", false),
                new SetVariableAction<bool>("CanPay", false),
                new SetVariableAction<EVisitorState>("EVisitorState", EVisitorState.GoToTavern),
                WalkTo("OrderStation"),
                Notify(true),
                new WaitUntilNode(new VariableCondition<bool>("CanPay", true),
                    new VariableCondition<EVisitorState>("EVisitorState", EVisitorState.GoToExit)) { RequireAll = false },
                WalkTo("TavernExit"),
                Notify(false)))
            .AddVariable<Transform>("OrderStation")
            .AddVariable<Transform>("DishPos")
            .AddVariable<Transform>("TavernEntrance")
            .AddVariable<Transform>("TavernExit")
            .AddVariable("CanEating", false)
            .AddVariable("EatingDurationS", 0f)
            .AddVariable("CanPay", false)
            .AddVariable("EVisitorState", EVisitorState.GoToTavern);

        private static BehaviorGraph Fleeing()
        {
            var graph = Resident(new SequenceNode(
                    PatrolUntilPlayerInSight(),
                    new SetAgentSpeedToRunAction(),
                    new RunToClosestSafePointAction { Angle = BlackboardVariable.Local(180f) },
                    new JumpInShelterPointAction()))
                .AddVariable<Transform>("CurrentSafePoint")
                .AddVariable("AIAreaData", ScriptableObject.CreateInstance<AIAreaData>());
            graph.RepeatRoot = false;
            return graph;
        }

        private static BehaviorGraph Resident(Node root) => new BehaviorGraph(root)
            .AddSelfVariable("Go")
            .AddVariable<string>("Id")
            .AddVariable<ResidentsRegistry>("ResidentsRegistry")
            .AddVariable("ThreatTag", "Player")
            .AddVariable("CurrentPointIndex", 0)
            .AddVariable<Transform>("CurrentPoint");

        // Patrols the data's waypoints until CheckTargetInSight makes the player the threat target.
        private static Node PatrolUntilPlayerInSight() =>
            new ParallelNode(ParallelMode.UntilAnySucceed, new PatrolPointsAction(), new CheckTargetInSightAction());

        private static Node WalkTo(string target) => new TmNavAgentToTargetAction
        {
            Agent = BlackboardVariable.Link<GameObject>(BehaviorGraph.SelfVariableName),
            Target = BlackboardVariable.Link<GameObject>(target),
            Speed = BlackboardVariable.Local(2f),
            NavAgentSpeed = BlackboardVariable.Local(2f)
        };

        private static Node Notify(bool arrived) => new TmInvokeMethodAction
        {
            VisitorView = BlackboardVariable.Link<VisitorView>(BehaviorGraph.SelfVariableName),
            State = BlackboardVariable.Local(arrived)
        };
    }
}
