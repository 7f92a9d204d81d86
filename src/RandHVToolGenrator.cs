/*
 * Turns leftover moves or time into random row and column tools once a level ends, running as a
 * coroutine on this component. Each step spends one move or some time, adds score, lowers
 * remainCount and places a tool. The GenRandToolNum setter switches the shared LevelSystem back to
 * Playing when the target count is reached. A final check covers runs that fall short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class RandHVToolGenrator : MonoBehaviour {
    private int genRandToolNum;

    public int GenRandToolNum {
        get {
            return genRandToolNum;
        }
        set {
            genRandToolNum = value;
            // A count of zero never matches, so the reset to 0 does not resume play. With
            // randGenHVCount 3, the third tool sets Playing.
            if (genRandToolNum != 0 && genRandToolNum == MatchGameSubSystemMgr.Instance.LevelSystem.randGenHVCount) {
                MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Playing;
            }
        }
    }

    List<ToolEliminateInfo> ToolInfoList = new List<ToolEliminateInfo>();

    IEnumerator GenAndEliminateTool() {
        yield return null;
        LevelSystem levelSys = MatchGameSubSystemMgr.Instance.LevelSystem;
        ToolInfoList.Clear();
        yield return new WaitForSeconds(1.2f);
        // When no tools are requested, play resumes right after the delay.
        if (levelSys.randGenHVCount == 0) {
            MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Playing;
        }
        else {
            GenRandToolNum = 0;
            //需要创建HV道具的数量
            for (int i = 1; i <= levelSys.randGenHVCount; i++) {
                yield return new WaitForSeconds(0.25f);
                // Levels limited by moves spend one move per tool. Otherwise, timed levels lose
                // time.
                if (MatchGameSubSystemMgr.Instance.DM.curLevelData.moves > 0) {
                    levelSys.CurRemainMoves--;
                }
                else if (MatchGameSubSystemMgr.Instance.DM.curLevelData.timer > 0) {
                    levelSys.timer.Remove();
                    // The deduction grows with each step. With CurRemainTime 12 and i = 3, this
                    // gives -3, which is clamped to 0.
                    int timeremain = levelSys.CurRemainTime - 5 * i;
                    if (timeremain < 0) {
                        timeremain = 0;
                    }
                    GameEvent msg = new GameEvent();
                    msg.eventType = GameEventType.LimitConditionChange;
                    IntEventData newLimitCondition = new IntEventData();
                    newLimitCondition.numVal = timeremain;
                    msg.eventData = newLimitCondition;
                    MatchGameSubSystemMgr.Instance.NotifyGameEvent(msg);
                }
                MatchGameSubSystemMgr.Instance.LevelSystem.CurTotalScore += 1000;
                levelSys.remainCount--;
                // When no square is returned, no tool is made and GenRandToolNum stays short of
                // the target, so play resumes after the last step instead.
                Square square = levelSys.GetGenRanHVToolSquare();
                if (square != null) {
                    GenRandToolAtSquare(square);
                }
            }
            if (GenRandToolNum < levelSys.randGenHVCount) {
                levelSys.GameState = GameState.Playing;
            }
        }
    }

    private void GenRandToolAtSquare(Square square) {
        if (square == null) return;
        // The middle-layer item is removed so the new tool can take its place.
        square.RemoveItem(square.ItemsDic[(int)LayerCategory.Middle]);
        //生成效果
        MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_randgentool", square.transform.position, null);
        MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("ToolGenerate", 1f);

        GenItemInfo info = new GenItemInfo();
        info.HP = 1;
        info.square = square;
        // Picks the row tool or the column tool (the next ID), since the integer Range excludes 2.
        info.ID = ItemID.RowTool + Random.Range(0, 2);
        MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(info, true);
        // Going through the setter lets the last tool switch the game back to Playing.
        GenRandToolNum++;
    }

    public void ProcessGenAndEliminateTool() {
        StartCoroutine(GenAndEliminateTool());
    }

    /// <summary>
    /// This halts the loop mid-run, so this code may never set Playing.
    /// </summary>
    public void StopGenAndEliminateTool() {
        StopAllCoroutines();
    }
}
