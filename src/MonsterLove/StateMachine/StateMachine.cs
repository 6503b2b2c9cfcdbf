/*
 * Declares the members a state machine exposes (owning component, current state mapping,
 * transition flag) and two transition modes.
 */
#region Namespaces

using UnityEngine;
using UnityEngine.Serialization;

#endregion

namespace MonsterLove.StateMachine
{
    public interface IStateMachine
    {
        MonoBehaviour Component { get; }
        StateMapping CurrentStateMap { get; }
        bool IsInTransition { get; }
    }

    public enum StateTransition
    {
        Safe,
        Overwrite
    }
}
