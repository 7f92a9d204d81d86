/// <summary>
/// The animations of the fairy beside the board.
/// </summary>
public enum FairyGameState
{
    Idle,
    Attack,
    Conjure,
    Fail,
    Win,
}
