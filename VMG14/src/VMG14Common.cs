/*
 * Holds the shared data types for talking to the VMG14 device: enums for connection state,
 * interface and device versions, structs whose fields and fixed-length strings set the layout used
 * when passed to the native DLL, and status and size constants. Win32Interface hands these structs
 * to the DLL by value or ref and compares each returned KStat byte with the Fe constants.
 */
using System;
using System.Runtime.InteropServices;

namespace VMG14;

/* Aufnahme-Phasen des VMG14 */
public enum Zustand
{
	zsOffline,
	zsOnline
}

/* Interface zur Messanlage */
public enum Interface
{
	USB,
	Serial
}

public enum VMG14Versionen
{
	maVMG141_V1,
	maVMG141_V2,
	maVMG141_V3,
	maVMG141_V4,
	maVMG142_V1
}

public enum Messanlage
{
	maVMG141_V1,
	maVMG141_V2,
	maVMG141_V3,
	maVMG141_V4,
	maVMG142_V1,
	/// <summary>
	/// Repeats the five VMG14Versionen members in the same order from zero, so those five have
	/// equal numeric values across both enums; maNichtGefunden adds one more.
	/// </summary>
	maNichtGefunden
}

/* Datenstruktur der Projektbeschreibung	*/
[Serializable]
public struct T_ProjektListeSatz
{
	public byte PLPID;

	/// <summary>
	/// ByValTStr counts the terminating null in SizeConst, so ML_PName + 1 = 13 leaves room for 12
	/// characters.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.ML_PName + 1)]
	public string PLName;

	public ushort PLMWAnzahl;

	public ushort PLMWSicherung;

	public int PLDatum;

	public byte PLMPT;

	public byte PLStatus;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.ML_PKommentar + 1)]
	public string PLKommentar;

	public ushort PLSL;

	public ushort PLTF;

	public byte PLMF;

	public byte PLST;

	public byte PLUSM;
}

/* Datenstruktur der Messung, Messdaten */
public struct T_MesswertSatz
{
	public int MUrwertl;

	public float MUrwerts;

	public float MMesswert;

	public int MMesszeitpunkt;

	public ushort MMesstiefe;

	public ushort MSensornummer;

	public byte MStatus;

	public byte MEinheit;

	public byte MPotenz;

	public byte MSennsorktagorie;

	public byte MMesstyp;

	public byte MReserve;
}

/* Firmwareversion der Messanlage */
public struct T_FAMinfo
{
	/// <summary>
	/// With SizeConst 7, at most 6 characters fit before the terminating null.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
	public string Name;

	public byte Version;

	public byte Revision;

	public int Datum;

	public ushort Zustand;
}

/* Softwareversion des Treibers */
public struct T_SWIinfo
{
	public byte Versionsrelease;

	public byte Versionsrevision;

	public byte Versionscompilat;

	public int Datum;
}

public struct Constants
{
	public const int ML_PName = 12;

	public const int ML_PKommentar = 12;

	/// <summary>
	/// Get_M2 allocates space for exactly this many records and copies all 10 back, whatever count
	/// the DLL reports in Anzahl.
	/// </summary>
	public const int MaxWerteproSatz = 10;

	/// <summary>
	/// Get_M2 copies records into its output array only when KStat equals this value.
	/// </summary>
	public const int FeOk = 0;

	public const int FeTimeOUT = 1;

	public const int FePruefsumme = 2;

	public const int FefalscheAntwort = 3;

	public const int FeNotOpen = 4;

	public const int FeDBlock = 5;

	public const int FeGeraet = 252;

	public const int FeUnzulaessig = 253;

	public const int FeInhalt = 254;

	public const int FeZugriff = 255;
}

/*	Auswahl der Schnittstelle */
public struct T_Schnittstelle
{
	public byte COMNr;

	public int Baudrate;

	public byte Betriebsart;

	public byte LocAdr;

	/// <summary>
	/// 81 slots hold up to 80 characters plus the terminating null.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
	public string Modeminitstring;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
	public string Telefonnummer;
}
