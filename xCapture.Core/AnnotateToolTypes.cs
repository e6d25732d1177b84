/*
 * Lists the annotation tools, each pinned to a fixed integer from 0 to 9.
 */
namespace xCapture.Core
{
    public enum AnnotateToolTypes
    {
        Pen = 0,
        Pencil = 1,
        Highlighter = 2,
        EraserStroke = 3,
        EraserPoint = 4,
        Selector = 5,
        Text = 6,
        Rectangle = 7,
        Circle = 8,
        Arrow = 9
    }
}
