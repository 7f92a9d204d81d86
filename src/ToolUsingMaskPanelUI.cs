/// <summary>
/// The mask over the board while a bag tool waits for its square.
/// </summary>
public class ToolUsingMaskPanelUI : PanelUI
{
}
