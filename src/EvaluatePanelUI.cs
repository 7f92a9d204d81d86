/// <summary>
/// The screen that praises the player after a level that asks for it ([evaluate_start]).
/// </summary>
public class EvaluatePanelUI : PanelUI
{
}
