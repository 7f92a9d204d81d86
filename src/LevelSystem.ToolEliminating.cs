/*
 * Resolves a triggered special tool on the board into its sound, visual effects, crashes and score
 * weight, and also picks the match type of a square's color line. ProcessToolEliminating is the
 * entry point and switches on the tool type. Most branches follow one pattern: play audio, gather
 * square groups from a per-tool getter, flatten them with GetAllEffectSqaures, arm the isUpdated
 * timer, play effects, crash the origin squares directly, run CheckNeighbors, then hand the groups
 * to GameLoop.Instance.ToolUsing. Ball-based branches instead defer their crashes to effect or
 * tween callbacks, so the board is changed only after the animation ends. GenNewToolItem and
 * GetSquareColorMatchEliminateType2 are separate helpers that share no state with that flow.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using DG.Tweening;

using System;


// 关卡系统
public partial class LevelSystem : IGameSystem
{
    /// <summary>
    /// Dispatches a tool trigger by toolEliminateInfo.toolEliminateType. ReferenceSquare is the
    /// origin for the single-tool cases, and the combined cases also use the swapped pair,
    /// beSelectSquare and beSwitchSquare. Any tool type without a case falls through the switch and
    /// has no effect.
    /// </summary>
    public void ProcessToolEliminating(ToolEliminateInfo toolEliminateInfo)
    {
        // This flag is raised before the null check, so even a call with a null info marks that
        // the first elimination has happened.
        if(!FirstEliminateHappened)
        {
            FirstEliminateHappened = true;
        }

        if (toolEliminateInfo == null)
            return;


        // Shared locals. Each case fills only the ones it needs: squareList for the ball cases,
        // and the group queue plus its flattened list for the line and bomb cases.
        List<Square> squareList = null;
        Queue<List<Square>> squareGroupList = null;
        List<Square> effectSquareList = null;
        List<Square> oriSquareList = null;

        ToolEliminateType toolEliminateType = toolEliminateInfo.toolEliminateType;


        switch (toolEliminateType)
        {
            // Row tool. The groups come as a Queue, so ToolUsing receives them in the order
            // GetSquaresForRowTool2 enqueued them.
            case ToolEliminateType.H:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HVTrigger" , 0.8f);

                    squareGroupList = GetSquaresForRowTool2(toolEliminateInfo.ReferenceSquare);


                    // Flattens the queued groups into one list. CheckNeighbors and ToolUsing both
                    // receive this list alongside the origin.
                    effectSquareList = GetAllEffectSqaures(squareGroupList);


                    // Schedules isUpdated to be cleared 0.01 s from now. The ball cases use 0.05 s
                    // instead.
                    CreateIsUpdateValueClock(0.01f);

                    // Passing true requests the horizontal variant of the line effect. The V case
                    // passes false, and the row effects in H_Bomb also pass true.
                    m_MGame.EffectSystem.PlayHVToolEffect(true, toolEliminateInfo.ReferenceSquare.transform.position, null);

                    if (toolEliminateInfo.ReferenceSquare != null)
                    {
                        toolEliminateInfo.ReferenceSquare.SetSquareHighLight();
                        // The origin square is crashed here with the H_V weight and the triggering
                        // info, before the groups go to ToolUsing. After that, its neighbors are
                        // checked against the affected list.
                        toolEliminateInfo.ReferenceSquare.OnInternalCrash(EliminateScoreWieghtType.H_V, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.ReferenceSquare, effectSquareList);
                    }

                    Explode2(toolEliminateInfo.ReferenceSquare, 3, 6f);

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.H_V, effectSquareList);
                }
                break;
            // Column tool. It mirrors the H case, with GetSquaresForColTool2 and the vertical
            // effect (false).
            case ToolEliminateType.V:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HVTrigger" , 0.8f);

                    squareGroupList = GetSquaresForColTool2(toolEliminateInfo.ReferenceSquare);


                    effectSquareList = GetAllEffectSqaures(squareGroupList);


                    CreateIsUpdateValueClock(0.01f);
                    
                    m_MGame.EffectSystem.PlayHVToolEffect(false, toolEliminateInfo.ReferenceSquare.transform.position, null);

                    if (toolEliminateInfo.ReferenceSquare != null)
                    {
                        toolEliminateInfo.ReferenceSquare.SetSquareHighLight();
                        toolEliminateInfo.ReferenceSquare.OnInternalCrash(EliminateScoreWieghtType.H_V, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.ReferenceSquare, effectSquareList);
                    }

                    Explode2(toolEliminateInfo.ReferenceSquare, 3, 6f);

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.H_V, effectSquareList);
                }
                break;
            // Bomb tool. Unlike H and V, the explosion and a screen shake of 0.2 s at strength 20
            // run before the origin is crashed, and the Bomb weight is used throughout.
            case ToolEliminateType.Bomb:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("BombTrigger", 0.8f);

                    squareGroupList = GetSquaresForBombTool2(toolEliminateInfo.ReferenceSquare);
                    

                    effectSquareList = GetAllEffectSqaures(squareGroupList);
                    

                    CreateIsUpdateValueClock(0.01f);

                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_bomb" ,
                      toolEliminateInfo.ReferenceSquare.transform.position,
                        null);

                    Explode2(toolEliminateInfo.ReferenceSquare, 3 , 5.5f);
                    ShakeScreen(0.2f, 20);


                    if (toolEliminateInfo.ReferenceSquare != null)
                    {
                        toolEliminateInfo.ReferenceSquare.SetSquareHighLight();
                        toolEliminateInfo.ReferenceSquare.OnInternalCrash(EliminateScoreWieghtType.Bomb, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.ReferenceSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.Bomb, effectSquareList);
                }
                break;
            // Color ball. Its squares come back as a plain list, not as groups, and nothing is
            // sent to ToolUsing. All crashes happen in the effect callback below.
            case ToolEliminateType.Ball:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger", 0.8f);

                    squareList = GetSquaresForBallTool(toolEliminateInfo.ReferenceSquare);



                    // The target is the swapped square whose middle-layer item is the ColorBall,
                    // checked on beSelectSquare first. When both hold one, beSelectSquare wins.
                    Square targerSquare = null;
                    if(toolEliminateInfo.beSelectSquare != null && toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorBall)
                    {
                        targerSquare = toolEliminateInfo.beSelectSquare;
                    }
                    else if (toolEliminateInfo.beSwitchSquare != null && toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorBall)
                    {
                        targerSquare = toolEliminateInfo.beSwitchSquare;
                    }

                    Explode2(toolEliminateInfo.ReferenceSquare, 3 , 10f);

                    // The ball item is made invisible and marked as tweening while the effect
                    // flies from the ball's position to the listed squares.
                    Item ballItem = targerSquare.ItemsDic[(int)LayerCategory.Middle];

                    ballItem.ResetRenderAlpha(0f);
                    ballItem.IsTweening = true;

                    CreateIsUpdateValueClock(0.05f);

                    // Runs once the ball effect finishes. It clears the ball's tweening flag and
                    // crashes the ball square and then each listed square, with the Ball weight.
                    m_MGame.EffectSystem.PlayBallToolEffect2(targerSquare.transform.position,
                       squareList,
                       () =>
                       {
                           m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger_End", 0.8f);

                           if (ballItem != null)
                           {
                               ballItem.IsTweening = false;
                           }

                           targerSquare.SetSquareHighLight();
                           targerSquare.OnInternalCrash(EliminateScoreWieghtType.Ball, null, toolEliminateInfo);

                           CheckNeighbors(targerSquare , squareList);

                           // Each affected square plays its own destroy audio and effect, then is
                           // highlighted and crashed. CheckNeighbors runs with the full list each
                           // time.
                           foreach (Square square in squareList)
                           {
                               square.PlayItemDestroyAudioAndEffect();

                               square.SetSquareHighLight();
                               square.OnInternalCrash(EliminateScoreWieghtType.Ball, null, toolEliminateInfo);

                               CheckNeighbors(square , squareList);
                           }
                       });
                }
                break;
            // Two line tools swapped together clear a row and a column through
            // GetSquaresForHVTool2. Both line effects play at the reference position.
            case ToolEliminateType.H_V:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HV_Trigger" , 0.8f);

                    squareGroupList = GetSquaresForHVTool2(toolEliminateInfo.ReferenceSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);


                    CreateIsUpdateValueClock(0.01f);

                    m_MGame.EffectSystem.PlayHVToolEffect(true, toolEliminateInfo.ReferenceSquare.transform.position, null);
                    m_MGame.EffectSystem.PlayHVToolEffect(false, toolEliminateInfo.ReferenceSquare.transform.position, null);

                    if (toolEliminateInfo.beSelectSquare != null)
                    {
                        toolEliminateInfo.beSelectSquare.SetSquareHighLight();
                        toolEliminateInfo.beSelectSquare.OnInternalCrash(EliminateScoreWieghtType.H_V, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSelectSquare, effectSquareList);
                    }

                    // When both references point to the same square, the second crash is skipped,
                    // so that square is not crashed twice.
                    if (toolEliminateInfo.beSwitchSquare != null && toolEliminateInfo.beSwitchSquare != toolEliminateInfo.beSelectSquare)
                    {
                        toolEliminateInfo.beSwitchSquare.SetSquareHighLight();
                        toolEliminateInfo.beSwitchSquare.OnInternalCrash(EliminateScoreWieghtType.H_V, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSwitchSquare, effectSquareList);
                    }

                    Explode2(toolEliminateInfo.ReferenceSquare, 3, 12f);

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.H_V, effectSquareList);
                }
                break;
            // Two bombs swapped together. GetSquaresForStrongBombTool2 supplies the area, and the
            // shake is longer and stronger than for one bomb (0.3 s at strength 25).
            case ToolEliminateType.Bomb_Bomb:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("Bomb_Trigger", 0.85f);

                    squareGroupList = GetSquaresForStrongBombTool2(toolEliminateInfo.ReferenceSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);

                    CreateIsUpdateValueClock(0.01f);

                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_bomb" ,
                       toolEliminateInfo.ReferenceSquare.transform.position,
                        null);

                    Explode2(toolEliminateInfo.ReferenceSquare, 5, 7f);
                    ShakeScreen(0.3f, 25);


                    if (toolEliminateInfo.beSelectSquare != null)
                    {
                        // Each swapped square's middle item has HP set to 1 before the crash. The
                        // crash that follows then acts on an item with one hit point left,
                        // whatever its HP was.
                        if (toolEliminateInfo.beSelectSquare.IsHaveItem((int)LayerCategory.Middle))
                        {
                            toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].HP = 1;
                        }

                        toolEliminateInfo.beSelectSquare.SetSquareHighLight();
                        toolEliminateInfo.beSelectSquare.OnInternalCrash(EliminateScoreWieghtType.Bomb, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSelectSquare, effectSquareList);
                    }

                    if (toolEliminateInfo.beSwitchSquare != null)
                    {
                        if (toolEliminateInfo.beSwitchSquare.IsHaveItem((int)LayerCategory.Middle))
                        {
                            toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].HP = 1;
                        }
                        toolEliminateInfo.beSwitchSquare.SetSquareHighLight();
                        toolEliminateInfo.beSwitchSquare.OnInternalCrash(EliminateScoreWieghtType.Bomb, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSwitchSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.Bomb, effectSquareList);
                }
                break;
            // A line tool with a bomb. Both orientations share this branch and
            // GetSquaresForThreeCrossTool2, and both trigger sounds are played.
            case ToolEliminateType.H_Bomb:
            case ToolEliminateType.V_Bomb:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HV_Trigger", 0.85f);
                    m_MGame.AudioSourceSystem.PlayAudio("Bomb_Trigger", 0.85f);

                    ShakeScreen(0.3f , 25);

                    squareGroupList = GetSquaresForThreeCrossTool2(toolEliminateInfo.ReferenceSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);

                    Explode2(toolEliminateInfo.ReferenceSquare, 6, 15f);

                    CreateIsUpdateValueClock(0.01f);
                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_bomb" ,
                        toolEliminateInfo.ReferenceSquare.transform.position,
                        null);

                    m_MGame.EffectSystem.PlayHVToolEffect(true, toolEliminateInfo.ReferenceSquare.transform.position, null);
                    m_MGame.EffectSystem.PlayHVToolEffect(false, toolEliminateInfo.ReferenceSquare.transform.position, null);

                    // Adds vertical line effects on the columns left and right of the reference.
                    // Each one takes its x from the first square of that column and keeps the
                    // reference's y and z. An empty column list skips that effect, as happens for
                    // a column past the board edge if GetColSquares returns nothing for it.
                    List<Square> leftColSquares = GetColSquares(toolEliminateInfo.ReferenceSquare.Col - 1);
                    if(leftColSquares.Count != 0)
                    {
                        Vector3 position = new Vector3(leftColSquares[0].transform.position.x , toolEliminateInfo.ReferenceSquare.transform.position.y , toolEliminateInfo.ReferenceSquare.transform.position.z);

                        m_MGame.EffectSystem.PlayHVToolEffect(false, position, null);
                    }

                    List<Square> rightColSquares = GetColSquares(toolEliminateInfo.ReferenceSquare.Col + 1);
                    if(rightColSquares.Count != 0)
                    {
                        Vector3 position = new Vector3(rightColSquares[0].transform.position.x , toolEliminateInfo.ReferenceSquare.transform.position.y , toolEliminateInfo.ReferenceSquare.transform.position.z);

                        m_MGame.EffectSystem.PlayHVToolEffect(false, position, null);
                    }

                    // The same for the rows above and below. Each horizontal effect takes its y
                    // from the first square of that row and keeps the reference's x and z.
                    List<Square> rowAboveSquares = GetRowSquares(toolEliminateInfo.ReferenceSquare.Row - 1);
                    if(rowAboveSquares.Count != 0)
                    {
                        Vector3 position = new Vector3(toolEliminateInfo.ReferenceSquare.transform.position.x , rowAboveSquares[0].transform.position.y , toolEliminateInfo.ReferenceSquare.transform.position.z);

                        m_MGame.EffectSystem.PlayHVToolEffect(true, position, null);
                    }

                    List<Square> rowBelowSquares = GetRowSquares(toolEliminateInfo.ReferenceSquare.Row + 1);
                    if(rowBelowSquares.Count != 0)
                    {
                        Vector3 position = new Vector3(toolEliminateInfo.ReferenceSquare.transform.position.x , rowBelowSquares[0].transform.position.y , toolEliminateInfo.ReferenceSquare.transform.position.z);

                        m_MGame.EffectSystem.PlayHVToolEffect(true, position, null);
                    }

                    if(toolEliminateInfo.beSelectSquare != null)
                    {
                        // HP is forced to 1 only when the middle item is a BombTool. A line tool
                        // on the other square keeps its HP before the HV_Bomb crash.
                        if(toolEliminateInfo.beSelectSquare.IsHaveItem((int)LayerCategory.Middle) &&
                            toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.BombTool)
                        {
                            toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].HP = 1;
                        }

                        toolEliminateInfo.beSelectSquare.SetSquareHighLight();
                        toolEliminateInfo.beSelectSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Bomb, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSelectSquare, effectSquareList);
                    }

                    if(toolEliminateInfo.beSwitchSquare != null)
                    {
                        if(toolEliminateInfo.beSwitchSquare.IsHaveItem((int)LayerCategory.Middle) &&
                            toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.BombTool)
                        {
                            toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].HP = 1;
                        }

                        toolEliminateInfo.beSwitchSquare.SetSquareHighLight();
                        toolEliminateInfo.beSwitchSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Bomb, null, toolEliminateInfo);

                        CheckNeighbors(toolEliminateInfo.beSwitchSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.HV_Bomb, effectSquareList);
                }
                break;


            // Ball plus a line tool or a bomb is handled in ProcessPlusBallToolEliminating, which
            // receives the tool type to pick the follow-up sweep.
            case ToolEliminateType.V_Ball:
            case ToolEliminateType.H_Ball:
            case ToolEliminateType.Bomb_Ball:
                {
                    ProcessPlusBallToolEliminating(toolEliminateType, toolEliminateInfo);
                }
                break;

            // Two color balls swapped together. The visuals meet between the two squares, and
            // after a fixed delay every square on the board is passed to TwoBallUsing.
            case ToolEliminateType.Ball_Ball:
                {
                    CreateIsUpdateValueClock(0.05f);

                    // Defaults used when the two squares share neither a row nor a column: no
                    // direction, effect type -1 and the world origin as position.
                    SynthetiseDir synthetiseDir = SynthetiseDir.None;

                    Vector3 effectPos = Vector3.zero;
                    int effectType = -1;

                    // Same row. The effect point moves 0.3675 units along x from beSelectSquare.
                    // The sign depends on which square has the larger Col, which places the point
                    // toward beSwitchSquare's side.
                    if(toolEliminateInfo.beSelectSquare.Row == toolEliminateInfo.beSwitchSquare.Row)
                    {
                        if(toolEliminateInfo.beSelectSquare.Col > toolEliminateInfo.beSwitchSquare.Col)
                        {
                            effectPos = new Vector3(toolEliminateInfo.beSelectSquare.transform.position.x - 0.3675f , toolEliminateInfo.beSelectSquare.transform.position.y , toolEliminateInfo.beSelectSquare.transform.position.z);
                        }
                        else
                        {
                            effectPos = new Vector3(toolEliminateInfo.beSelectSquare.transform.position.x + 0.3675f , toolEliminateInfo.beSelectSquare.transform.position.y , toolEliminateInfo.beSelectSquare.transform.position.z);
                        }

                        effectType = 0;


                        synthetiseDir = SynthetiseDir.H;
                    }
                    else if(toolEliminateInfo.beSelectSquare.Col == toolEliminateInfo.beSwitchSquare.Col)
                    {
                        // Same column. The shift is along y instead, and its sign follows the Row
                        // comparison. effectType 1 and direction V are used here.
                        if(toolEliminateInfo.beSelectSquare.Row > toolEliminateInfo.beSwitchSquare.Row)
                        {
                            effectPos = new Vector3(toolEliminateInfo.beSelectSquare.transform.position.x , toolEliminateInfo.beSelectSquare.transform.position.y + 0.3675f , toolEliminateInfo.beSelectSquare.transform.position.z);
                        }
                        else
                        {
                            effectPos = new Vector3(toolEliminateInfo.beSelectSquare.transform.position.x , toolEliminateInfo.beSelectSquare.transform.position.y - 0.3675f , toolEliminateInfo.beSelectSquare.transform.position.z);
                        }

                        effectType = 1;

                        synthetiseDir = SynthetiseDir.V;
                    }

                    // The level is put into the Tweening state for the whole 1.7 s delay below.
                    GameState = GameState.Tweening;
                    // Both balls are hidden and flagged as tweening while the merge effect plays
                    // in their place. The flags are cleared in the tween callback.
                    if(toolEliminateInfo.beSelectSquare != null)
                    {
                        if(toolEliminateInfo.beSelectSquare.IsHaveItem((int)LayerCategory.Middle))
                        {
                            toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening = true;
                            toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].ResetRenderAlpha(0f);
                        }
                    }

                    if(toolEliminateInfo.beSwitchSquare != null)
                    {
                        if(toolEliminateInfo.beSwitchSquare.IsHaveItem((int)LayerCategory.Middle))
                        {
                            toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening = true;
                            toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].ResetRenderAlpha(0f);
                        }
                    }

                    m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger", 0.8f);
                    m_MGame.EffectSystem.PlaySynthetiseEffect(effectPos, synthetiseDir);
                    m_MGame.EffectSystem.Play2BallEffect(effectPos, effectType, null);

                    // The tween only animates a local from 0 to 1 over 1.7 s. It acts as a timer
                    // whose OnComplete holds the rest of the combo.
                    float lerp = 0;
                    Tween tween = DOTween.To(() => lerp , (t) => lerp = t , 1f , 1.7f).OnComplete(() =>
                    {
                        // When the delay ends, the explosion uses the largest values in this
                        // method. The tweening flags on both swapped items are then cleared.
                        Explode2(toolEliminateInfo.ReferenceSquare, 8f , 25f);
                        m_MGame.AudioSourceSystem.PlayAudio("Bomb_Trigger", 0.8f);

                        if(toolEliminateInfo.beSelectSquare != null)
                        {
                            if(toolEliminateInfo.beSelectSquare.IsHaveItem((int)LayerCategory.Middle))
                            {
                                toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening = false;
                            }
                        }

                        if(toolEliminateInfo.beSwitchSquare != null)
                        {
                            if(toolEliminateInfo.beSwitchSquare.IsHaveItem((int)LayerCategory.Middle))
                            {
                                toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening = false;
                            }
                        }

                        // squareList is captured by the lambda and filled only here. It holds
                        // every board square, which goes to TwoBallUsing with the Ball_Ball
                        // weight.
                        squareList = GetAllSquares();
                        GameLoop.Instance.TwoBallUsing(toolEliminateInfo, squareList, EliminateScoreWieghtType.Ball_Ball);
                    });

                }
                break;
        }

    }


    /// <summary>
    /// Arms a TimeSystem timer whose callback resets isUpdated to false after the given time. The
    /// returned timer is not kept, so the callback cannot be cancelled from here.
    /// </summary>
    private void CreateIsUpdateValueClock(float time)
    {
        Timer timer = m_MGame.TimeSystem.CreateTimer(time , () =>
        {
            this.isUpdated = false;
        });
    }


    /// <summary>
    /// Ball combined with a line tool or bomb. The ball effect first runs over the squares from
    /// GetSquaresForBallPlus. Its callback then fires the partner tool's own sweep and crashes the
    /// ball-chosen squares. Only H_Ball, V_Ball and Bomb_Ball reach this method from
    /// ProcessToolEliminating.
    /// </summary>
    private void ProcessPlusBallToolEliminating(ToolEliminateType toolEliminateType , ToolEliminateInfo toolEliminateInfo)
    {
        m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger", 0.8f);

        // The ball's target list takes no argument from the swap, so it does not depend on which
        // squares were swapped.
        List<Square> squareList = GetSquaresForBallPlus();

        Vector3 effectPos = Vector3.zero;

        // The effect starts at whichever swapped square holds the ColorBall in its middle layer,
        // checked on beSelectSquare first. With neither, it stays at Vector3.zero.
        if(toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorBall)
        {
            effectPos = toolEliminateInfo.beSelectSquare.transform.position;
        }
        else if(toolEliminateInfo.beSwitchSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorBall)
        {
            effectPos = toolEliminateInfo.beSwitchSquare.transform.position;
        }



        CreateIsUpdateValueClock(0.05f);

        // The callback runs once the plus-ball effect ends. The screen shake (0.5 s at strength
        // 25) is the longest in this file.
        m_MGame.EffectSystem.PlayPlusBallToolEffect(effectPos, squareList , toolEliminateType ,() =>
        {
            Queue<List<Square>> squareGroupList = null;
            List<Square> effectSquareList = null;

            ShakeScreen(0.5f , 25);

            Square ballExistSquare = null;
            Square otherSquare = null;
            // This tests ItemData.ID, while the earlier check tests ItemsDic[(int)LayerCategory.Middle].ID. A square whose
            // item is not ID 16 is treated as the side whose own effect is fired from its
            // position.
            if(toolEliminateInfo.beSelectSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.ID != ItemID.ColorBall)
            {
                ballExistSquare = toolEliminateInfo.beSelectSquare;
                otherSquare = toolEliminateInfo.beSwitchSquare;
            }
            else
            {
                ballExistSquare = toolEliminateInfo.beSwitchSquare;
                otherSquare = toolEliminateInfo.beSelectSquare;
            }

            // The partner tool's sweep is centered on ballExistSquare. otherSquare is crashed as
            // the second half of the swap, with the same combo weight.
            switch(toolEliminateType)
            {
                case ToolEliminateType.H_Ball:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HV_Trigger" , 0.8f);
                    // Row sweep for H_Ball. CheckNeighbors runs only for otherSquare;
                    // ballExistSquare is crashed without a neighbor check in this case.
                    squareGroupList = GetSquaresForRowTool2(ballExistSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);

                    m_MGame.EffectSystem.PlayHVToolEffect(true, ballExistSquare.transform.position, null);

                    ballExistSquare.SetSquareHighLight();
                    ballExistSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Ball, null, toolEliminateInfo);

                    if(otherSquare != null)
                    {
                        otherSquare.SetSquareHighLight();
                        otherSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Ball, null, toolEliminateInfo);

                        CheckNeighbors(otherSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.HV_Ball, effectSquareList);
                    break;
                }
                // Column sweep for V_Ball, the vertical counterpart of the H_Ball case.
                case ToolEliminateType.V_Ball:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("HV_Trigger" , 0.8f);
                    squareGroupList = GetSquaresForColTool2(ballExistSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);

                    m_MGame.EffectSystem.PlayHVToolEffect(false, ballExistSquare.transform.position, null);

                    ballExistSquare.SetSquareHighLight();
                    ballExistSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Ball, null, toolEliminateInfo);

                    if(otherSquare != null)
                    {
                        otherSquare.SetSquareHighLight();
                        otherSquare.OnInternalCrash(EliminateScoreWieghtType.HV_Ball, null, toolEliminateInfo);

                        CheckNeighbors(otherSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.HV_Ball, effectSquareList);
                    break;
                }
                // Bomb area for Bomb_Ball, with the bomb effect at ballExistSquare.
                case ToolEliminateType.Bomb_Ball:
                {
                    m_MGame.AudioSourceSystem.PlayAudio("Bomb_Trigger" , 0.8f);
                    squareGroupList = GetSquaresForBombTool2(ballExistSquare);

                    effectSquareList = GetAllEffectSqaures(squareGroupList);

                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_bomb" ,
                       ballExistSquare.transform.position,
                        null);

                    if(ballExistSquare != null)
                    {
                        if(ballExistSquare.IsHaveItem((int)LayerCategory.Middle))
                        {
                            // Here ballExistSquare is highlighted, crashed and neighbor-checked
                            // only when it still has a middle item. Its HP is first forced to 1.
                            ballExistSquare.ItemsDic[(int)LayerCategory.Middle].HP = 1;

                            ballExistSquare.SetSquareHighLight();
                            ballExistSquare.OnInternalCrash(EliminateScoreWieghtType.Bomb_Ball, null, toolEliminateInfo);

                            CheckNeighbors(ballExistSquare , effectSquareList);
                        }
                    }

                    if(otherSquare != null)
                    {
                        otherSquare.SetSquareHighLight();
                        otherSquare.OnInternalCrash(EliminateScoreWieghtType.Bomb_Ball, null, toolEliminateInfo);

                        CheckNeighbors(otherSquare, effectSquareList);
                    }

                    GameLoop.Instance.ToolUsing(toolEliminateInfo, squareGroupList, EliminateScoreWieghtType.Bomb_Ball, effectSquareList);
                    break;
                }
            }


            // The weight for the ball's own list follows the tool type: Bomb_Ball for a bomb
            // partner, HV_Ball for either line partner.
            EliminateScoreWieghtType scoreWieght = EliminateScoreWieghtType.None;
            if(toolEliminateType == ToolEliminateType.Bomb_Ball)
                scoreWieght = EliminateScoreWieghtType.Bomb_Ball;
            else
                scoreWieght = EliminateScoreWieghtType.HV_Ball;

            // Every square the ball targeted is crashed after the sweep, without highlight or
            // CheckNeighbors.
            foreach(Square square in squareList)
            {
                square.OnInternalCrash(scoreWieght, null, toolEliminateInfo);
            }
        });


    }


    /// <summary>
    /// Replaces the middle item of a square with a newly generated tool that matches a ball combo
    /// type. Other tool types leave genItemInfo.ID at its default value.
    /// </summary>
    public void GenNewToolItem(ToolEliminateType toolEliminateType , Square square)
    {
        GenItemInfo genItemInfo = new GenItemInfo();

        switch(toolEliminateType)
        {
            case ToolEliminateType.H_Ball:
            case ToolEliminateType.V_Ball:
                // UnityEngine.Random.Range with int arguments excludes the upper bound, so this
                // yields 13 or 14 with equal chance.
                genItemInfo.ID = UnityEngine.Random.Range(13, 15);
                break;
            case ToolEliminateType.Bomb_Ball:
                genItemInfo.ID = ItemID.BombTool;
                break;
        }

        genItemInfo.square = square;

        // The existing middle item is removed first, so the slot is empty when
        // GenNewItemAtTargetSquare places the new item. The true flag is passed through unchanged.
        square.RemoveItem(square.ItemsDic[(int)LayerCategory.Middle]);

        GenNewItemAtTargetSquare(genItemInfo , true);
    }



    /// <summary>
    /// Classifies the color match through a square from the horizontal and vertical runs of at
    /// least 3 that FindSquareAroundMatch finds. It returns the match type and, through squareList,
    /// the squares involved. Only the count pairs tested below are recognized.
    /// </summary>
    private ColorMatchEliminateType GetSquareColorMatchEliminateType2(Square square , out List<Square> squareList)
    {
        ColorMatchEliminateType cmet = ColorMatchEliminateType.None;

        List<Square> tempListH = FindSquareAroundMatch(square, FindDir.Horizontal, 3, null);
        List<Square> tempListV = FindSquareAroundMatch(square, FindDir.Vertiacl, 3, null);

        // The default result is an empty list with type None. It is returned when no branch
        // matches, for example a pair of 2 and 0, or 1 and 3.
        squareList = new List<Square>();



        // A single straight run: 3 gives ThreeMatch and 4 gives FourMatch_H or FourMatch_V by
        // axis. Lengths 5 through 8 on one axis all give FiveMatch_HOrV.
        if (tempListH.Count == 3 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.ThreeMatch;
            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 3)
        {
            cmet = ColorMatchEliminateType.ThreeMatch;
            squareList = tempListV;
        }
        else if (tempListH.Count == 4 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.FourMatch_H;
            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 4)
        {
            cmet = ColorMatchEliminateType.FourMatch_V;
            squareList = tempListV;
        }
        else if (tempListH.Count == 5 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 5)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;
            squareList = tempListV;
        }
        else if (tempListH.Count == 6 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 6)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListV;
        }

        else if (tempListH.Count == 3 && tempListV.Count == 3)
        {
            // Both runs of length 3 form a T or L shape. The shared square is in both lists, so it
            // is removed from the vertical list before merging. For example, 3 + 3 leaves 5
            // distinct squares.
            cmet = ColorMatchEliminateType.FiveMatch_TOrL;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }
        else if (tempListH.Count == 7 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 7)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListV;
        }
        else if (tempListH.Count == 3 && tempListV.Count == 4)
        {
            cmet = ColorMatchEliminateType.FiveMatch_TOrL;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }
        else if (tempListH.Count == 4 && tempListV.Count == 3)
        {
            cmet = ColorMatchEliminateType.FiveMatch_TOrL;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }
        else if (tempListH.Count == 8 && tempListV.Count == 0)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListH;
        }
        else if (tempListH.Count == 0 && tempListV.Count == 8)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList = tempListV;
        }

        else if (tempListH.Count == 3 && tempListV.Count == 5)
        {
            // A crossing where one run reaches 5 is still classed as FiveMatch_HOrV, not TOrL. The
            // shared square is removed in the same way, so 3 + 5 gives 7 squares.
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }
        else if (tempListH.Count == 5 && tempListV.Count == 3)
        {
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }
        else if (tempListH.Count == 4 && tempListV.Count == 4)
        {
            cmet = ColorMatchEliminateType.FiveMatch_TOrL;

            squareList.AddRange(tempListH);

            tempListV.Remove(square);
            squareList.AddRange(tempListV);
        }

        else if (tempListH.Count + tempListV.Count >= 9)
        {
            // Any total of 9 or more, such as 4 + 5 or 0 + 9, is FiveMatch_HOrV. Here duplicates
            // are skipped with Contains instead of removing the center square. A 4 + 5 cross
            // sharing one square therefore yields 8 squares.
            cmet = ColorMatchEliminateType.FiveMatch_HOrV;

            squareList.AddRange(tempListH);

            for (int i = 0; i < tempListV.Count; i++)
            {
                if (squareList.Contains(tempListV[i]))
                {
                    continue;
                }
                squareList.Add(tempListV[i]);
            }
        }

        // The returned type and the out list always agree. squareList is the run or merged
        // crossing for a recognized pair, and empty for None.
        return cmet;
    }

}
