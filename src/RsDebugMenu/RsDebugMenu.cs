/*
 * Option enums for sorting, view mode, start button placement, and a single panel event.
 */
using Belviro.Data;

namespace RsDebugMenu
{
    public enum SortType
    {
        Alpha
    }

    public enum ShowMode
    {
        None,
        GameControls,
        Console,
        Metrics,
        Stats
    }

    public enum StartButtonPosition
    {
        Left,
        Centre,
        Right
    }

    public enum StartButtonVertical
    {
        Top,
        Bottom
    }

    /// <summary>
    /// No member is 0, so a default-initialised value of this enum matches no named member.
    /// </summary>
    public enum DebugPanelEvent
    {
        DrawElementRequested = 16
    }
}
