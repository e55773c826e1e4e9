using System;
using System.Collections;
using System.Globalization;

namespace SELDANOR.Drivers
{
	/// <summary>
	/// Keyed parameter store on top of Hashtable. Every setter writes text, and every getter parses
	/// that text back, so the stored format is the contract between both sides. Integers are stored
	/// invariant, doubles and dates are stored in German format, and flags are stored as
	/// "TRUE"/"FALSE".
	/// </summary>
	public class DriverContainer : Hashtable
	{
		readonly CultureInfo _germanCulture;

		public DriverContainer()
		{
			// useUserOverride is false, so the machine's regional settings cannot change the
			// separators. The comma decimal mark and the "dd.MM.yyyy" layout stay fixed no matter
			// who runs the driver.
			_germanCulture = new CultureInfo("de-DE", false);
		}

		/// <summary>
		/// Runs the parameterless constructor first so the culture is set up before any entry is
		/// copied in.
		/// </summary>
		public DriverContainer(IDictionary d) : this()
		{  
			DeepCopy(d,this);
		}

		/// <summary>
		/// Clears dest and then adds every entry of source, so afterwards dest holds exactly the
		/// source entries. Keys and values are added as the same references, not cloned. If source
		/// and dest are the same object, Clear empties it before enumeration and the result is
		/// empty. Add throws if dest rejects a key it already has; that cannot happen after Clear
		/// unless the source yields the same key twice.
		/// </summary>
		public static void DeepCopy(IDictionary source, IDictionary dest)
		{
			// Must come before the loop: without it, old entries would survive and a key present
			// in both would make Add throw.
			dest.Clear();
			IDictionaryEnumerator myEnumerator = source.GetEnumerator();
			myEnumerator.Reset();
			while (myEnumerator.MoveNext())
			{
				DictionaryEntry de = (DictionaryEntry) myEnumerator.Current;
				dest.Add(de.Key,de.Value);
			}
		}

		/// <summary>
		/// Methode setzt einen Parameter. Der zu setztende Parameterwert wird als String erwartet.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetString(string name, string value)
		{  
			// The indexer overwrites an existing entry instead of throwing, so repeated sets are
			// allowed. A null value makes the entry read as missing in every getter.
			this[name] = value;
		}

		/// <summary>
		/// Methode setzt einen Parameter als Ganzzahl.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetInt32(string name, int value)
		{
			// Invariant culture keeps a negative number as "-5" with no group separators, which
			// Convert.ToInt32 in the getter reads back.
			this[name] = value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Methode setzt einen Parameter als Ganzzahl.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetInt64(string name, long value)
		{  
			this[name] = value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Methode setzt einen Parameter als Bool-Wert ("TRUE" bzw. "FALSE").
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetBoolean(string name, bool value)
		{  
			// Only the exact upper-case "TRUE" reads back as true; see ParamStrToBoolean.
			this[name] = value ? "TRUE" : "FALSE";
		}

		/// <summary>
		///Methode setzt einen Parameter als double..
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetDouble(string name, double value)
		{  
			// German culture writes 1.5 as "1,5". ParamStrToDouble reads it back with the same
			// culture.
			this[name] = value.ToString(_germanCulture);
		}

		/// <summary>
		/// Parameterwert als Auswahlindex setzen. Die Übergabe erfolgt als Parameterstruktur.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="value"></param>
		public bool SetEnumIdx(string name, Parameterstruktur parameterstruktur, int value)
		{   
			// The choice list comes from the parameter description. An unknown name stores nothing
			// and returns false.
			if (!parameterstruktur.SearchElement(name, out Strukturelement element)) return false;

			// Positions are 0-based in the ';'-separated list. For "Aus;Ein;Auto", index 2 stores
			// "Auto". An empty Elementnamen splits into a single empty entry, so only index 0 is
			// accepted.
			string[] elementnamenarray = element.Elementnamen.Split(';');
			
			// An out-of-range index leaves any existing entry unchanged and returns false.
			if (value < 0 || value >= elementnamenarray.Length) return false;
			
			// The choice name is stored, not the number, so the stored value stays valid if
			// callers use different index tables.
			this[name] = elementnamenarray[value];	

			return true;  
		}

		/// <summary>
		/// Parameterwert als Auswahlindex setzen. Die Übergabe erfolgt als Parameterstruktur.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="linearisation"></param>
		/// <param name="value"></param>
		public bool SetEnumIdx(string name, Parameterstruktur parameterstruktur, int[] linearisation, int value)
		{
			// linearisation maps list positions to external codes. The first position whose code
			// equals value is used. For { 10, 20, 30 } and value 20, position 1 is stored. A code
			// not in the table stores nothing and returns false.
			for (int i=0; i<linearisation.Length; i++)
				if (linearisation[i] == value)                       
					return SetEnumIdx(name, parameterstruktur, i);
			return false;
		}
      
		/// <summary>
		/// Für das Setzen von Datum+Uhrzeit:
		/// Achtung:
		/// Das Datum+Zeit im Container wird nicht in der globalen Zeitauflösung abgelegt sondern mit voller Millisekunden - Zeitauflösung.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetDateTime(string name, DateTime value)
		{  
			// Stores full millisecond precision regardless of the resolution declared for the
			// parameter.
			SetDateTime(name, value, Zeitaufloesung.Millisekunden);
		}

		/// <summary>
		/// Für das Setzen von Datum+Uhrzeit in der angegebenen Zeitauflösung.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="zeitaufloesung"></param>
		public void SetDateTime(string name, DateTime value, Zeitaufloesung zeitaufloesung)
		{ 
			// A resolution not listed here writes nothing, and an existing entry keeps its old
			// text. Coarser formats drop the finer parts; for example, Minuten turns 03.04.2024
			// 05:06:07 into "03.04.2024 05:06".
			switch (zeitaufloesung)
			{    
				// The comma before the fraction is written literally. It must match the ",fff"
				// patterns in ParamStrToDateTime.
				case Zeitaufloesung.Millisekunden  : this[name] = value.ToString("dd.MM.yyyy HH:mm:ss,fff", _germanCulture); break;

				case Zeitaufloesung.Hundertstelsekunden  : this[name] = value.ToString("dd.MM.yyyy HH:mm:ss,ff", _germanCulture); break;

				case Zeitaufloesung.Zehntelsekunden  : this[name] = value.ToString("dd.MM.yyyy HH:mm:ss,f", _germanCulture); break;
								
				case Zeitaufloesung.Sekunden : this[name] = value.ToString("dd.MM.yyyy HH:mm:ss", _germanCulture); break; 
				
				case Zeitaufloesung.Minuten : this[name] = value.ToString("dd.MM.yyyy HH:mm", _germanCulture); break; 
				
				case Zeitaufloesung.Stunden : this[name] = value.ToString("dd.MM.yyyy HH", _germanCulture); break; 
				
				case Zeitaufloesung.Tage : this[name] = value.ToString("dd.MM.yyyy", _germanCulture); break; 
				
				// Months and years carry no day. Reading back yields the first day of that month,
				// or 1 January for "yyyy".
				case Zeitaufloesung.Monate : this[name] = value.ToString("MM.yyyy", _germanCulture); break; 
				
				case Zeitaufloesung.Jahre : this[name] = value.ToString("yyyy", _germanCulture); break; 
			}
		}
	
	/// <summary>
	/// Für das Setzen von Uhrzeit:
	/// Achtung:
	/// Die Zeit im Container wird nicht in der globalen Zeitauflösung abgelegt sondern mit voller Millisekunden - Zeitauflösung.
	/// </summary>
	/// <param name="name"></param>
	/// <param name="value"></param>
	public void SetTime(string name, DateTime value)
		{  
			SetTime(name, value, Zeitaufloesung.Millisekunden);
		}

		/// <summary>
		/// Für das Setzen von Uhrzeit in der angegebenen Zeitauflösung.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="zeitaufloesung"></param>
		public void SetTime(string name, DateTime value, Zeitaufloesung zeitaufloesung)
		{ 
			// Time only; the date part of value is dropped. Resolutions coarser than an hour have
			// no time part and store an empty string.
			switch (zeitaufloesung)
			{ 
				case Zeitaufloesung.Millisekunden : this[name] = value.ToString("HH:mm:ss,fff", _germanCulture); break;

				case Zeitaufloesung.Hundertstelsekunden : this[name] = value.ToString("HH:mm:ss,ff", _germanCulture); break;

				case Zeitaufloesung.Zehntelsekunden : this[name] = value.ToString("HH:mm:ss,f", _germanCulture); break;
 
				case Zeitaufloesung.Sekunden : this[name] = value.ToString("HH:mm:ss", _germanCulture); break; 
				
				case Zeitaufloesung.Minuten : this[name] = value.ToString("HH:mm", _germanCulture); break; 
				
				case Zeitaufloesung.Stunden : this[name] = value.ToString("HH", _germanCulture); break; 
				
				case Zeitaufloesung.Jahre :
				case Zeitaufloesung.Monate : 
				// The empty string overwrites any previous value, so the key exists afterwards.
				case Zeitaufloesung.Tage : this[name] = ""; break; 
			}
		}

		/// <summary>
		/// Für das Setzen von Zeitspannen:
		/// Achtung:
		/// Die Zeitspanne im Container wird nicht in der globalen Zeitauflösung abgelegt sondern mit voller Millisekunden - Zeitauflösung.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetTimeSpan(string name, TimeSpan value)
		{  
			SetTimeSpan(name, value, Zeitaufloesung.Millisekunden);
		}

		/// <summary>
		/// Für das Setzen von Zeitspannen in der angegebenen Zeitauflösung.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="zeitaufloesung"></param>
		public void SetTimeSpan(string name, TimeSpan value, Zeitaufloesung zeitaufloesung)
		{        						
			// Carries hours, minutes, seconds and milliseconds on a dummy date only so DateTime
			// formatting can produce "HH:mm:ss,fff". Days are written separately as a prefix. A
			// negative TimeSpan has negative components, and the DateTime constructor throws for
			// those.
			DateTime dt = new DateTime(1, 1, 1, value.Hours, value.Minutes, value.Seconds, value.Milliseconds);            
			
			switch (zeitaufloesung)
			{        
				case Zeitaufloesung.Millisekunden : 
							// Layout is "ddd.HH:mm:ss,fff" with days padded to at least three
							// digits. For example, 2 days 3:04:05.6 becomes "002.03:04:05,600".
							// ParamStrToTimeSpan splits on the single '.' to read it back.
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH:mm:ss,fff", _germanCulture); 
							break;

				case Zeitaufloesung.Hundertstelsekunden : 
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH:mm:ss,ff", _germanCulture); 
							break;

				case Zeitaufloesung.Zehntelsekunden : 
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH:mm:ss,f", _germanCulture); 
							break;

				case Zeitaufloesung.Sekunden : 
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH:mm:ss", _germanCulture); 
							break; 
				
				case Zeitaufloesung.Minuten : 
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH:mm", _germanCulture); 
							break; 
				
				case Zeitaufloesung.Stunden : 
							this[name] = value.Days.ToString("000") + "." + dt.ToString("HH", _germanCulture); 
							break; 
				
				case Zeitaufloesung.Tage : 
							// Day resolution stores only the day count, with no '.', for example
							// "005". The reader accepts a string with no '.' as whole days.
							this[name] = value.Days.ToString("000"); 
							break; 
				
				case Zeitaufloesung.Jahre :
				case Zeitaufloesung.Monate : 
							// Months and years have no fixed length as a duration, so an empty
							// string is stored.
							this[name] = ""; 
							break; 
			} 
		}  

		/// <summary>
		/// Methode gibt die Bemerkung (Text im Container) zurück. Wird kein Parameter gefunden, dann wird false zurückgegeben.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetStringIfExists(string name, out string value)
		{
			// value is never null, even when false is returned.
			value = "";
			// Hashtable returns null for a missing key, so an entry stored as null is treated like
			// a missing one.
			if (this[name] == null) return false;
			value = this[name].ToString(); 
			return true;			
		}

		/// <summary>
		/// Methode gibt die Bemerkung (Text im Container) zurück. Wird kein Parameter gefunden, dann wird der Defaultwert zurückgegeben.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public string GetString(string name, string defaultvalue)
		{
			// An existing empty string is returned as is; only a missing entry falls back to
			// defaultvalue.
			if (GetStringIfExists(name, out string value)) return value;
			return defaultvalue;			
		}

		/// <summary>
		/// Methode gibt die Bemerkung  zurück. Ist der Parameter nicht im Container, dann wird der Defaultwert verwendet.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public string GetString(string name, Parameterstruktur parameterstruktur)
		{ 
			if (GetStringIfExists(name, out string Value)) return Value;           
			// The description lookup ignores case. A name unknown to both the container and the
			// description yields "" rather than null.
			if (!parameterstruktur.SearchElement(name, out Strukturelement Element)) return ""; 
			else return Element.Default;
		}

		/// <summary>
		/// Private Methode zum konvertieren der Parameterwerte von Ganzzahlen.
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private int ParamStrToInt32(string valueStr)
		{  
			// Convert.ToInt32 uses the current culture. It throws FormatException for non-numeric
			// text and OverflowException beyond the int range. Text written by SetInt64 can exceed
			// that range.
			return Convert.ToInt32(valueStr);
		}

		/// <summary>
		/// Methode gibt bei Ganzzahl - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetInt32IfExists(string name, out int value)
		{
			// Found but unparsable text throws here; it does not fall back to the default.
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			value = istVorhanden ? ParamStrToInt32(valueStr) : 0; 
			return istVorhanden;                                      
		}

		/// <summary>
		/// Methode ermittelt einen Ganzzahl - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public int GetInt32(string name, int defaultvalue)
		{     
			return GetInt32IfExists(name, out int value) ? value : defaultvalue;                
		}

		/// <summary>
		/// Methode gibt den ganzzahligten Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public int GetInt32(string name, Parameterstruktur parameterstruktur)
		{  
			if (GetInt32IfExists(name, out int value)) return value;                            

			// Only a name missing from both the container and the description gives 0.
			if (!parameterstruktur.SearchElement(name, out Strukturelement element)) return 0; 
			// The default text from the description is parsed the same way, so a non-numeric
			// Default throws.
			return ParamStrToInt32(element.Default);
		}

		/// <summary>
		/// Private Methode zum konvertieren der Parameterwerte von Ganzzahlen.
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private long ParamStrToInt64(string valueStr)
		{  
			// Convert.ToInt64 uses the current culture. It throws on text that is not an integer
			// or is outside the long range.
			return Convert.ToInt64(valueStr);
		}
		
		/// <summary>
		/// Methode gibt bei Ganzzahl - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetInt64IfExists(string name, out long value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			value = istVorhanden ? ParamStrToInt64(valueStr) : 0L;          
			return istVorhanden;                                                            
		}
		
		/// <summary>
		/// Methode ermittelt einen Ganzzahl - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public long GetInt64(string name, long defaultvalue)
		{  
			return GetInt64IfExists(name, out long value) ? value : defaultvalue;             
		}

		/// <summary>
		/// Methode gibt den ganzzahligten Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public long GetInt64(string name, Parameterstruktur parameterstruktur)
		{  
			if (GetInt64IfExists(name, out long value)) return value;                                

			// Falls back to the description default, or 0 if the name is not described at all.
			return parameterstruktur.SearchElement(name, out Strukturelement element) ? ParamStrToInt64(element.Default) : 0;
		}

		/// <summary>
		/// Private Funktion zum konvertieren eines vorhandenen Bool - Parameters
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private static bool ParamStrToBoolean(string valueStr)
		{  
			// Case-sensitive and exact. "true", "True", "1" or "" all read as false and do not
			// throw.
			return valueStr == "TRUE";
		}

		/// <summary>
		/// Methode gibt bei Bool - Parametern bzw. Auswahl  einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetBooleanIfExists(string name, out bool value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			// A found entry that is not "TRUE" yields false but still returns true (found).
			value = istVorhanden && ParamStrToBoolean(valueStr);            
			return istVorhanden;                                    
		}

		/// <summary>
		/// Methode ermittelt einen Bool - Parameter bzw. Auswahl.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="Default"></param>
		/// <returns></returns>
		public bool GetBoolean(string name, bool Default)
		{   
			return GetBooleanIfExists(name, out bool value) ? value : Default;               
		}

		/// <summary>
		/// Methode gibt den Boolwert des Parameters bzw. der Auswahl zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public bool GetBoolean(string name, Parameterstruktur parameterstruktur)
		{   
			if (GetBooleanIfExists(name, out bool value)) return value;               

			// Missing from both the container and the description yields false.
			return parameterstruktur.SearchElement(name, out Strukturelement element) && ParamStrToBoolean(element.Default);
		}

		/// <summary>
		/// Private Methode zum konvertieren von Double - Parametern
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private double ParamStrToDouble(string valueStr)
		{
			// Any '.' becomes ',' before German parsing, so both "1.5" and "1,5" read as 1.5.
			valueStr = valueStr.Replace(".", ",");  
			// Throws FormatException if the text is still not a German number after the
			// replacement.
			return Convert.ToDouble(valueStr, _germanCulture);           
		}

		/// <summary>
		/// Methode gibt bei double - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetDoubleIfExists(string name, out double value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			value = istVorhanden ? ParamStrToDouble(valueStr) : 0;            
			return istVorhanden;                                           
		}
		
		/// <summary>
		/// Methode ermittelt bzw. konvertiert einen Double - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public double GetDouble(string name, double defaultvalue)
		{                  
			return GetDoubleIfExists(name, out double value) ? value : defaultvalue;                 
		}

		/// <summary>
		/// Methode gibt den zugewiesenden Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public double GetDouble(string name, Parameterstruktur parameterstruktur)
		{     
			if (GetDoubleIfExists(name, out double value)) return value;             

			return parameterstruktur.SearchElement(name, out Strukturelement Element) ? ParamStrToDouble(Element.Default) : 0;
		}

		/// <summary>
		/// Private Methode zum konvertieren von Integer - Parametern mit "Auswahl".
		/// </summary>
		/// <param name="element"></param>
		/// <param name="valueStr"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private bool EnumValueStrToValue(Strukturelement element, string valueStr, out int value)
		{
			// -1 means not in the list.
			value = -1; 
			string[] enumStrings = element.Elementnamen.Split(';');
			
			for (int i=0; i < enumStrings.Length; i++)
			{
				// The match is exact and case-sensitive. The first equal name wins when the list
				// contains duplicates.
				if (enumStrings[i] != valueStr) continue;
				value = i;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Funktion prüft, ob ein Ganzzahl - Parameter bzw. Auswahl (value) vorhanden ist. Die Elemente für eine Auswahl müssen getrennt aufgelistet werden (["Element1;Element2"]).
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetEnumIdxIfExists(string name, Parameterstruktur parameterstruktur, out int value)
		{  
			value = -1;
			// Needs both a stored value and a described element. A stored name that is not in the
			// choice list gives false with value -1, so callers fall back to their default.
			if (!GetStringIfExists(name, out string valueStr)) return false;
			return parameterstruktur.SearchElement(name, out Strukturelement element) && EnumValueStrToValue(element, valueStr, out value);
		}

		/// <summary>
		/// Methode bestimmt einen Ganzzahl - Parameter oder "Auswahl".
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="Default"></param>
		/// <returns></returns>
		public int GetEnumIdx(string name, Parameterstruktur parameterstruktur, int Default)
		{  
			return GetEnumIdxIfExists(name, parameterstruktur, out int value) ? value : Default; 
		}

		/// <summary>
		/// Methode gibt den Wert des Parameters bzw. der Auswahl zurück. Ist der Parameter oder die Auswahl nicht vorhanden, dann wird der Defaultwert verwendet.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public int GetEnumIdx(string name, Parameterstruktur parameterstruktur)
		{          
			if (GetEnumIdxIfExists(name, parameterstruktur, out int value)) return value;                                              
			
			// An unknown parameter name yields -1.
			if (!parameterstruktur.SearchElement(name, out Strukturelement element)) return -1;
			
			// Used when the stored entry is missing or not in the list. A default that is not one
			// of the choices gives -1.
			return EnumValueStrToValue(element, element.Default, out value) ? value : -1;
		}

		/// <summary>
		/// Funktion prüft, ob ein Ganzzahl - Parameter bzw. Auswahl (value) vorhanden ist. Die Elemente für eine Auswahl müssen getrennt aufgelistet werden (["Element1;Element2"]).
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="linearisation"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetEnumIdxIfExists(string name, Parameterstruktur parameterstruktur, int[] linearisation, out int value)
		{
			if (!GetEnumIdxIfExists(name, parameterstruktur, out value)) return false;
			// Turns the list position into the external code. For { 10, 20, 30 } and a stored
			// "Ein" at position 1, the result is 20. linearisation needs at least as many entries
			// as the choice list, or this indexing throws IndexOutOfRangeException.
			value = linearisation[value];                                               
			return true;
		}

		/// <summary>
		/// Methode bestimmt einen Ganzzahl - Parameter oder "Auswahl".
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="linearisation"></param>
		/// <param name="Default"></param>
		/// <returns></returns>
		public int GetEnumIdx(string name, Parameterstruktur parameterstruktur, int[] linearisation, int Default)
		{          
			return GetEnumIdxIfExists(name, parameterstruktur, linearisation, out int value) ? value : Default;
		}
		
		/// <summary>
		/// Methode gibt den Parameterwert bzw. Defaultwert zurück. Von Integer bzw. enum konvertiert.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <param name="linearisation"></param>
		/// <returns></returns>
		public int GetEnumIdx(string name, Parameterstruktur parameterstruktur, int[] linearisation)
		{    
			if (GetEnumIdxIfExists(name, parameterstruktur, linearisation, out int value)) return value;
			if (!parameterstruktur.SearchElement(name, out Strukturelement element)) return -1;

			// This fallback maps the list position of the default choice to its external code.
			return EnumValueStrToValue(element, element.Default, out value) ? linearisation[value] : -1;
		}
	
		/// <summary>
		/// Private Methode zum konvertieren von Datum/Zeit/Datum+Zeit - Parametern.
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private DateTime ParamStrToDateTime(string valueStr)
		{  
			// The accepted layouts are exactly those SetDateTime writes, plus two-digit-year
			// variants. Each string must match one pattern in full, so "03.04.2024 05:06" matches
			// only "dd.MM.yyyy HH:mm".
			string[] e = new []
			{
				"dd.MM.yyyy HH:mm:ss,fff", "dd.MM.yy HH:mm:ss,fff",
				"dd.MM.yyyy HH:mm:ss,ff",  "dd.MM.yy HH:mm:ss,ff",
				"dd.MM.yyyy HH:mm:ss,f",   "dd.MM.yy HH:mm:ss,f",
				"dd.MM.yyyy HH:mm:ss",     "dd.MM.yy HH:mm:ss",
				"dd.MM.yyyy HH:mm",        "dd.MM.yy HH:mm",
				"dd.MM.yyyy HH",           "dd.MM.yy HH",
				"dd.MM.yyyy",              "dd.MM.yy",
				"MM.yyyy",                 "MM.yy",
				"yyyy",                    "yy"
			};
			// Two-digit years are expanded by the German calendar's century rule. Text that
			// matches no pattern throws FormatException, and so does an empty string, such as one
			// stored by SetTime.
			return DateTime.ParseExact(valueStr, e, _germanCulture, DateTimeStyles.None);
		}

		/// <summary>
		///Methode gibt bei Datum/Zeit/Datum+Zeit - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetDateTimeIfExists(string name, out DateTime value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			if (istVorhanden)
			{
				// Parse errors throw out of this method; there is no fallback to a default.
				value = ParamStrToDateTime(valueStr); 
				return istVorhanden;
			}
			// When the entry is missing, value is DateTime.MinValue.
			value = new DateTime();
			return istVorhanden;
		}
		
		/// <summary>
		/// Methode ermittelt bzw. konvertiert einen Datum/Zeit - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public DateTime GetDateTime(string name, DateTime defaultvalue)
		{                  
			return GetDateTimeIfExists(name, out DateTime value) ? value : defaultvalue;
		}
		
		/// <summary>
		/// Methode gibt den zugewiesenden Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public DateTime GetDateTime(string name, Parameterstruktur parameterstruktur)
		{     
			if (GetDateTimeIfExists(name, out DateTime value)) return value;

			// The description default must use one of the same layouts, or it throws.
			return parameterstruktur.SearchElement(name, out Strukturelement Element) ? ParamStrToDateTime(Element.Default) : new DateTime();
		}

		/// <summary>
		/// Private Methode zum konvertieren von Zeit - Parametern.
		/// </summary>
		/// <param name="valueStr"></param>
		/// <returns></returns>
		private DateTime ParamStrToTime(string valueStr)
		{  
			// Matches the SetTime formats. With only a time given and DateTimeStyles.None,
			// ParseExact fills in today's date, so only the time part is meaningful.
			string[] e = new[] { "HH:mm:ss,fff", "HH:mm:ss,ff", "HH:mm:ss,f", "HH:mm:ss", "HH:mm", "HH" };
			// Throws FormatException for text that matches none of the patterns, including the
			// empty string SetTime stores for day-based resolutions.
			return DateTime.ParseExact(valueStr, e, _germanCulture, DateTimeStyles.None);
		}

		/// <summary>
		///Methode gibt bei Zeit - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetTimeIfExists(string name, out DateTime value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			value = !istVorhanden ? new DateTime() : ParamStrToTime(valueStr); 
			return istVorhanden;
		}
		
		/// <summary>
		/// Methode ermittelt bzw. konvertiert einen Zeit - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public DateTime GetTime(string name, DateTime defaultvalue)
		{                  
			return GetTimeIfExists(name, out DateTime value) ? value : defaultvalue;
		}
		
		/// <summary>
		/// Methode gibt den zugewiesenden Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public DateTime GetTime(string name, Parameterstruktur parameterstruktur)
		{     
			if (GetTimeIfExists(name, out DateTime value)) return value;

			// A missing, undescribed parameter yields DateTime.MinValue; only its time part,
			// 00:00, is meaningful.
			return parameterstruktur.SearchElement(name, out Strukturelement Element) ? ParamStrToTime(Element.Default) : new DateTime();
		}

		/// <summary>
		/// Methode zum konvertieren von Zeitspannen - Parametern.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public TimeSpan ParamStrToTimeSpan(string s)
		{
			// Default result: anything that cannot be read comes back as zero rather than
			// throwing.
			TimeSpan timeSpan = new TimeSpan(0);
			string[] teile = s.Split('.');
			// More than one '.' is not a valid layout and yields zero.
			if (teile.Length <= 2)
			{
				try
				{
					// The day count comes first. Convert.ToInt32 throws on an empty or non-numeric
					// prefix, and the catch blocks below turn that into zero.
					int days = Convert.ToInt32(teile[0]);
					if (teile.Length > 1)
					{
						// The part after '.' is read as a time of day, so it cannot express 24
						// hours or more; days carry that.
						DateTime dt = ParamStrToTime(teile[1]);
						// For example, "002.03:04:05,600" gives 2 days 3:04:05.600.
						timeSpan = new TimeSpan(days, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
					}
					else
					{                        
						// Whole days only, as written for Tage resolution; "005" gives 5 days.
						timeSpan = new TimeSpan(days, 0, 0, 0, 0);
					}
				}
				catch (ArgumentException)
				{
				} 
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			// The caller cannot tell a stored zero from unreadable text; both give TimeSpan.Zero.
			return timeSpan;
		}
		
		/// <summary>
		///Methode gibt bei Zeitspannen - Parametern einen Wert zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool GetTimeSpanIfExists(string name, out TimeSpan value)
		{
			bool istVorhanden = GetStringIfExists(name, out string valueStr);
			// Unreadable text still reports found, with value zero.
			value = !istVorhanden ? new TimeSpan() : ParamStrToTimeSpan(valueStr); 
			return istVorhanden;
		}
		
		/// <summary>
		/// Methode ermittelt bzw. konvertiert einen Zeitspannen - Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		public TimeSpan GetTimeSpan(string name, TimeSpan defaultvalue)
		{                  
			return GetTimeSpanIfExists(name, out TimeSpan value) ? value : defaultvalue;
		}
		
		/// <summary>
		/// Methode gibt den zugewiesenden Wert des Parameters zurück.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="parameterstruktur"></param>
		/// <returns></returns>
		public TimeSpan GetTimeSpan(string name, Parameterstruktur parameterstruktur)
		{     
			if (GetTimeSpanIfExists(name, out TimeSpan value)) return value;

			// An undescribed name yields TimeSpan.Zero.
			return parameterstruktur.SearchElement(name, out Strukturelement Element) ? ParamStrToTimeSpan(Element.Default) : new TimeSpan();
		}        
	}
}
