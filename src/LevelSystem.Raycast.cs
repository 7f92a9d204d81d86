/*
 * Finds the Square under a screen position by converting it to world space and testing that point
 * against colliders on the "Square" layer. It returns null when nothing is hit.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class LevelSystem : IGameSystem {
    public static bool isTurntableDealt = false;
    Square GetRaycastSquare(Vector3 position) {
        LayerMask layer = LayerMask.GetMask("Square");

        Vector3 worldPos = Camera.main.ScreenToWorldPoint(position);
        // The z value is zeroed so the point lies on the 2D plane used by the overlap test.
        worldPos.z = 0;

        Collider2D col = Physics2D.OverlapPoint(worldPos, layer);
        if (col != null)
            return col.GetComponent<Square>();
        return null;
    }

    private delegate void MoveUpFinishCallBack(Square upSquare);
}
