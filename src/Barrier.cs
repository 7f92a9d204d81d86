/*
 * Places a barrier at a given position and fixed scale, and picks its sprite by direction: a
 * vertical one for up and down, a horizontal one for left and right.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
public class Barrier : MonoBehaviour
{
    public SpriteRenderer renderer;

    public List<Sprite> SpriteList = new List<Sprite>();

    public bool canLock = true;
    public void Init(Vector3 pos,int dir)
    {
        transform.localScale = Vector3.one * 0.57421875f;
        transform.position = pos;
        // UP or DOWN uses SpriteList[1], and LEFT or RIGHT uses SpriteList[0], so the list needs
        // two entries. Any other dir keeps the current sprite.
        if (dir == (int)Direction.UP || dir == (int)Direction.DOWN)
        {
            renderer.sprite = SpriteList[1];
        }
        else if (dir == (int)Direction.LEFT || dir == (int)Direction.RIGHT)
        {
            renderer.sprite = SpriteList[0];
        }
        renderer.sortingOrder = 5;
    }
}
