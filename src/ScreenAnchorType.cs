/// <summary>
/// what a ScreenAnchor fits its rect to
/// </summary>
public enum ScreenAnchorType
{
    None,
    Screen,
    SafeArea,
}
