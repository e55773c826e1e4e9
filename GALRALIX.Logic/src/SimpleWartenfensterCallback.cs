/*
 * Delegate receiving an action code, a text and a percentage, returning a boolean.
 */
namespace GALRALIX.Logic;


public delegate bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent);
