/*
 * Orientation values. VerticalOrHorizontal is 0, so it is the default.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum OrientationDto
    {
        VerticalOrHorizontal = 0,
        Vertical = 1,
        Horizontal = 2
    }
}
