/// <summary>
/// A listener of GameEventSystem.
/// </summary>
public delegate void CallBackFunction(GameEvent e);
