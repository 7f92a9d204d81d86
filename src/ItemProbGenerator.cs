/*
 * Builds a weighted pool of drop descriptions from a level's probability settings, then draws from
 * it uniformly at random. The constructor turns each non-zero setting into a number of identical
 * GenItemInfo entries, and GetGenItemInfo picks one entry per call, so settings that yield more
 * copies drop more often. The pool is filled once, at construction, and never changes afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 掉落道具生成器
/// </summary>
public class ItemProbGenerator
{
    /// <summary>
    /// One entry per ticket. An item's chance is its copy count divided by the total count, so
    /// every setting competes against all the others.
    /// </summary>
    List<GenItemInfo> RandGenItemMap = new List<GenItemInfo>();

    /// <summary>
    /// Scale for the copy count cnt = (int)(1.0f / value * baseValue). A setting of 1 gives 100
    /// copies, 2 gives 50, 3 gives 33 (33.33 truncated), and any value above 100 gives 0.
    /// </summary>
    int baseValue = 100;
    public ItemProbGenerator(LevelData curLevelData)
    {
        // A null level leaves the pool empty.
        if (curLevelData == null)
        {
            return;
        }
        if (curLevelData.colorProbDic != null)
        {
            // Each key is the color and each value is an inverse weight. For example, {0:1, 1:2}
            // yields 100 entries for color 0 and 50 for color 1, so color 0 is drawn two times out
            // of three.
            foreach (KeyValuePair<int, int> pair in curLevelData.colorProbDic)
            {
                // A value of 0 means the entry is absent. It is skipped before the division runs.
                if (pair.Value == 0)
                    continue;
                //简单猫=1（色子）
                int cnt = (int)(1.0f / pair.Value * baseValue);
                for (int i = 0; i < cnt; i++)
                {
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.ID = ItemID.Piece;
                    genItemInfo.Color = pair.Key;
                    genItemInfo.HP = 1;
                    RandGenItemMap.Add(genItemInfo);
                }
            }
        }

        //复杂猫=2（色子）
        if (curLevelData.randColorProbDic != null)
        {
            foreach (KeyValuePair<int, int> pair in curLevelData.randColorProbDic)
            {
                if (pair.Value == 0)
                    continue;
                // Uses the same inverse-weight formula as above, but the entries carry ID 2.
                int cnt = (int)(1.0f / pair.Value * baseValue);
                for (int i = 0; i < cnt; i++)
                {
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.ID = 2;
                    genItemInfo.Color = pair.Key;
                    genItemInfo.HP = 1;
                    RandGenItemMap.Add(genItemInfo);
                }
            }
        }

        if (curLevelData.butterflyProbDic != null)
        {
            //蝴蝶=22（色子）
            foreach (KeyValuePair<int, int> pair in curLevelData.butterflyProbDic)
            {
                if (pair.Value == 0)
                    continue;
                // Uses the same formula, with ID 22.
                int cnt = (int)(1.0f / pair.Value * baseValue);
                for (int i = 0; i < cnt; i++)
                {
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.ID = 22;
                    genItemInfo.Color = pair.Key;
                    genItemInfo.HP = 1;
                    RandGenItemMap.Add(genItemInfo);
                }
            }
        }
        //道具=3（炸弹）
        if (curLevelData.movesTimerProbDic != null)
        {
            foreach (KeyValuePair<int, int> pair in curLevelData.movesTimerProbDic)
            {
                if (pair.Value == 0)
                    continue;
                int cnt = (int)(1.0f / pair.Value * baseValue);
                for (int i = 0; i < cnt; i++)
                {
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.ID = 3;
                    // The int overload of Random.Range excludes its upper bound, so the color is
                    // in 0 to 5. It is rolled separately for each copy, and the dictionary key is
                    // stored in otherValue rather than in Color.
                    genItemInfo.Color = Random.Range(0, 6);
                    genItemInfo.HP = 1;
                    genItemInfo.otherValue = pair.Key;
                    RandGenItemMap.Add(genItemInfo);
                }
            }
        }

        //步数=4
        if (curLevelData.addMovesProb != 0)
        {
            // A single scalar setting rather than a dictionary, so this item gets one block of
            // copies, each with otherValue fixed at 5.
            int cnt = (int)(1.0f / curLevelData.addMovesProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = 4;
                genItemInfo.Color = Random.Range(0, 6);
                genItemInfo.HP = 1;
                genItemInfo.otherValue = 5;
                RandGenItemMap.Add(genItemInfo);
            }
        }


        //时间=21
        if (curLevelData.addTimeProb != 0)
        {
            // Time entries mirror the move entries: a random color 0 to 5 and otherValue 5.
            int cnt = (int)(1.0f / curLevelData.addTimeProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = 21;
                genItemInfo.Color = Random.Range(0, 6);
                genItemInfo.HP = 1;
                genItemInfo.otherValue = 5;
                RandGenItemMap.Add(genItemInfo);
            }
        }

        if (curLevelData.moveStoneProbDic != null)
        {
            //移动石头=6
            foreach (KeyValuePair<int, int> pair in curLevelData.moveStoneProbDic)
            {
                if (pair.Value == 0)
                    continue;
                int cnt = (int)(1.0f / pair.Value * baseValue);
                for (int i = 0; i < cnt; i++)
                {
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.ID = 6;
                    genItemInfo.Color = -1;
                    // Here the key is used as HP and Color is set to -1, not the key.
                    genItemInfo.HP = pair.Key;
                    RandGenItemMap.Add(genItemInfo);
                }
            }
        }
        //行消道具=13
        if (curLevelData.rowToolProb != 0)
        {
            int cnt = (int)(1.0f / curLevelData.rowToolProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                // Row, column, bomb and color-ball tools all use Color -1 and HP 1, each weighted
                // by its own scalar setting.
                genItemInfo.ID = ItemID.RowTool;
                genItemInfo.Color = -1;
                genItemInfo.HP = 1;
                RandGenItemMap.Add(genItemInfo);
            }
        }

        //列消道具=14
        if (curLevelData.colToolProb != 0)
        {
            int cnt = (int)(1.0f / curLevelData.colToolProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = ItemID.ColTool;
                genItemInfo.Color = -1;
                genItemInfo.HP = 1;
                RandGenItemMap.Add(genItemInfo);
            }
        }

        //爆炸道具=15
        if (curLevelData.bombToolProb != 0)
        {
            int cnt = (int)(1.0f / curLevelData.bombToolProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = ItemID.BombTool;
                genItemInfo.Color = -1;
                genItemInfo.HP = 1;
                RandGenItemMap.Add(genItemInfo);
            }
        }

        //彩球道具=16
        if (curLevelData.ballToolProb != 0)
        {
            int cnt = (int)(1.0f / curLevelData.ballToolProb * baseValue);
            for (int i = 0; i < cnt; i++)
            {
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = ItemID.ColorBall;
                genItemInfo.Color = -1;
                genItemInfo.HP = 1;
                RandGenItemMap.Add(genItemInfo);
            }
        }
    }

    /// <summary>
    /// Draws a uniform index in [0, Count) because the upper bound is exclusive. Repeated calls can
    /// return the same stored entry. If the pool is empty, Random.Range(0, 0) returns 0 and
    /// indexing the empty list throws ArgumentOutOfRangeException.
    /// </summary>
    public GenItemInfo GetGenItemInfo()
    {
        int index = Random.Range(0, RandGenItemMap.Count);
        return RandGenItemMap[index];
    }
}
