using SELDANOR.Drivers;

namespace SINC
{
  ///<summary>
  /// Simulierte SINC-Sonde: die Kanäle von MessanlageSinc mit den zufälligen Messwerten von
  /// MessanlageGalralioK2Simulation. Die neu aufgeführten Schnittstellen ersetzen nur Name,
  /// Version und Kanalliste; alles andere kommt aus der K2-Simulation.
  ///</summary>
  public class MessanlageSincSimulation : MessanlageGalralioK2Simulation, IMessanlagen, IVerbindung, ISonde
  {
    private const string Messanlagename = "SINC Simulation V1.0";

    public new bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo)
    {
      base.Messanlagenfamilie(out messanlagenfamilieninfo);
      messanlagenfamilieninfo.Name = "SINCSimulation";
      messanlagenfamilieninfo.Anzeigename = "SINC Simulation";
      messanlagenfamilieninfo.Beschreibung = SINCResources.Resources.BelrenexSINCSonde;
      return true;
    }

    public new bool UnterstuetzteMessanlagen(out Messanlageversion[] messanlageversionen)
    {
      messanlageversionen = [new Messanlageversion { Name = Messanlagename, Anzeigename = SINCResources.Resources.SINCSimulation1_0 }];
      return true;
    }

    public new bool AktuelleMessanlagename(out string messanlagename)
    {
      messanlagename = Messanlagename;
      return true;
    }

    public new bool LeseInfos(out Sondeninfo sondeninfo, out Kanalinfo[] kanalinfos)
    {
      return new MessanlageSinc().LeseInfos(out sondeninfo, out kanalinfos);
    }
  }
}
