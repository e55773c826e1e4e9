/*
 * Seven variants whose names and integer values match ControllerTyp's first seven members.
 */
namespace GALRALIX.Logic;


public enum Sondenvariante
{
    AB,
    ABV,
    H,
    HT,
    HH,
    STmm,
    STcm,

}
