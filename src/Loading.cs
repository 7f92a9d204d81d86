/*
 * Loads each path in a fixed list of Resources paths, one per frame, inside a coroutine, and
 * publishes how far it has got as a 0 to 1 Progress fraction. LoadAsset resets Progress and starts
 * the run, and StopLoadAssetCoroutine cancels it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads the battle's prefabs and effects one a frame, telling how far it has got.
/// </summary>
public class Loading : MonoBehaviour
{
    private static readonly string[] Assets =
    {
        "Prefabs/Level", "Prefabs/Square", "Prefabs/Bar", "Prefabs/GateWay", "Prefabs/Exit",
        "Prefabs/Border", "Prefabs/InterBorder", "Prefabs/Bear", "Prefabs/Pan", "Prefabs/hamertool_use",
        "Prefabs/TwoBallToolEffect", "Prefabs/AddMoves",
    };

    private Coroutine loadCoroutine;

    public float Progress { get; private set; }

    public void LoadAsset(MatchGameSubSystemMgr mGame)
    {
        Progress = 0f;
        loadCoroutine = StartCoroutine(LoadAssets());
    }

    public void StopLoadAssetCoroutine()
    {
        StopCoroutine(loadCoroutine);
    }

    private IEnumerator LoadAssets()
    {
        for (int i = 0; i < Assets.Length; i++)
        {
            Resources.Load(Assets[i]);
            // The 1f makes this floating-point division: with 12 paths, Progress is 1/12 after the
            // first load and exactly 1 after the last.
            Progress = (i + 1f) / Assets.Length;
            // Yielding null resumes the loop on the next frame, which spreads the loads over
            // frames.
            yield return null;
        }
    }
}
