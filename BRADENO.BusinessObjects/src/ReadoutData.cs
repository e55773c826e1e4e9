using System;
using SELDANOR.Drivers;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Holds the state of a device readout: the device info, clock times, and the project and level
    /// selection that read series are matched against.
    /// </summary>
    public class ReadoutData
    {
        #region Objektvariablen


        private Messprojekt[] mMessprojekte;

        /// <summary>Inhalt der selektierten Zeile in der Projektauswahlliste</summary>
        public Project SelectedProject { get; set; }

        /// <summary>Inhalt der selektierten Zeile in der Horizontendatenbank</summary>
        public MLevel SelectedMLevel { get; set; }

        /// <summary>Alle Horizonte im selektierten Projekt</summary>
        public MLevel[] MLevelsInSelectedProject { get; set; }


        #endregion

        #region Eigenschaften

        /// <summary>Zuletzt gelesene Messungen.</summary>
        public Messprojekt[] Messprojekte { get; set; }

        /// <summary>Versionsstring der Messanlage.</summary>
        public string Messanlageversion { get; set; }

        /// <summary>Synchronisierung der Geräteuhr mit dem Berechnungscomputer aktivieren, wenn anstehend.</summary>
        public bool SyncDeviceClock { get; set; }

        /// <summary>Keine Projektliste mit der Anlage lesbar?</summary>
        public bool ProjektUnterstuetzung { get; set; }

        /// <summary>Messpegelunterstuetzung zuletzt erkannt</summary>
        public bool Messpegelunterstuetzung { get; set; }

        /// <summary>Enthaelt die Zeit, die die Messanlage bei der letzten Kommunikation gemeldet hat.</summary>
        public DateTime Messanlagezeit { get; set; }

        /// <summary>Enthaelt die Zeit, die der Berechnungscomputer bei der letzten Kommunikation gemeldet hat.</summary>
        public DateTime Computerzeit { get; set; }

        /// <summary>Synchronisation der Messanlage mit dem Berechnungscomputerzeit aktivierbar?</summary>
        public bool SyncDeviceClockEnabled { get; set; }

        #endregion

        /// <summary>
        /// Returns the level whose non-empty prefix starts the series name. The longest prefix
        /// wins, and on equal lengths the first one found is kept. Returns null when nothing
        /// matches. MLevelsInSelectedProject must be set before calling.
        /// </summary>
        private MLevel SuchePassendenMesspegel(string Messreihename)
        {
            MLevel gefundenerMesspegel = null;

            // Finde passenden Messpegel anhand des Namens (vollstaendigste Uebereinstimmung gewinnt)
            foreach (var mpegel in MLevelsInSelectedProject)
            {
                // Empty prefixes are skipped, because they would match every name.
                if (mpegel.Praefix != "")
                {
                    if (Messreihename.StartsWith(mpegel.Praefix))
                    {
                        if (gefundenerMesspegel == null
                            || (gefundenerMesspegel != null
                                && mpegel.Praefix.Length > gefundenerMesspegel.Praefix.Length))
                        {
                            gefundenerMesspegel = mpegel;
                        }
                    }
                }
            }
            return gefundenerMesspegel;
        }


        /// <summary>
        /// Only the private field is set. The Messprojekte property and the Messpegelunterstuetzung
        /// property are left unchanged.
        /// </summary>
        public void SetMessprojekte(Messprojekt[] Messungen, bool Messpegelunterstuetzung)
        {
            mMessprojekte = Messungen;

            foreach (Messprojekt mp in Messungen)
            {
            }
        }
    }
}
