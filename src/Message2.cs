using UnityEngine;

public class Message2 
{
    public string ID = string.Empty;
    public string productID = string.Empty;
    public int coinCount;
    public int source;
    public double payMoney;
}
