using UnityEngine;

/// <summary>
/// The hammer of the bag (child "hamer_use" of Prefabs/hamertool_use): it swings once, then the
/// hit is dealt.
/// </summary>
public class HamerUsingCtrl : MonoBehaviour
{
    public Animator animator;

    private OnFinishCallBack onHit;

    public void PlayUseHamerAni(OnFinishCallBack callBack)
    {
        onHit = callBack;
        animator.Play("use");
    }

    void Update()
    {
        if (onHit == null || animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
        {
            return;
        }
        OnFinishCallBack callBack = onHit;
        onHit = null;
        callBack();
    }
}
