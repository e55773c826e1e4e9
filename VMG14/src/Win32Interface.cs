using System;
using System.Runtime.InteropServices;

namespace VMG14;

public class Win32Interface
{
	private const string DLLName = "VMG14GMS7.DLL";

	[DllImport("VMG14GMS7.DLL", EntryPoint = "Check")]
	public static extern void Check(ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "InitCom")]
	public static extern void InitCom(T_Schnittstelle Schnittstelle, ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "DoneCom")]
	public static extern void DoneCom(T_Schnittstelle Schnittstelle);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "PUT_PW")]
	public static extern void PUT_PW(byte[] Passwort, byte Prioritaet, ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "GET_FAM")]
	public static extern void GET_FAM(ref T_FAMinfo FAMinfo, ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "GET_SWI")]
	public static extern void GET_SWI(ref T_SWIinfo SWIinfo, ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "GET_P_IDX")]
	public static extern void GET_P_IDX(ref byte max, ref byte abs_max, ref byte KStat);

	[DllImport("VMG14GMS7.DLL", EntryPoint = "Get_PL")]
	public static extern void Get_PL(byte Pli, ref T_ProjektListeSatz PListe, ref byte KStat);

	/// <summary>
	/// The native call writes up to MaxWerteproSatz records into MW10, so callers go through
	/// Get_M2, which supplies a buffer of that size.
	/// </summary>
	[DllImport("VMG14GMS7.DLL", EntryPoint = "Get_M")]
	private static extern void Get_M(byte idx, ref byte Anzahl, int ersteSatzNummer, IntPtr MW10, ref byte KStat);

	private static IntPtr AddIntPtr(ref IntPtr Ptr, int offset)
	{
		return new IntPtr(Ptr.ToInt64() + offset);
	}

	/// <summary>
	/// MW10 is replaced only when KStat is FeOk; on any other status the caller's array is left as
	/// passed in.
	/// </summary>
	public static void Get_M2(byte idx, ref byte Anzahl, int ersteSatzNummer, ref T_MesswertSatz[] MW10, ref byte KStat)
	{
		//- Alloc memory as one unmanaged memory block
		//- Marshal.SizeOf returns the size of an instance of the formatted type.
		IntPtr MWPTr = Marshal.AllocCoTaskMem(Constants.MaxWerteproSatz * Marshal.SizeOf(typeof(T_MesswertSatz)));
		IntPtr ptr = MWPTr;
		try
		{
			Get_M(idx, ref Anzahl, ersteSatzNummer, ptr, ref KStat);
			if (KStat == Constants.FeOk)
			{
				// All ten slots are copied whatever Anzahl reports, so entries past Anzahl hold
				// whatever the buffer contained.
				MW10 = new T_MesswertSatz[Constants.MaxWerteproSatz];
				//- Copy the records from unmanaged memory.
				for (int i = 0; i < Constants.MaxWerteproSatz; i++)
				{
					MW10[i] = (T_MesswertSatz)Marshal.PtrToStructure(ptr, typeof(T_MesswertSatz));
					// Each step advances by one record size, e.g. the third record is read at
					// offset 2 * SizeOf.
					ptr = AddIntPtr(ref ptr, Marshal.SizeOf(typeof(T_MesswertSatz)));
				}
			}
		}
		finally
		{
			//- Free the unmanaged memory.
			Marshal.FreeCoTaskMem(MWPTr);
		}
	}
}
