using PribeVia;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.Versioning;
using System.Text;

namespace NMA09;

public class Dateiheader
{
	public int Index;

	public string Name;

	public DateTime Messzeit;

	public Sondentyp Sondentyp;

	public Messfolge Messfolge;

	public double Sondenlaenge;

	public double Tiefe;

	public double HPGKontrollmessung1;

	public double HPGKontrollmessung2;

	public Status Status;

	public int[] Channels;

	public string[] Units;

	public double[] Factors;

	public ArrayList Successors = new ArrayList();

	public void AddSuccessor(Dateiheader dateiheader)
	{
		Successors.Add(dateiheader);
	}
}
public class NMA09Communication
{
	private const int TimeOut = 1000;

	private const int MaxTelegramDataSize = 65000;

	private GlBusProtocole Protocole;

	private GlBusFrame out_frame = new GlBusFrame(MaxTelegramDataSize);

	private GlBusFrame in_frame = new GlBusFrame(MaxTelegramDataSize);

	public NMA09Communication(GlBusProtocole Protocole)
	{
		this.Protocole = Protocole;
		this.Protocole.MaxTelegramDataSize = MaxTelegramDataSize;
	}

	public int GetVersion(int NetworkNo, out byte Family, out string Version)
	{
		Family = 0;
		Version = "";
		out_frame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
		out_frame.AFeld = (ushort)NetworkNo;
		out_frame.CFeld = 255;
		if (!Protocole.send_and_reply(out_frame, out in_frame, TimeOut))
		{
			return 1;
		}
		if (in_frame.CFeld != 255 || in_frame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster || in_frame.Len != 3)
		{
			return 2;
		}
		Family = in_frame.Daten[0];
		Version = Convert.ToString(in_frame.Daten[1]) + "." + Convert.ToString((in_frame.Daten[2] & 0xF0) >> 4) + "." + Convert.ToString(in_frame.Daten[2] & 0xF);
		return 0;
	}

	public int StatusLesen(int NetworkNo, out int MeasurementCountComplete, out int MeasurementCountIncomplete, out double FreeMemory)
	{
		MeasurementCountComplete = 0;
		MeasurementCountIncomplete = 0;
		FreeMemory = 0.0;
		out_frame.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
		out_frame.AFeld = (ushort)NetworkNo;
		out_frame.CFeld = 16;
		if (!Protocole.send_and_reply(out_frame, out in_frame, TimeOut))
		{
			return 1;
		}
		if (in_frame.CFeld != 16 || in_frame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster || in_frame.Len != 6)
		{
			return 2;
		}
		MeasurementCountComplete = in_frame.Daten[0];
		FreeMemory = BitConverter.ToSingle(in_frame.Daten, 1);
		if (MeasurementCountComplete == 0)
		{
			return 0;
		}
		if (LeseDateiheader(NetworkNo, MeasurementCountComplete, out var Dateiheader) != 0)
		{
			return 3;
		}
		if (Dateiheader.Status != 0)
		{
			MeasurementCountComplete--;
			MeasurementCountIncomplete = 1;
		}
		return 0;
	}

	private char ChangeCoding(byte b)
	{
		char[] array = new char[1];
		switch (b)
		{
		case 239:
			return '\u00df';
		case 225:
			return 'Ã';
		case 245:
			return 'Õ';
		default:
		{
			byte[] bytes = new byte[1] { b };
			ASCIIEncoding.ASCII.GetChars(bytes, 0, 1, array, 0);
			return array[0];
		}
		}
	}

    public int LeseDateiheader(int NetworkNo, int Index, out Dateiheader Dateiheader)
    {
        Dateiheader = new Dateiheader();

        Dateiheader.Index = Index;

        // Native NMA-09 header
        out_frame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave;
        out_frame.AFeld = (ushort)NetworkNo;
        out_frame.CFeld = 18;
        out_frame.Len = 1;
        out_frame.Daten[0] = Convert.ToByte(Index);

        if (!Protocole.send_and_reply(out_frame, out in_frame, TimeOut))
        {
            return 1;
        }

        if (in_frame.CFeld != 18 ||
            in_frame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster ||
            in_frame.Len != 29)
        {
            return 2;
        }

        Dateiheader.Index = Index;
        Dateiheader.Messzeit = new DateTime(
            2000 + in_frame.Daten[2],
            in_frame.Daten[1], in_frame.Daten[0],
            in_frame.Daten[3], in_frame.Daten[4], in_frame.Daten[5]
        );
        Dateiheader.Sondentyp = (Sondentyp)in_frame.Daten[6];
        Dateiheader.Messfolge = (Messfolge)in_frame.Daten[7];

        if (Dateiheader.Sondentyp == Sondentyp.MGN)
        {
            Dateiheader.Name =
                ChangeCoding(in_frame.Daten[8]).ToString()  +
                ChangeCoding(in_frame.Daten[9]).ToString()  +
                ChangeCoding(in_frame.Daten[10]).ToString() + "-" +
                in_frame.Daten[11].ToString("00");
        }
        else
        {
            Dateiheader.Name =
                ChangeCoding(in_frame.Daten[8]).ToString()  +
                ChangeCoding(in_frame.Daten[9]).ToString()  +
                ChangeCoding(in_frame.Daten[10]).ToString() + "-" +
                in_frame.Daten[11].ToString("00") + "-" +
                in_frame.Daten[12].ToString("00");
        }

        Dateiheader.Sondenlaenge = Convert.ToDouble(in_frame.Daten[13]) / 10;
        Dateiheader.Tiefe        = Convert.ToDouble((in_frame.Daten[14] << 8) + in_frame.Daten[15]) / 10;
        Dateiheader.Status       = (Status)in_frame.Daten[24];

        byte[] Temp = new byte[2];

        switch (Dateiheader.Sondentyp)
        {
            case Sondentyp.HPGmm:
                Temp[0] = in_frame.Daten[26];
                Temp[1] = in_frame.Daten[25];
                Dateiheader.HPGKontrollmessung2 = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / 1000;

                Temp[0] = in_frame.Daten[28];
                Temp[1] = in_frame.Daten[27];
                Dateiheader.HPGKontrollmessung1 = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / 1000;
                break;

            case Sondentyp.HPGcm:
                Temp[0] = in_frame.Daten[26];
                Temp[1] = in_frame.Daten[25];
                Dateiheader.HPGKontrollmessung2 = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / 100;

                Temp[0] = in_frame.Daten[28];
                Temp[1] = in_frame.Daten[27];
                Dateiheader.HPGKontrollmessung1 = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / 100;
                break;

            default:
                Dateiheader.HPGKontrollmessung1 = 0;
                Dateiheader.HPGKontrollmessung2 = 0;
                break;
        }

        switch (Dateiheader.Sondentyp)
        {
            case Sondentyp.NMGDigital:
            case Sondentyp.NMGAnalog:
                Dateiheader.Channels = new int[] { 1001, 1002 };
                Dateiheader.Factors  = new double[] { 10000, 10000 };
                Dateiheader.Units    = new string[] { "m", "m" };
                break;

            case Sondentyp.NMGHDigital:
                Dateiheader.Channels = new int[] { 1004, 1006 };
                Dateiheader.Factors  = new double[] { 10000, 10 };
                Dateiheader.Units    = new string[] { "m", "°C" };
                break;

            case Sondentyp.NMGHAnalog:
                Dateiheader.Channels = new int[] { 1004, 1000 };
                Dateiheader.Factors  = new double[] { 10000, 1 };
                Dateiheader.Units    = new string[] { "m", "" };
                break;

            case Sondentyp.MGN:
                Dateiheader.Channels  = new int[] { 1006, 1001, 1002, 1006, 1001, 1002 };
                Dateiheader.Units     = new string[] { "°C", "mm/m", "mm/m", "°C", "mm/m", "mm/m" };
                Dateiheader.Factors   = new double[] { 10, 100, 100, 10, 100, 100 };
                break;

            case Sondentyp.HPGmm:
                Dateiheader.Channels = new int[] { 1016, 1006 };
                Dateiheader.Units    = new string[] { "m", "°C" };
                Dateiheader.Factors  = new double[] { 1000, 10 };
                break;

            case Sondentyp.HPGcm:
                Dateiheader.Channels = new int[] { 1016, 1006 };
                Dateiheader.Units    = new string[] { "m", "°C" };
                Dateiheader.Factors  = new double[] { 100, 10 };
                break;
        }

        return 0;
    }

    public int LeseMesswerte(int NetworkNo, Dateiheader Dateiheader, CallbackNMA09Messwerte Callback)
    {
        // ======================================================================
        // NATIVE NMA-09 MEASUREMENT READOUT
        // ======================================================================
        out_frame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave;
        out_frame.AFeld = (ushort)NetworkNo;
        out_frame.CFeld = 19;
        out_frame.Len = 1;
        out_frame.Daten[0] = Convert.ToByte(Dateiheader.Index);

        int TimeOutWait = TimeOut + Convert.ToInt32(Dateiheader.Tiefe / Dateiheader.Sondenlaenge * 18.0);

        if (!Protocole.send_and_reply(out_frame, out in_frame, TimeOutWait))
        {
            return 1;
        }

        if (in_frame.CFeld != 19 || in_frame.GlBusFrameTyp != GlBusFrameTyp.LangtelegrammSlaveToMaster)
        {
            return 2;
        }

        int NumberOfChannels = Dateiheader.Channels.Length;
        double SondenWert = 0;
        int i, j;
        byte[] Temp = new byte[2];

        // —— MGN ————————————————————————————————
        if (Dateiheader.Sondentyp == Sondentyp.MGN)
        {
            double[] Messwerte = new double[6];
            for (j = 0; j < NumberOfChannels; j++)
            {
                i = j * 2;
                Temp[0] = in_frame.Daten[i + 1];
                Temp[1] = in_frame.Daten[i];
                Messwerte[j] = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / Dateiheader.Factors[j];
            }

            Callback(Dateiheader.Messzeit,
                1,1, 0,
                Messwerte[1],
                Dateiheader.Channels[1],
                Dateiheader.Units[1]
            );
            Callback(Dateiheader.Messzeit,
                2,11, 0,
                Messwerte[4],
                Dateiheader.Channels[4],
                Dateiheader.Units[4]
            );
            Callback(Dateiheader.Messzeit,
                3,1, 0,
                (Messwerte[1] - Messwerte[4]) / 2,
                Dateiheader.Channels[1],
                Dateiheader.Units[1]
            );
            Callback(Dateiheader.Messzeit,
                4,1, 0,
                Messwerte[1] + Messwerte[4],
                Dateiheader.Channels[1],
                Dateiheader.Units[1]
            );
            Callback(Dateiheader.Messzeit,
                11,1, 0,
                Messwerte[2],
                Dateiheader.Channels[2],
                Dateiheader.Units[2]
            );
            Callback(Dateiheader.Messzeit,
                12,11, 0,
                Messwerte[5],
                Dateiheader.Channels[5],
                Dateiheader.Units[5]
            );
            Callback(Dateiheader.Messzeit,
                13,1, 0,
                (Messwerte[2] - Messwerte[5]) / 2,
                Dateiheader.Channels[2],
                Dateiheader.Units[2]
            );
            Callback(Dateiheader.Messzeit,
                14,1, 0,
                Messwerte[2] + Messwerte[5],
                Dateiheader.Channels[2],
                Dateiheader.Units[2]
            );
            Callback(Dateiheader.Messzeit,
                21,1, 0,
                Messwerte[0],
                Dateiheader.Channels[0],
                Dateiheader.Units[0]
            );
            Callback(Dateiheader.Messzeit,
                22,11, 0,
                Messwerte[3],
                Dateiheader.Channels[3],
                Dateiheader.Units[3]
            );
            Callback(Dateiheader.Messzeit,
                23,1, 0,
                (Messwerte[0] + Messwerte[3]) / 2,
                Dateiheader.Channels[0],
                Dateiheader.Units[0]
            );
            Callback(Dateiheader.Messzeit,
                24,1, 0,
                Messwerte[0] - Messwerte[3],
                Dateiheader.Channels[0],
                Dateiheader.Units[0]
            );

            return 0;
        }

        // —— NMG + HPG ––––––––––––––––––––––––––––––––––––––––
        bool IsHPG = (Dateiheader.Sondentyp == Sondentyp.HPGcm || Dateiheader.Sondentyp == Sondentyp.HPGmm);
        bool IsNMG = Dateiheader.Messfolge == Messfolge.mf01u01 || Dateiheader.Messfolge == Messfolge.mf10u10 || Dateiheader.Messfolge == Messfolge.mf0110u0110;
        int[] MessungTypen;

        if (Dateiheader.Messfolge == Messfolge.mf0110u0110)
        {
            if (IsHPG || !IsNMG)
            {
                MessungTypen = new int[] { 1, 2, 3, 4 };
            }
            else
            {
                MessungTypen = new int[] { 1, 2, 13, 14 };
            }
        }
        else if (Dateiheader.Messfolge == Messfolge.mf01 || Dateiheader.Messfolge == Messfolge.mf10)
        {
            MessungTypen = new int[] { 1 };
        }
        else if (IsHPG || !IsNMG)
        {
            MessungTypen = new int[] { 1, 2 };
        }
        else
        {
            MessungTypen = new int[] { 1, 12 };
        }

        double OldSondenWert = 0;
        int NoM = -1;
        int LastRichtung = 0;
        int Richtung = 0;
        int NoMM;

        for (NoMM = 0; NoMM < in_frame.Len; NoMM += (1 + NumberOfChannels) * 2)
        {
            SondenWert = Convert.ToDouble((in_frame.Daten[NoMM] << 8) + in_frame.Daten[NoMM + 1]) / 10.0;

            if (NoMM > 0)
            {
                if (OldSondenWert < SondenWert)
                {
                    Richtung = 1;
                }
                else if (OldSondenWert > SondenWert)
                {
                    Richtung = -1;
                }
                else
                {
                    Richtung = 0;
                }
            }

            if (Richtung == 0 || (LastRichtung != 0 && LastRichtung != Richtung))
            {
                NoM++;
                Richtung = 0;
            }

            OldSondenWert = SondenWert;
            LastRichtung = Richtung;

            for (i = 0; i < NumberOfChannels; i++)
            {
                j = NoMM + 2 + i * 2;

                Temp[0] = in_frame.Daten[j + 1];
                Temp[1] = in_frame.Daten[j];

                var Messwert = Convert.ToDouble(BitConverter.ToInt16(Temp, 0)) / Dateiheader.Factors[i];

                Callback(Dateiheader.Messzeit,
                    Dateiheader.Channels[i], MessungTypen[NoM],
                    SondenWert,
                    Messwert,
                    Dateiheader.Channels[i],
                    Dateiheader.Units[i]
                );
            }
        }

        if (IsHPG)
        {
            Callback(Dateiheader.Messzeit,
                Dateiheader.Channels[0], 41,
                0,
                Dateiheader.HPGKontrollmessung1,
                1016,
                "m"
            );
            Callback(Dateiheader.Messzeit,
                Dateiheader.Channels[0], 42,
                0,
                Dateiheader.HPGKontrollmessung2,
                1016,
                "m"
            );
        }

        return 0;
    }


}
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
public class Resources
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal Resources()
	{
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new ResourceManager("NMA09.Resources", typeof(Resources).Assembly);
			}
			return resourceMan;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	public static string ErrorUSBNMA9Notfound => ResourceManager.GetString("ErrorUSBNMA9Notfound", resourceCulture);

	public static string FormStatus_SetStatus_Allgemein => ResourceManager.GetString("FormStatus_SetStatus_Allgemein", resourceCulture);

	public static string FormStatus_SetStatus_Anzahl_Messungen_ => ResourceManager.GetString("FormStatus_SetStatus_Anzahl_Messungen_", resourceCulture);

	public static string FormStatus_SetStatus_Freier_Speicher_ => ResourceManager.GetString("FormStatus_SetStatus_Freier_Speicher_", resourceCulture);

	public static string FormStatus_SetStatus_OK => ResourceManager.GetString("FormStatus_SetStatus_OK", resourceCulture);

	public static string FormStatus_SetStatus_Status => ResourceManager.GetString("FormStatus_SetStatus_Status", resourceCulture);

	public static string FormStatus_SetStatus_Version_ => ResourceManager.GetString("FormStatus_SetStatus_Version_", resourceCulture);

	public static string MessanlageNMA09_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau => ResourceManager.GetString("MessanlageNMA09_GetVersion_Kommunikationsfehler_beim_Verbindungsaufbau", resourceCulture);

	public static string MessanlageNMA09_GetVersion_Kommunikationsfhl_ => ResourceManager.GetString("MessanlageNMA09_GetVersion_Kommunikationsfhl_", resourceCulture);

	public static string MessanlageNMA09_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_ => ResourceManager.GetString("MessanlageNMA09_Init_Es_konnte_keine_Verbindung_aufgebaut_werden_", resourceCulture);

	public static string MessanlageNMA09_Init_Verbindungsfehler => ResourceManager.GetString("MessanlageNMA09_Init_Verbindungsfehler", resourceCulture);

	public static string MessanlageNMA09_Initialisierung__0__n_unterstützt => ResourceManager.GetString("MessanlageNMA09_Initialisierung__0__n_unterstützt", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_ => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Die_Version___0___wird_vom_Treiber_nicht_unterstützt_", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Familie__0__n_unterstützt => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Familie__0__n_unterstützt", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_ => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Familiengattung__0__wird_vom_Treiber_nicht_unterstützt_", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Kommunikationsfehler => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Kommunikationsfehler", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Unbekannter_Fehler => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Unbekannter_Fehler", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Unbekannter_Fehler_ => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Unbekannter_Fehler_", resourceCulture);

	public static string MessanlageNMA09_Initialisierung_Verbindung_wird_aufgebaut___ => ResourceManager.GetString("MessanlageNMA09_Initialisierung_Verbindung_wird_aufgebaut___", resourceCulture);

	public static string MessanlageNMA09_LeseInitparameterstruktur_Anschluss => ResourceManager.GetString("MessanlageNMA09_LeseInitparameterstruktur_Anschluss", resourceCulture);

	public static string MessanlageNMA09_LeseInitparameterstruktur_AnschlussItems => ResourceManager.GetString("MessanlageNMA09_LeseInitparameterstruktur_AnschlussItems", resourceCulture);

	public static string MessanlageNMA09_LeseInitparameterstruktur_Baudrate => ResourceManager.GetString("MessanlageNMA09_LeseInitparameterstruktur_Baudrate", resourceCulture);

	public static string MessanlageNMA09_LeseInitparameterstruktur_Kommunikation => ResourceManager.GetString("MessanlageNMA09_LeseInitparameterstruktur_Kommunikation", resourceCulture);

	public static string MessanlageNMA09_LeseInitparameterstruktur_Schnittstelle => ResourceManager.GetString("MessanlageNMA09_LeseInitparameterstruktur_Schnittstelle", resourceCulture);

	public static string MessanlageNMA09_LeseMenue_Status_lesen => ResourceManager.GetString("MessanlageNMA09_LeseMenue_Status_lesen", resourceCulture);

	public static string MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_ => ResourceManager.GetString("MessanlageNMA09_LeseMessprojekte_Kommunikationsfehler_", resourceCulture);

	public static string MessanlageNMA09_LeseMessprojekte_Lese_Messprojekte___ => ResourceManager.GetString("MessanlageNMA09_LeseMessprojekte_Lese_Messprojekte___", resourceCulture);

	public static string MessanlageNMA09_LeseMesswerte_Messprojekt__0__wird_übertragen___ => ResourceManager.GetString("MessanlageNMA09_LeseMesswerte_Messprojekt__0__wird_übertragen___", resourceCulture);

	public static string MessanlageNMA09_LeseMesswerteVonDateiheader_Benutzerabbruch => ResourceManager.GetString("MessanlageNMA09_LeseMesswerteVonDateiheader_Benutzerabbruch", resourceCulture);

	public static string MessanlageNMA09_LeseMesswerteWaitBox_Wirklich_abbrechen_ => ResourceManager.GetString("MessanlageNMA09_LeseMesswerteWaitBox_Wirklich_abbrechen_", resourceCulture);

	public static string MessanlageNMA09_Messanlagenfamilie_Messgerät => ResourceManager.GetString("MessanlageNMA09_Messanlagenfamilie_Messgerät", resourceCulture);

	public static string MessanlageNMA09_Messanlagenfamilie_Messgerät_für_Neigungssonden__HPG_und_MGN => ResourceManager.GetString("MessanlageNMA09_Messanlagenfamilie_Messgerät_für_Neigungssonden__HPG_und_MGN", resourceCulture);

	public static string MessanlageNMA09_Statuslesen_Status_lesen___ => ResourceManager.GetString("MessanlageNMA09_Statuslesen_Status_lesen___", resourceCulture);
}
public delegate void CallbackNMA09Messwerte(DateTime Messzeit, int Messkanal, int Messungtyp, double Tiefe, double Messwert, int Kategorie, string Einheit);
public enum Interface
{
	USB,
	Serial
}
public enum Messfolge
{
	mf10u10,
	mf01u01,
	mf01u10,
	mf10u01,
	mf10,
	mf01,
	mf0110u0110
}
public enum NMA9Versionen
{
	V1_0,
	V2_0,
	V3_0
}
public enum Sondentyp
{
	NMGDigital,
	NMGAnalog,
	NMGHDigital,
	NMGHAnalog,
	MGN,
	empty2,
	empty3,
	HPGmm,
	HPGcm
}
public struct StateData
{
	public string Version;

	public int MeasurementCountComplete;

	public int MeasurementCountIncomplete;

	public double FreeMemory;
}
public enum Status
{
	Vollstaendig,
	Unvollstaendig_NMG,
	Unvollstaendig_HPG,
	Unvollstaendig_MGN
}
public delegate bool WartenfensterCb(int aktion, string text, double prozent);
