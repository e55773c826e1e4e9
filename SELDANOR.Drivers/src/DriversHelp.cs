/*
 * Loads measuring-station driver assemblies from disk, checks their interface version, runs a
 * two-step initialization handshake and keeps the resulting proxies in a list searchable by driver
 * name. LoadDrivers walks the subfolders of a driver directory and hands each matching DLL to
 * LoadDriver. LoadDriver instantiates every type implementing IVersion and passes it to
 * InsertDriver, which adds a proxy only when DLLInit2 succeeds. DriverProxy exposes one driver
 * object through typed interface fields, each null where the driver lacks that interface.
 * MStationAccess holds a chosen station family, version and access parameters, fills defaults from
 * the loaded driver, and saves or loads them as XML.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

namespace SELDANOR.Drivers
{
	public class DriversHelp
	{

		/// <summary>
		/// Looks the interface up by its full name string on the given type and returns null when
		/// the type does not implement it. The loader and DriverProxy rely on this name lookup
		/// rather than on compile-time checks.
		/// </summary>
		public static Type GetInterface(Type type, string interfacename)
		{
			return type.GetInterface(interfacename);
		}

		/// <summary>
		/// Fills eight bytes from the platform's cryptographic random generator and reinterprets
		/// them as a long, so any value, negatives included, can result.
		/// </summary>
		public static long GetCryptNo()
		{
			byte[] b = new byte[8];
			RandomNumberGenerator.Fill(b);
			return BitConverter.ToInt64(b, 0);
		}

		/// <summary>
		/// Returns a fresh array on every call, so KeyCoding can overwrite its bytes in place
		/// without affecting later calls.
		/// </summary>
		private static byte[] GetFixKey()
		{
			return new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		}

		/// <summary>
		/// Derives the key that DLLInit2 receives from the number the driver returned in DLLInit1.
		/// The driver must arrive at the same value, so these steps cannot change on one side only.
		/// </summary>
		public static long KeyCoding(long cryptNo)
		{
			byte[] fixKey = GetFixKey();
			byte[] cKey = BitConverter.GetBytes(cryptNo);

			// The eight assignments work in place and in this order. Bytes 0 to 3 mix the fixed
			// key's original upper bytes, then bytes 4 to 7 reuse the already overwritten lower
			// bytes. Traced through, byte 4 ends as original byte 4 XOR cKey[1] XOR cKey[3], and
			// byte 7 as original byte 7 XOR cKey[2] XOR cKey[0]. Reordering the lines changes the
			// key. An XOR of two bytes stays within 0 to 255, so Convert.ToByte cannot overflow.
			fixKey[0] = Convert.ToByte(fixKey[6] ^ cKey[7]);
			fixKey[1] = Convert.ToByte(fixKey[7] ^ cKey[2]);
			fixKey[2] = Convert.ToByte(fixKey[4] ^ cKey[1]);
			fixKey[3] = Convert.ToByte(fixKey[5] ^ cKey[4]);
			fixKey[4] = Convert.ToByte(fixKey[2] ^ cKey[3]);
			fixKey[5] = Convert.ToByte(fixKey[3] ^ cKey[6]);
			fixKey[6] = Convert.ToByte(fixKey[0] ^ cKey[5]);
			fixKey[7] = Convert.ToByte(fixKey[1] ^ cKey[0]);

			// GetBytes and ToInt64 both use the machine byte order, so the two conversions match
			// each other on one platform.
			return BitConverter.ToInt64(fixKey, 0);
		}

	}

	/// <summary>
	/// Wraps one loaded driver object. Each interface field holds that same object when it
	/// implements the interface and null otherwise, so a caller must check a field before using an
	/// optional capability.
	/// </summary>
	public class DriverProxy
	{
		public string DriverName;
		public object DriverObj;

		public string AnzeigeName;
		public int DLLHauptversion;
		public int DLLUnterversion;
		public DateTime DLLVersionsdatum;

		public IVersion Version;
		public IMessanlagen Messanlagen;
		public IVerbindung Verbindung;
		public IVerbindungSharedConn VerbindungSharedConn;
		public IEigenschaften Eigenschaften;
		public ISprachen Sprachen;
		public IParameters Parameters;
		public IZeit Zeit;
		public IMessprojekte Messprojekte;
		public IMesswerte Messwerte;
		public IMesswertspeicher Messwertspeicher;
		public IMeldungsspeicher Meldungsspeicher;
		public IMenue Menue;
		public ITransaktion Transaktion;
		public IFehler Fehler;
		public IInitialisierung Initialisierung;
		public ISonde Sonde;
		public ISync Sync;
		public ITunnel Tunnel;
		public IHelp Help;

		/// <summary>
		/// Stores the name and DLL version, probes every known interface by name, then asks the
		/// driver for its family info to set AnzeigeName. The driver must therefore implement
		/// IMessanlagen.
		/// </summary>
		public DriverProxy(string driverName, object ibaseObject,
			int dllHauptversion, int dllUnterversion, DateTime dllVersionsdatum)
		{
			DriverName = driverName;
			DriverObj = ibaseObject;
			DLLHauptversion = dllHauptversion;
			DLLUnterversion = dllUnterversion;
			DLLVersionsdatum = dllVersionsdatum;
			Version = (IVersion)SetInterface("SELDANOR.Drivers.IVersion", ibaseObject);
			Messanlagen = (IMessanlagen)SetInterface("SELDANOR.Drivers.IMessanlagen", ibaseObject);
			Verbindung = (IVerbindung)SetInterface("SELDANOR.Drivers.IVerbindung", ibaseObject);
			VerbindungSharedConn = (IVerbindungSharedConn)SetInterface("SELDANOR.Drivers.IVerbindungSharedConn", ibaseObject);
			Eigenschaften = (IEigenschaften)SetInterface("SELDANOR.Drivers.IEigenschaften", ibaseObject);
			Sprachen = (ISprachen)SetInterface("SELDANOR.Drivers.ISprachen", ibaseObject);
			Parameters = (IParameters)SetInterface("SELDANOR.Drivers.IParameters", ibaseObject);
			Zeit = (IZeit)SetInterface("SELDANOR.Drivers.IZeit", ibaseObject);
			Messprojekte = (IMessprojekte)SetInterface("SELDANOR.Drivers.IMessprojekte", ibaseObject);
			Messwerte = (IMesswerte)SetInterface("SELDANOR.Drivers.IMesswerte", ibaseObject);
			Messwertspeicher = (IMesswertspeicher)SetInterface("SELDANOR.Drivers.IMesswertspeicher", ibaseObject);
			Meldungsspeicher = (IMeldungsspeicher)SetInterface("SELDANOR.Drivers.IMeldungsspeicher", ibaseObject);
			Menue = (IMenue)SetInterface("SELDANOR.Drivers.IMenue", ibaseObject);
			Transaktion = (ITransaktion)SetInterface("SELDANOR.Drivers.ITransaktion", ibaseObject);
			Fehler = (IFehler)SetInterface("SELDANOR.Drivers.IFehler", ibaseObject);
			Initialisierung = (IInitialisierung)SetInterface("SELDANOR.Drivers.IInitialisierung", ibaseObject);
			Sonde = (ISonde)SetInterface("SELDANOR.Drivers.ISonde", ibaseObject);
			Sync = (ISync)SetInterface("SELDANOR.Drivers.ISync", ibaseObject);
			Tunnel = (ITunnel)SetInterface("SELDANOR.Drivers.ITunnel", ibaseObject);
			Help = (IHelp)SetInterface("SELDANOR.Drivers.IHelp", ibaseObject);
	
			Messanlagenfamilieninfo info;
			Messanlagen.Messanlagenfamilie(out info);

			AnzeigeName = info.Anzeigename;
		}

		/// <summary>
		/// Returns the object itself rather than a wrapper, so the caller's cast gives the driver
		/// object or null.
		/// </summary>
		private static object SetInterface(string interfaceName, object ibaseObject)
		{
			if (DriversHelp.GetInterface(ibaseObject.GetType(), interfaceName) == null)
			{
				return null;
			}
			return ibaseObject;
		}


		/// <summary>
		/// Maps an internal version name to its display name, asking the driver for its supported
		/// versions on each call. Comparison ignores case, the first match wins, and an unknown
		/// name gives an empty string.
		/// </summary>
		public string VersionenInternNachAnzeigename(String name)
		{
			Messanlageversion[] sList;
			Messanlagen.UnterstuetzteMessanlagen(out sList);
			for (int i = 0; i < sList.Length; i++)
			{
				if (sList[i].Name.ToUpper() == name.ToUpper())
				{
					return sList[i].Anzeigename;
				}
			}
			return "";
		}

		/// <summary>
		/// Inverse of the method above: a display name goes in and the internal name comes out. The
		/// same case-insensitive, first-match rule applies, and no match gives an empty string.
		/// </summary>
		public string VersionenAnzeigeNachInternername(String anzeigename)
		{
			Messanlageversion[] sList;
			Messanlagen.UnterstuetzteMessanlagen(out sList);
			for (int i = 0; i < sList.Length; i++)
			{
				if (sList[i].Anzeigename.ToUpper() == anzeigename.ToUpper())
				{
					return sList[i].Name;
				}
			}
			return "";
		}
	}

	/// <summary>
	/// Holds the proxies in an untyped ArrayList. Lookups cast every entry, so only DriverProxy
	/// objects may be added.
	/// </summary>
	public class DriverProxyList : ArrayList
	{
		/// <summary>
		/// Default progress callback for the overloads that take no callbacks; it shows nothing and
		/// returns true.
		/// </summary>
		public bool WartenfensterCallback(int aktion, string caption, string text, double prozent)
		{
			return true;
		}

		/// <summary>
		/// Default message callback for the same overloads; it shows nothing and returns 0.
		/// </summary>
		public int MeldungsfensterCallback(string caption, string text, int typ, int buttons, int helpCtx)
		{
			return 0;
		}

		/// <summary>
		/// Each subfolder of driverDir is a candidate driver whose DLL must carry the folder's
		/// name, compared without case. For example, folder Foo matches foo.DLL, and its data
		/// folder becomes dataDriverDir\Foo\. Other files are skipped. Returns true whenever it
		/// finishes, whether or not any driver loaded; exceptions from listing folders propagate.
		/// </summary>
		public bool LoadDrivers(string driverDir, string dataDriverDir, int programID, string interfaceName,
			WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback)
		{
			DirectoryInfo dir = new DirectoryInfo(driverDir);
			DirectoryInfo[] dirList;
			dirList = dir.GetDirectories();

			if (dirList.Length > 0)
			{
				foreach (DirectoryInfo dirtreiber in dirList)
				{
					FileInfo[] fileList;
					fileList = dirtreiber.GetFiles();

					var dllname = dirtreiber.Name + ".dll";
					if (fileList.Length > 0)
					{
						foreach (FileInfo file in fileList)
						{
							if (file.Name.ToUpper() == dllname.ToUpper())
							{
								string s = dataDriverDir + "\\" + dirtreiber.Name + "\\";

								LoadDriver(file.FullName, s, dirtreiber.Name, programID, interfaceName, 
									wartenfensterCallback, meldungsfensterCallback);
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Same as above, using the do-nothing default callbacks.
		/// </summary>
		public bool LoadDrivers(string driverDir, string dataDriverDir, int programID, string interfaceName)
		{
			return LoadDrivers(driverDir, dataDriverDir, programID, interfaceName,
				new WartenfensterCallback(WartenfensterCallback),
				new MeldungsfensterCallback(MeldungsfensterCallback));
		}

		/// <summary>
		/// Accepts the object only when it reports interface ID Messanlage with major interface
		/// version 16. If interfaceName is not empty, the object must also implement
		/// SELDANOR.Drivers.&lt;interfaceName&gt;. The data folder is created if missing before
		/// initialization. DLLInit1 hands out a number, KeyCoding turns it into a key, and DLLInit2
		/// must accept that key before the proxy is added. Any failed check returns false and adds
		/// nothing.
		/// </summary>
		public bool InsertDriver(object ibaseObject, string driverDir, string datadir, string driverName, int programID, string interfaceName,
			WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback)
		{
			DLL_SchnittstelleID schnittstelleID;
			int schnittstelleHauptversion;
			int schnittstelleUnterversion;
			int dllHauptversion;
			int dllUnterversion;
			DateTime dllVersionsdatum;

			((IVersion)ibaseObject).DLL_Version_Belrenex(out schnittstelleID,
				out schnittstelleHauptversion, out schnittstelleUnterversion,
				out dllHauptversion, out dllUnterversion,
				out dllVersionsdatum);

			if ((schnittstelleID == DLL_SchnittstelleID.Messanlage) && (schnittstelleHauptversion == 16) &&
				(schnittstelleUnterversion >= 0))
			{
				// An empty interfaceName switches the extra capability filter off.
				if ((interfaceName == "") || (DriversHelp.GetInterface(ibaseObject.GetType(),
					"SELDANOR.Drivers." + interfaceName) != null))
				{
					if (!Directory.Exists(datadir))
					{
						Directory.CreateDirectory(datadir);
					}

					DriverProxy driverProxy = new DriverProxy(driverName, ibaseObject,
						dllHauptversion, dllUnterversion, dllVersionsdatum);

					long cryptNo;
					if (!driverProxy.Initialisierung.DLLInit1(programID, out cryptNo))
					{
						return false;
					}

					long keyCode = DriversHelp.KeyCoding(cryptNo);

					if (driverProxy.Initialisierung.DLLInit2(driverDir, datadir, false,
						wartenfensterCallback, meldungsfensterCallback, keyCode))
					{
						Add(driverProxy);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Loads the assembly at path and creates every type implementing IVersion through its
		/// parameterless constructor, passing each instance to InsertDriver. A file that is not a
		/// loadable .NET image gives false; other errors from LoadFrom propagate.
		/// </summary>
		public bool LoadDriver(string path, string datadir, string driverName, int programID, string interfaceName,
			WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback)
		{

			string driverDir = Path.GetDirectoryName(path);
			AppDomain.CurrentDomain.AppendPrivatePath(driverDir);

			object ibaseObject = null;

			Assembly assembly;
			try
			{
				assembly = Assembly.LoadFrom(path);
			}
			catch (BadImageFormatException)
			{
				return false;
			}

			try
			{
				Type[] types;
				types = assembly.GetTypes();
				foreach (Type type in types)
				{
					// An exception while creating or inserting one type ends the whole scan with
					// false, so later types in the same assembly are not tried.
					try
					{
						if (DriversHelp.GetInterface(type, "SELDANOR.Drivers.IVersion") != null)
						{
							ibaseObject = Activator.CreateInstance(type);
							InsertDriver(ibaseObject, driverDir, datadir, driverName, programID, interfaceName,
								wartenfensterCallback, meldungsfensterCallback);
						}
				
					}
					catch
					{
						return false;
					}
				}
			}
			catch
			{
				// Reached when GetTypes itself throws, for example when some types of the assembly
				// cannot be loaded.
				return false;
			}

			// True means at least one IVersion type was instantiated; whether InsertDriver
			// accepted it is not part of this result.
			if (ibaseObject != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Overload with the do-nothing default callbacks.
		/// </summary>
		public bool LoadDriver(string path, string datadir, string drivername, int programid, string interfacename)
		{
			return LoadDriver(path, datadir, drivername, programid, interfacename,
				new WartenfensterCallback(WartenfensterCallback),
				new MeldungsfensterCallback(MeldungsfensterCallback));
		}

		/// <summary>
		/// Linear, case-insensitive search that returns the first proxy with that name, or null.
		/// When two proxies share a name, only the first is reachable here.
		/// </summary>
		private DriverProxy GetDriverProxy(string drivername)
		{
			for (int i = 0; i < Count; i++)
			{
				DriverProxy drvp = (DriverProxy)this[i];
				if (drvp.DriverName.ToUpper() == drivername.ToUpper())
				{
					return drvp;
				}
			}
			return null;
		}

		/// <summary>
		/// String indexer alongside ArrayList's integer indexer; a missing name yields null instead
		/// of an exception.
		/// </summary>
		public DriverProxy this[string s] => GetDriverProxy(s);
	}


	/// <summary>
	/// Names the station family and version to use, plus the access parameters for it. The family
	/// name is the key looked up in a DriverProxyList.
	/// </summary>
	public class MStationAccess
	{
		public string Messanlagenfamilie;
		public string Messanlagenversion;
		public DriverContainer AccessParameter;

		public MStationAccess()
		{
			SetDefaults();
		}

		/// <summary>
		/// Resets both names to empty and replaces the parameter container with a new, empty one.
		/// </summary>
		public void SetDefaults()
		{
			Messanlagenfamilie = "";
			Messanlagenversion = "";
			AccessParameter = new DriverContainer();
		}

		/// <summary>
		/// Overwrites the target's names and replaces the contents of its existing container with
		/// this object's entries. The target's container object is reused, so ma.AccessParameter
		/// must not be null.
		/// </summary>
		public void CopyTo(MStationAccess ma)
		{
			ma.Messanlagenfamilie = Messanlagenfamilie;
			ma.Messanlagenversion = Messanlagenversion;

			ma.AccessParameter.Clear();
			IDictionaryEnumerator e = AccessParameter.GetEnumerator();
			e.Reset();
			while (e.MoveNext())
			{
				DictionaryEntry de = (DictionaryEntry)e.Current;
				ma.AccessParameter[de.Key] = de.Value;
			}
		}

		/// <summary>
		/// Clears accessParameter, then adds one entry per element of the driver's init parameter
		/// structure. Each entry uses the element's default, or an empty string when the default is
		/// null. If no loaded driver matches Messanlagenfamilie, the container stays empty.
		/// </summary>
		public void DefaultAccessParameter(DriverProxyList driverProxyList,
			DriverContainer accessParameter)
		{
			accessParameter.Clear();

			DriverProxy dp = driverProxyList[Messanlagenfamilie];
			if (dp != null)
			{
				Parameterstruktur ps;
				dp.Verbindung.LeseInitparameterstruktur(out ps);

				for (int i = 0; i < ps.Elemente.Length; i++)
				{
					if (ps.Elemente[i].Default == null)
					{
						accessParameter[ps.Elemente[i].Name] = "";
					}
					else
					{
						accessParameter[ps.Elemente[i].Name] = ps.Elemente[i].Default;
					}
				}
			}
		}

		/// <summary>
		/// Updates only keys that already exist; new keys are ignored. Example: current {Port: 1}
		/// merged with {Port: 2, Baud: 9600} gives {Port: 2}.
		/// </summary>
		public void Merge(DriverContainer newAccessParameter)
		{
			IDictionaryEnumerator e;
			e = newAccessParameter.GetEnumerator();
			e.Reset();
			while (e.MoveNext())
			{
				DictionaryEntry de = (DictionaryEntry)e.Current;
				if (AccessParameter.ContainsKey(de.Key))
				{
					AccessParameter[de.Key] = de.Value;
				}
			}
		}

		/// <summary>
		/// Adds the driver default for each missing key and leaves existing values and extra keys
		/// untouched. Example: {Port: 2} with defaults {Port: 1, Baud: 9600} becomes {Port: 2,
		/// Baud: 9600}.
		/// </summary>
		public void AddDefaultValuesIfNotExistsVerify(DriverProxyList driverProxyList)
		{
			DriverContainer acc = new DriverContainer();
			DefaultAccessParameter(driverProxyList, acc);
			IDictionaryEnumerator e;
			e = acc.GetEnumerator();
			e.Reset();
			while (e.MoveNext())
			{
				DictionaryEntry de = (DictionaryEntry)e.Current;
				if (!AccessParameter.ContainsKey(de.Key))
				{
					AccessParameter[de.Key] = de.Value;
				}
			}
		}

		/// <summary>
		/// Looks only at the direct child with that name; when it is missing, the output is empty
		/// and the result is false.
		/// </summary>
		private bool ReadString(XmlElement xmlElem, string s, out string s1)
		{
			XmlElement xe = xmlElem[s];
			if (xe == null)
			{
				s1 = "";
				return false;
			}
			s1 = xe.InnerText;
			return true;
		}

		/// <summary>
		/// A missing family or version element resets that field to an empty string, because
		/// ReadString's result is ignored. The parameters are replaced only when an AccessParameter
		/// element exists; otherwise the current entries stay. Every child of that element must
		/// carry a Name attribute. Returns true whenever it completes.
		/// </summary>
		public bool LoadFromXml(XmlElement xmlElem)
		{
			ReadString(xmlElem, "MStationFamily", out Messanlagenfamilie);
			ReadString(xmlElem, "MStationVersion", out Messanlagenversion);

			XmlElement xmlAcc = xmlElem["AccessParameter"];
			if (xmlAcc != null)
			{
				string key;
				string val;

				AccessParameter.Clear();
				for (int i = 0; i < xmlAcc.ChildNodes.Count; i++)
				{
					var node = xmlAcc.ChildNodes.Item(i);
					key = node.Attributes["Name"].InnerText;
					val = node.InnerText;
					AccessParameter[key] = val;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the layout LoadFromXml reads back: family, version, then one Parameter element
		/// per entry, with the key as its Name attribute and the value's text as content. Values
		/// must be non-null because ToString is called on them. The caller opens and closes the
		/// enclosing element.
		/// </summary>
		public bool SaveToXml(XmlTextWriter xtw)
		{
			xtw.WriteElementString("MStationFamily", Messanlagenfamilie);
			xtw.WriteElementString("MStationVersion", Messanlagenversion);
			xtw.WriteStartElement("AccessParameter");
			IDictionaryEnumerator e = AccessParameter.GetEnumerator();
			e.Reset();
			while (e.MoveNext())
			{
				DictionaryEntry de = (DictionaryEntry)e.Current;

				xtw.WriteStartElement("Parameter");
				xtw.WriteAttributeString("Name", de.Key.ToString());
				xtw.WriteString(de.Value.ToString());
				xtw.WriteEndElement();
			}
			xtw.WriteEndElement();

			return true;
		}
	}
}
