using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell of the board (Resources/Prefabs/Square). It holds up to three items by layer: 1 the
/// bottom (ice), 2 the middle (pieces, tools, obstacles), 3 the top cover (lock, oil); its
/// barriers by side; and whether it is an exit, a generator's target or a butterfly's target.
/// </summary>
public class Square : MonoBehaviour
{
    /// <summary>
    /// The distance between the centres of two neighbouring squares.
    /// </summary>
    public const float PITCH = 0.735f;

    public SpriteRenderer Renderer;
    public GameObject HighLight;
    public SpriteRenderer RoadRenderer;
    public List<Sprite> RoadSpriteList = new List<Sprite>();

    public Dictionary<int, Item> ItemsDic = NewItemsDic();
    public Dictionary<int, Item> LastItemsDic;

    private readonly Dictionary<int, Barrier> barriers = new Dictionary<int, Barrier>();

    public int Row { get; private set; }
    public int Col { get; private set; }
    public bool IsExit { get; set; }
    public bool IsGenerating { get; set; }
    public bool IsButterFlyTarget { get; set; }

    private static Dictionary<int, Item> NewItemsDic()
    {
        Dictionary<int, Item> dic = new Dictionary<int, Item>();
        dic.Add((int)LayerCategory.Bottom, null);
        dic.Add((int)LayerCategory.Middle, null);
        dic.Add((int)LayerCategory.Top, null);
        return dic;
    }

    /// <summary>
    /// Places the square in its row and column: row 0 on top, columns from the left, starting from
    /// the board's top left corner.
    /// </summary>
    public void Init(int row, int col, Vector3 startLocalPos)
    {
        Row = row;
        Col = col;
        name = "Square_" + row + "_" + col;
        transform.localPosition = startLocalPos + new Vector3(col * PITCH + PITCH / 2f, -(row * PITCH + PITCH / 2f), 0);
        ItemsDic = NewItemsDic();
        ResetSquareSpriteRenderOrder();
    }

    public bool IsHaveItem(int layer)
    {
        return ItemsDic.ContainsKey(layer) && ItemsDic[layer] != null;
    }

    /// <summary>
    /// A middle item that can fall and no cover holding it.
    /// </summary>
    public bool IsHaveFallableItem()
    {
        return IsHaveItem((int)LayerCategory.Middle) && ItemsDic[(int)LayerCategory.Middle].ItemData.canFall && !IsHaveItem((int)LayerCategory.Top);
    }

    /// <summary>
    /// A middle item that stays where it is: one that cannot fall, or one under a cover.
    /// </summary>
    public bool IsHaveNotFallableItem()
    {
        return IsHaveItem((int)LayerCategory.Middle) && (!ItemsDic[(int)LayerCategory.Middle].ItemData.canFall || IsHaveItem((int)LayerCategory.Top));
    }

    /// <summary>
    /// The layer (1-3) holding an item of this ID, or 0.
    /// </summary>
    public int GetItem(int itemId)
    {
        for (int layer = 1; layer <= 3; layer++)
        {
            if (IsHaveItem(layer) && ItemsDic[layer].ID == itemId)
            {
                return layer;
            }
        }
        return 0;
    }

    /// <summary>
    /// The item of this layer can be moved by the player: a piece, a tool or a cat, not an
    /// obstacle or a cover, and not one being cleared.
    /// </summary>
    public bool IsCanSwitch(int layer)
    {
        return IsHaveItem(layer) && ItemsDic[layer].ItemData.Type != 2 && !ItemsDic[layer].IsDestroying;
    }

    /// <summary>
    /// The player can take this square's piece: it can move and no cover holds it.
    /// </summary>
    public bool CanSelected()
    {
        return IsCanSwitch((int)LayerCategory.Middle) && !IsHaveItem((int)LayerCategory.Top);
    }

    public void AddItem(Item item)
    {
        ItemsDic[item.ItemData.Layer] = item;
        item.Square = this;
        item.transform.position = transform.position;
    }

    /// <summary>
    /// Takes the item off the square back into its pool, without counting it toward a target.
    /// </summary>
    public void RemoveItem(Item item)
    {
        if (item == null)
        {
            return;
        }
        MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(item, null, false);
    }

    /// <summary>
    /// A hit on this square: a cover takes it alone; otherwise the middle item does, and the ice
    /// below breaks with a piece that this hit clears; an empty square's ice takes it.
    /// </summary>
    public void OnInternalCrash(EliminateScoreWieghtType weightType, GenItemInfo newItemGenInfo = null, ToolEliminateInfo toolEliminateInfo = null)
    {
        if (IsHaveItem((int)LayerCategory.Top))
        {
            ItemsDic[(int)LayerCategory.Top].OnInternalCrush(weightType, null, toolEliminateInfo);
            return;
        }
        if (IsHaveItem((int)LayerCategory.Middle))
        {
            Item middle = ItemsDic[(int)LayerCategory.Middle];
            if (IsHaveItem((int)LayerCategory.Bottom) && BreaksBottom(middle))
            {
                ItemsDic[(int)LayerCategory.Bottom].OnInternalCrush(weightType, null, toolEliminateInfo);
            }
            middle.OnInternalCrush(weightType, newItemGenInfo, toolEliminateInfo);
            return;
        }
        if (IsHaveItem((int)LayerCategory.Bottom))
        {
            ItemsDic[(int)LayerCategory.Bottom].OnInternalCrush(weightType, null, toolEliminateInfo);
        }
    }

    private bool BreaksBottom(Item middle)
    {
        return middle.ItemData.Type != 2 && middle.HP == 1 && !middle.IsDestroying;
    }

    /// <summary>
    /// A match beside this square: an uncovered obstacle in the middle loses a layer, with its
    /// sound and effect.
    /// </summary>
    public void OnExternalCrash(EliminateScoreWieghtType weightType)
    {
        if (!IsHaveItem((int)LayerCategory.Middle) || IsHaveItem((int)LayerCategory.Top))
        {
            return;
        }
        Item middle = ItemsDic[(int)LayerCategory.Middle];
        if (middle.ItemData.Type != 2 || middle.IsDestroying)
        {
            return;
        }
        middle.PlayItemEliminatingSound();
        MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(middle.GetEffectName(), transform.position);
        middle.OnExternalCrush(weightType);
    }

    /// <summary>
    /// The sound and effect of what an internal crash hits: the cover, or the middle item and the
    /// ice it takes with it, or the ice alone.
    /// </summary>
    public void PlayItemDestroyAudioAndEffect()
    {
        List<Item> hit = new List<Item>();
        if (IsHaveItem((int)LayerCategory.Top))
        {
            hit.Add(ItemsDic[(int)LayerCategory.Top]);
        }
        else if (IsHaveItem((int)LayerCategory.Middle))
        {
            if (IsHaveItem((int)LayerCategory.Bottom) && BreaksBottom(ItemsDic[(int)LayerCategory.Middle]))
            {
                hit.Add(ItemsDic[(int)LayerCategory.Bottom]);
            }
            hit.Add(ItemsDic[(int)LayerCategory.Middle]);
        }
        else if (IsHaveItem((int)LayerCategory.Bottom))
        {
            hit.Add(ItemsDic[(int)LayerCategory.Bottom]);
        }
        for (int i = 0; i < hit.Count; i++)
        {
            hit[i].PlayItemEliminatingSound();
            MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(hit[i].GetEffectName(), transform.position);
        }
    }

    /// <summary>
    /// Lights the square for a moment, as it is cleared.
    /// </summary>
    public void SetSquareHighLight()
    {
        if (HighLight == null)
        {
            return;
        }
        HighLight.SetActive(true);
        MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(0.3f, delegate ()
        {
            if (HighLight != null)
            {
                HighLight.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Sets the shared barrier object on the side given (0 up, 1 down, 2 left, 3 right).
    /// </summary>
    public void AddBarriers(GenBarrierInfo info)
    {
        Barrier barrier = info.BarObj.GetComponent<Barrier>();
        barrier.Init(GetEdgePos(info.Direction), info.Direction);
        barriers[info.Direction] = barrier;
    }

    public Barrier GetBarrier(int dir)
    {
        Barrier barrier;
        barriers.TryGetValue(dir, out barrier);
        return barrier;
    }

    /// <summary>
    /// A barrier on this side stops pieces from crossing it.
    /// </summary>
    public bool BarrierCanLock(int dir)
    {
        Barrier barrier = GetBarrier(dir);
        return barrier != null && barrier.canLock;
    }

    private Vector3 GetEdgePos(int dir)
    {
        switch (dir)
        {
            case 0:
                return transform.position + Vector3.up * PITCH / 2f;
            case 1:
                return transform.position + Vector3.down * PITCH / 2f;
            case 2:
                return transform.position + Vector3.left * PITCH / 2f;
            default:
                return transform.position + Vector3.right * PITCH / 2f;
        }
    }

    /// <summary>
    /// Shows the track of a train road through this square (roadDir 0-11: straight 0-3, corners
    /// 4-11).
    /// </summary>
    public void SetAsRoad(int roadDir)
    {
        RoadRenderer.gameObject.SetActive(true);
        RoadRenderer.sprite = RoadSpriteList[roadDir];
    }

    /// <summary>
    /// Draws the square and its items at this order (above the guide's mask).
    /// </summary>
    public void SetSquareAndItemsRenderOrder(int order)
    {
        Renderer.sortingOrder = order;
        foreach (Item item in ItemsDic.Values)
        {
            if (item != null)
            {
                item.SetRenderOrder(order + item.ItemData.Layer);
            }
        }
    }

    public void ResetSquareAndItemsRenderOrder()
    {
        ResetSquareSpriteRenderOrder();
        foreach (Item item in ItemsDic.Values)
        {
            if (item != null)
            {
                item.SetRenderOrder(GetItemRenderOrder(item));
            }
        }
    }

    public void ResetSquareSpriteRenderOrder()
    {
        Renderer.sortingOrder = 0;
    }

    /// <summary>
    /// An item's usual order, as Item.Init sets it: pie quarters 3, covers 8, others 2, plus the
    /// layer.
    /// </summary>
    private int GetItemRenderOrder(Item item)
    {
        if (item.ID == 23)
        {
            return 3 + item.ItemData.Layer;
        }
        if (item.ID == ItemID.Lock || item.ID == 20)
        {
            return 8 + item.ItemData.Layer;
        }
        return 2 + item.ItemData.Layer;
    }

    public Vector3 GetUpSidePos()
    {
        return transform.position + Vector3.up * PITCH;
    }

    public Vector3 GetDownSidePos()
    {
        return transform.position + Vector3.down * PITCH;
    }

    public Vector3 GetLeftSidePos()
    {
        return transform.position + Vector3.left * PITCH;
    }

    public Vector3 GetRightSidePos()
    {
        return transform.position + Vector3.right * PITCH;
    }
}
