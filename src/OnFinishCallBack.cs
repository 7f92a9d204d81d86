/// <summary>
/// Called when an effect or a timer is done.
/// </summary>
public delegate void OnFinishCallBack();
