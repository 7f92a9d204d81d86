using DG.Tweening;
using UnityEngine;

/// <summary>
/// A butterfly out of a cocoon (Prefabs/ButterflyEffect0..5): it flies to its target square and
/// hits what is there.
/// </summary>
public class ButterflyCtrl : MonoBehaviour
{
    public const float FLY_TIME = 0.8f;

    public void GenButterfly(Square from, Square to)
    {
        transform.position = from.transform.position;
        to.IsButterFlyTarget = true;
        Item target = to.IsHaveItem((int)LayerCategory.Middle) ? to.ItemsDic[(int)LayerCategory.Middle] : null;
        if (target != null)
        {
            target.IsTweening = true;
        }
        transform.DOMove(to.transform.position, FLY_TIME).SetEase(Ease.InQuad).OnComplete(() =>
        {
            if (target != null)
            {
                target.IsTweening = false;
            }
            to.IsButterFlyTarget = false;
            to.PlayItemDestroyAudioAndEffect();
            to.OnInternalCrash(EliminateScoreWieghtType.Match);
            Destroy(gameObject);
        });
    }
}
