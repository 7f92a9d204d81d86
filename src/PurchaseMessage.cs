/*
 * JSON payload for purchase-start reports; setUMPayMoney fills only productID and payMoney.
 */
using UnityEngine;

public class PurchaseMessage 
{
    public string ID = string.Empty;
    public string productID = string.Empty;
    public int coinCount;
    public int source;
    public double payMoney;
}
