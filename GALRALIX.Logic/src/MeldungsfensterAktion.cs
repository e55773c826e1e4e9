/*
 * Enumerates three actions; AnzeigenFehlersetzen is the default value, zero.
 */
namespace GALRALIX.Logic;


public enum MeldungsfensterAktion
{
    AnzeigenFehlersetzen,
    Anzeigen,
    Fehlersetzen,
}
