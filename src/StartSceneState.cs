/*
 * Scene state for the start scene: it names itself StartSceneState, and its begin, update and end
 * hooks only run the base ISceneState behavior.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class StartSceneState : ISceneState
{
    public StartSceneState(SceneStateController Controller) : base (Controller)
    {
        StateName = "StartSceneState";
    }
    
    public override void StateBegin()
    {
        base.StateBegin();
    }

    public override void StateUpdate()
    {
        base.StateUpdate();
    }
    
    public override void StateEnd()
    {
        base.StateEnd();
    }
}
