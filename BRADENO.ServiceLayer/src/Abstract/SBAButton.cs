/*
 * Three buttons, Left, Right and Stop, valued 0 to 2 by default.
 */
namespace BRADENO.ServiceLayer.Abstract;

public enum SBAButton
{
    Left,
    Right,
    Stop
}
