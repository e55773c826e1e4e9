/*
 * Reads and writes the values of XML data files in two text forms. RiXmlTextWriter wraps one
 * XmlTextWriter: WriteStart opens the document and, by default, a Belrenex root. The caller then
 * nests elements with balanced WriteStartElement and WriteEndElement calls, and WriteEnd and Close
 * finish the output. The Schema date, time and double methods use sortable en-GB forms
 * (yyyy-MM-ddTHH:mm:ss, dot decimals, lower-case true and false); the others use de-DE forms
 * (dd.MM.yyyy, comma decimals, TRUE and FALSE). RiXmlReader reads named child elements of a node
 * chosen with SetXmlElement, falling back to defaults with logging, and its static XmlRead methods
 * parse the same forms back.
 */
using System;
using System.Xml;
using System.Globalization;
using NLog;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    /// <summary>
    /// Each typed method turns its value into text and forwards it to the one XmlTextWriter the
    /// caller passed in, so element and attribute placement follows that writer's rules.
    /// </summary>
    public class RiXmlTextWriter
    {
        private readonly XmlTextWriter _wr;
        /// <summary>
        /// When true, WriteStart and WriteEnd wrap the whole document in a &lt;Belrenex&gt; root;
        /// change it only before WriteStart so the pair stays balanced.
        /// </summary>
        private bool _mBelrenexStartNode = true;

        /// <summary>
        /// Both cultures are built with useUserOverride set to false, so the number and date forms
        /// follow the culture defaults and not the regional settings of the machine.
        /// </summary>
        private static readonly CultureInfo EnglishCulture =
            new CultureInfo("en-GB", false);
        private static readonly CultureInfo GermanCulture =
            new CultureInfo("de-DE", false);

        public bool BelrenexStartNode
        {
            get { return _mBelrenexStartNode; }
            set { _mBelrenexStartNode = value; }
        }

        public RiXmlTextWriter(XmlTextWriter wr)
        {
            _wr = wr;
        }

        /// <summary>
        /// Exposes the wrapped writer for output the typed helpers do not cover; anything written
        /// through it shares the same element nesting and must stay balanced with the calls made
        /// here.
        /// </summary>
        public XmlTextWriter GetXmlTextWriter()
        {
            return _wr;
        }

        /// <summary>
        /// Must be the first call: WriteStartDocument emits the XML declaration, which
        /// XmlTextWriter accepts only before any other content. The formatting set here applies to
        /// everything written afterwards, one tab per nesting level.
        /// </summary>
        public void WriteStart()
        {
            _wr.Indentation = 1;
            _wr.IndentChar = '\t';
            _wr.Formatting = Formatting.Indented;
            _wr.WriteStartDocument();
            if (_mBelrenexStartNode)
            {
                WriteStartElement("Belrenex");
                // Declares the xsi namespace prefix on the root so elements below it can use xsi
                // attributes.
                WriteAttributeSchemaString("xmlns:xsi",
                    "http://www.w3.org/2001/XMLSchema-instance");
            }
        }

        public void WriteEnd()
        {
            // Uses the same flag as WriteStart, so the root is closed only if it was opened.
            if (_mBelrenexStartNode)
                WriteEndElement();
            // WriteEndDocument also closes any elements that are still open before ending the
            // document.
            _wr.WriteEndDocument();
        }

        public void Close()
        {
            // Closing the XmlTextWriter flushes buffered output and closes the stream it was built
            // on, so no further writes are possible afterwards.
            _wr.Close();
        }

        /// <summary>
        /// Writes an Info block recording when, on which machine, under which account and by which
        /// program the file was made; CreationDate is the local time of the call in the sortable
        /// form without fractional seconds, and ProgramDate keeps only the date part.
        /// </summary>
        public void WriteGeneralInfo(String programName, String programVersion, DateTime programDateTime)
        {
            WriteStartElement("Info");

            WriteElementSchemaDateTime("CreationDate", DateTime.Now);
            WriteElementSchemaString("ProgramVersion", programVersion);
            WriteElementSchemaDate("ProgramDate", programDateTime);
            WriteElementSchemaString("ProgramName", programName);
            WriteElementSchemaString("ComputerName", Environment.MachineName);
            WriteElementSchemaString("UserName", Environment.UserName);

            WriteEndElement();
        }
        /// <summary>
        /// Raw pass-throughs: every start needs a matching WriteEndElement before its parent is
        /// closed, or the nesting of the whole file shifts.
        /// </summary>
        public void WriteStartElement(String localName)
        {
            _wr.WriteStartElement(localName);
        }

        public void WriteEndElement()
        {
            _wr.WriteEndElement();
        }

        /// <summary>
        /// Format D gives the hyphenated 8-4-4-4-12 form, which ReadSchemaGuid parses back with
        /// Guid.TryParse.
        /// </summary>
        public void WriteElementSchemaGuid(String s, Guid value)
        {
            _wr.WriteElementString(s, value.ToString("D", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The Schema and plain string variants write the same thing; XmlTextWriter escapes markup
        /// characters such as &lt; and &amp; in the value.
        /// </summary>
        public void WriteElementSchemaString(String s, String value)
        {
            _wr.WriteElementString(s, value);
        }

        public void WriteElementString(String s, String value)
        {
            _wr.WriteElementString(s, value);
        }

        /// <summary>
        /// Sortable form without fractional seconds or offset, so milliseconds and the DateTimeKind
        /// are lost; ReadSchemaDateTime parses exactly this pattern.
        /// </summary>
        public void WriteElementSchemaDateTime(String s, DateTime value)
        {
            WriteElementString(s, value.ToString("yyyy-MM-ddTHH:mm:ss", EnglishCulture));
        }

        /// <summary>
        /// German form keeps milliseconds after a comma; XmlReadDateTime is its exact counterpart.
        /// </summary>
        public void WriteElementDateTime(String s, DateTime value)
        {
            WriteElementString(s, value.ToString("dd.MM.yyyy HH:mm:ss,fff", GermanCulture));
        }

        /// <summary>
        /// Date only: the time of day is dropped.
        /// </summary>
        public void WriteElementSchemaDate(String s, DateTime value)
        {
            WriteElementString(s, value.ToString("yyyy-MM-dd", EnglishCulture));
        }

        public void WriteElementDate(String s, DateTime value)
        {
            WriteElementString(s, value.ToString("dd.MM.yyyy", GermanCulture));
        }

        /// <summary>
        /// Lower-case literals; the readers compare after ToUpper, so both this form and the
        /// upper-case one read back as the same bool.
        /// </summary>
        public void WriteElementSchemaBoolean(String s, Boolean value)
        {
            if (value == true)
                WriteElementString(s, "true");
            else
                WriteElementString(s, "false");
        }

        /// <summary>
        /// Upper-case literals, read back by the same case-insensitive comparison as the Schema
        /// form.
        /// </summary>
        public void WriteElementBoolean(String s, Boolean value)
        {
            if (value == true)
                WriteElementString(s, "TRUE");
            else
                WriteElementString(s, "FALSE");
        }

        /// <summary>
        /// An int widens to double without loss, so whole numbers print with no fraction, e.g. 42
        /// becomes "42"; the current culture is used here, not en-GB.
        /// </summary>
        public String ConvertElementSchemaInteger(double value)
        {
            return value.ToString();
        }

        public void WriteElementSchemaInteger(String s, int value)
        {
            WriteElementString(s, ConvertElementSchemaInteger(value));
        }

        /// <summary>
        /// Integers in both families use the current culture's default form.
        /// </summary>
        public void WriteElementInteger(String s, int value)
        {
            WriteElementString(s, value.ToString());
        }

        /// <summary>
        /// Both Int64 variants write the same text, which ReadSchemaInteger64 parses with
        /// Convert.ToInt64.
        /// </summary>
        public void WriteElementSchemaInt64(String s, Int64 value)
        {
            WriteElementString(s, value.ToString());
        }

        public void WriteElementInt64(String s, Int64 value)
        {
            WriteElementString(s, value.ToString());
        }

        /// <summary>
        /// en-GB gives a dot decimal separator and no grouping in the default form, e.g. 3.5
        /// becomes "3.5"; ConvertSchemaDouble on the reader side reverses it.
        /// </summary>
        public String ConvertElementSchemaDouble(double value)
        {
            return value.ToString(EnglishCulture);
        }

        public void WriteElementSchemaDouble(String s, double value)
        {
            WriteElementString(s, ConvertElementSchemaDouble(value));
        }

        /// <summary>
        /// de-DE gives a comma, e.g. 3.5 becomes "3,5"; this must be read back with XmlReadDouble,
        /// not with the Schema reader.
        /// </summary>
        public void WriteElementDouble(String s, double value)
        {
            WriteElementString(s, value.ToString(GermanCulture));
        }

        /// <summary>
        /// Writes the name at position index; index must lie inside enumStrings, or the array
        /// access throws IndexOutOfRangeException. The reader maps the name back to the same
        /// position.
        /// </summary>
        public void WriteElementSchemaEnum(String s, String[] enumStrings, int index)
        {
            WriteElementString(s, enumStrings[index]);
        }
        public void WriteElementEnum(String s, String[] enumStrings, int index)
        {
            WriteElementString(s, enumStrings[index]);
        }
        /// <summary>
        /// Attribute writes are valid only right after a start element and before any child element
        /// or text is written.
        /// </summary>
        public void WriteAttributeSchemaString(String s, String value)
        {
            _wr.WriteAttributeString(s, value);
        }

        public void WriteAttributeString(String s, String value)
        {
            _wr.WriteAttributeString(s, value);
        }

        /// <summary>
        /// Attribute date and number forms match their element counterparts, so the same static
        /// parsers read both.
        /// </summary>
        public void WriteAttributeSchemaDateTime(String s, DateTime value)
        {
            WriteAttributeString(s, value.ToString("yyyy-MM-ddTHH:mm:ss", EnglishCulture));
        }

        public void WriteAttributeDateTime(String s, DateTime value)
        {
            WriteAttributeString(s, value.ToString("dd.MM.yyyy HH:mm:ss,fff", GermanCulture));
        }

        public void WriteAttributeSchemaDouble(String s, double value)
        {
            WriteAttributeString(s, value.ToString(EnglishCulture));
        }

        public void WriteAttributeDouble(String s, double value)
        {
            WriteAttributeString(s, value.ToString(GermanCulture));
        }

        public void WriteAttributeSchemaInteger(String s, int value)
        {
            WriteAttributeString(s, value.ToString());
        }

        public void WriteAttributeInteger(String s, int value)
        {
            WriteAttributeString(s, value.ToString());
        }

        public void WriteAttributeSchemaInt64(String s, Int64 value)
        {
            WriteAttributeString(s, value.ToString());
        }

        public void WriteAttributeInt64(String s, Int64 value)
        {
            WriteAttributeString(s, value.ToString());
        }

        /// <summary>
        /// Writes escaped text content into the element that is currently open, with no element of
        /// its own.
        /// </summary>
        public void WriteSchemaString(String value)
        {
            _wr.WriteString(value);
        }

        public void WriteString(String value)
        {
            _wr.WriteString(value);
        }

        public void WriteSchemaDateTime(DateTime value)
        {
            WriteString(value.ToString("yyyy-MM-ddTHH:mm:ss", EnglishCulture));
        }

        public void WriteDateTime(DateTime value)
        {
            WriteString(value.ToString("dd.MM.yyyy HH:mm:ss,fff", GermanCulture));
        }

        public void WriteSchemaDate(DateTime value)
        {
            WriteString(value.ToString("yyyy-MM-dd", EnglishCulture));
        }

        public void WriteDate(DateTime value)
        {
            WriteString(value.ToString("dd.MM.yyyy", GermanCulture));
        }

        /// <summary>
        /// Time of day only, without fractional seconds; XmlReadSchemaTime parses it back onto the
        /// current date.
        /// </summary>
        public void WriteSchemaTime(DateTime value)
        {
            WriteString(value.ToString("HH:mm:ss", EnglishCulture));
        }

        public void WriteTime(DateTime value)
        {
            WriteString(value.ToString("HH:mm:ss,fff", GermanCulture));
        }

        /// <summary>
        /// Builds the duration from its components with milliseconds padded to three digits, e.g. 1
        /// day 2 h 3 min 4.005 s gives "P1DT2H3M4.005S", which XmlReadSchemaTimeSpan parses back.
        /// </summary>
        public void WriteSchemaTimeSpan(TimeSpan value)
        {
            WriteString("P" + value.Days.ToString() + "DT" + value.Hours.ToString() + "H" +
                value.Minutes.ToString() + "M" + value.Seconds.ToString() + "." +
                value.Milliseconds.ToString("000") + "S");
        }

        /// <summary>
        /// A DateTime on day one serves only to format hours to milliseconds; days are padded to
        /// three digits, e.g. 1 day 02:03:04.005 gives "001.02:03:04,005". A negative span has
        /// negative components, which the DateTime constructor rejects with
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void WriteTimeSpan(TimeSpan value)
        {
            DateTime dt = new DateTime(1, 1, 1,
                value.Hours, value.Minutes, value.Seconds, value.Milliseconds);
            WriteString(value.Days.ToString("000") + "." + dt.ToString("HH:mm:ss,fff", GermanCulture));
        }

        public void WriteSchemaBoolean(Boolean value)
        {
            if (value == true)
                WriteString("true");
            else
                WriteString("false");
        }

        public void WriteBoolean(Boolean value)
        {
            if (value == true)
                WriteString("TRUE");
            else
                WriteString("FALSE");
        }

        public void WriteSchemaInteger(int value)
        {
            WriteString(value.ToString());
        }

        public void WriteInteger(int value)
        {
            WriteString(value.ToString());
        }

        public void WriteSchemaDouble(double value)
        {
            WriteString(value.ToString(EnglishCulture));
        }

        public void WriteDouble(double value)
        {
            WriteString(value.ToString(GermanCulture));
        }

        /// <summary>
        /// Same indexing rule as WriteElementSchemaEnum, but written as text of the open element.
        /// </summary>
        public void WriteSchemaEnum(String[] enumStrings, int index)
        {
            WriteString(enumStrings[index]);
        }
        public void WriteEnum(String[] enumStrings, int index)
        {
            WriteString(enumStrings[index]);
        }
    }

    /// <summary>
    /// Holds one current node; every instance Read method looks up a direct child of it, so
    /// SetXmlElement must be called first and called again to step into a nested block, as
    /// VertTunnelDataService.Load does for Lannolix.
    /// </summary>
    public class RiXmlReader
    {
        private XmlNode _xmlNd;
        private readonly Logger _logger = LogManager.GetLogger(nameof(RiXmlReader));
        private static readonly CultureInfo EnglishCulture = new CultureInfo("en-GB", false);
        private static readonly CultureInfo GermanCulture = new CultureInfo("de-DE", false);

        public RiXmlReader()
        {
        }

        public void SetXmlElement(XmlNode xmlNd)
        {
            this._xmlNd = xmlNd;
        }

        /// <summary>
        /// return an "Str" in <xmlNode/>.
        /// </summary>
        public String ReadString(String nameXmlNode, String defaultValue = "", Boolean optional = false)
        {
            // The indexer returns the first direct child element with this name, or null; an
            // element that is present but empty yields "" and not the default.
            XmlElement xmlEl = _xmlNd[nameXmlNode];
            if (xmlEl == null)
            {
                // optional only silences the debug log; the default is returned either way.
                if (!optional)
                {
                    _logger.Debug("<" + nameXmlNode + "> missing in XML. Using default value: " + defaultValue);
                }
                return defaultValue;
            }
            return xmlEl.InnerText;
        }

        public String ReadSchemaString(String nameXmlNode, String defaultValue = "", Boolean optional = false)
        {
            return ReadString(nameXmlNode, defaultValue, optional);
        }

        /// <summary>
        /// A missing or empty element gives default(DateTime); any other text must match the
        /// sortable pattern exactly, or ParseExact throws FormatException to the caller.
        /// </summary>
        public DateTime ReadSchemaDateTime(String s)
        {
            String str = ReadString(s);
            if (String.IsNullOrEmpty(str))
                return new DateTime();
            return DateTime.ParseExact(str, "yyyy-MM-ddTHH:mm:ss", EnglishCulture);
        }

        public Guid ReadSchemaGuid(string s, bool logError = true)
        {
            // A missing element gives this text as the default, which parses to Guid.Empty without
            // a warning; only an empty or unparseable element is logged.
            var emptyId = Guid.Empty.ToString("D", CultureInfo.InvariantCulture);
            String str = ReadString(s, emptyId);
            if (!String.IsNullOrEmpty(str))
            {
                if (Guid.TryParse(str, out var id))
                {
                    return id;
                }
                if (logError)
                    _logger.Warn($"<{s}>: Parse GUID '{str}' failed. Setting default value: {emptyId}");
            }
            else
            {
                if (logError)
                    _logger.Warn($"<{s}> is empty. Setting default value: {emptyId}");
            }
            return Guid.Empty;
        }

        public Boolean ReadSchemaBoolean(String nameXmlNode, Boolean defaultValue = false, Boolean optional = false)
        {
            // The default travels through ReadString as "True" or "False", which the final ToUpper
            // comparison maps back to the same bool.
            String str = ReadString(nameXmlNode, defaultValue.ToString(), optional);

            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Debug($"<{nameXmlNode}> is null or empty. Using default value: {defaultValue}");
                return defaultValue;
            }

            // 1 and 0 are accepted too; any other text except a case-insensitive "true" reads as
            // false, e.g. "yes" gives false.
            if (str == "1")
                return true;
            if (str == "0")
                return false;

            return (str.ToUpper() == "TRUE");
        }
        /// <summary>
        /// Lets a caller tell a missing element apart from one that holds the default value, which
        /// the Read methods cannot.
        /// </summary>
        public bool HasXmlTag(string nameXmlNode)
        {
            return _xmlNd[nameXmlNode] != null;
        }

        /// <summary>
        /// Unlike ReadSchemaBoolean this has no 1 or 0 shortcut, so "1" reads as false.
        /// </summary>
        public Boolean ReadBoolean(String nameXmlNode, Boolean defaultValue = false, Boolean optional = false)
        {
            String str = ReadString(nameXmlNode, defaultValue.ToString(), optional);

            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Debug($"<{nameXmlNode}> is null or empty. Using default value: {defaultValue}");
                return defaultValue;
            }

            return (str.ToUpper() == "TRUE");
        }

        /// <summary>
        /// Convert.ToInt32 parses with the current culture and throws FormatException or
        /// OverflowException on bad text, which the Read methods pass on to their callers.
        /// </summary>
        public int ConvertSchemaInteger(string s)
        {
            return Convert.ToInt32(s);
        }

        public int ReadSchemaInteger(String nameXmlNode, int defaultValue = 0, bool optional = false)
        {
            // The default round-trips through its text form, so a missing element still returns
            // defaultValue.
            String str = ReadString(nameXmlNode, defaultValue.ToString(), optional);
            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Debug($"<{nameXmlNode}> is null or empty. Using default value: {defaultValue}");
                return defaultValue;
            }

            return ConvertSchemaInteger(str);
        }

        public long ConvertSchemaInteger64(string s)
        {
            return Convert.ToInt64(s);
        }

        /// <summary>
        /// The default is an int widened to long; parsing is done by Convert.ToInt64 and throws on
        /// text that is not a number.
        /// </summary>
        public long ReadSchemaInteger64(String nameXmlNode, int defaultValue = 0, Boolean optional = false)
        {
            String str = ReadString(nameXmlNode, defaultValue.ToString());
            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Debug($"<{nameXmlNode}> is null or empty. Using default value: {defaultValue}");
                return defaultValue;
            }

            return ConvertSchemaInteger64(str);
        }

        /// <summary>
        /// Same result as ReadSchemaInteger; both parse with Convert.ToInt32.
        /// </summary>
        public int ReadInteger(String nameXmlNode, int defaultValue = 0, Boolean optional = false)
        {
            String str = ReadString(nameXmlNode, defaultValue.ToString(), optional);
            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Debug($"<{nameXmlNode}> is null or empty. Using default value: {defaultValue}");

                return defaultValue;
            }

            return Convert.ToInt32(str);
        }

        /// <summary>
        /// en-GB treats the comma as a group separator, so "3.5" gives 3.5 but the German text
        /// "3,5" gives 35.
        /// </summary>
        public double ConvertSchemaDouble(String s)
        {
            return Convert.ToDouble(s, EnglishCulture);
        }

        /// <summary>
        /// No caller-supplied default: a missing or empty element gives 0 and is logged as an error
        /// unless optional.
        /// </summary>
        public double ReadSchemaDouble(String s, Boolean optional)
        {
            String str = ReadString(s, String.Empty, optional);
            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Error("ReadSchemaDouble FAILED: " + s);
                return 0;
            }

            return ConvertSchemaDouble(str);
        }

        /// <summary>
        /// Missing, empty and unknown names all give index 0, so the first entry of enumStrings
        /// also serves as the fallback.
        /// </summary>
        public int ReadSchemaEnum(String s, String[] enumStrings, Boolean optional)
        {
            String str = ReadString(s, String.Empty, optional);
            if (String.IsNullOrEmpty(str))
            {
                if (!optional)
                    _logger.Error("ReadSchemaEnum FAILED: " + s);
                return 0;
            }
            return XmlReadEnum(str, enumStrings);
        }

        /// <summary>
        /// The static parsers take raw text, do no default handling and throw on any text that does
        /// not match.
        /// </summary>
        public static DateTime XmlReadSchemaDateTime(String s)
        {
            return DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm:ss", EnglishCulture);
        }

        public static DateTime XmlReadDateTime(String s)
        {
            return DateTime.ParseExact(s, "dd.MM.yyyy HH:mm:ss,fff", GermanCulture);
        }

        public static DateTime XmlReadSchemaTime(String s)
        {
            // With no date in the pattern, the parsed value carries the current date.
            return DateTime.ParseExact(s, "HH:mm:ss", EnglishCulture);
        }

        public static DateTime XmlReadTime(String s)
        {
            return DateTime.ParseExact(s, "HH:mm:ss,fff", GermanCulture);
        }

        /// <summary>
        /// Expects the layout WriteSchemaTimeSpan writes, day field first; s must not be empty
        /// since s[0] is read. Trace for "P1DT2H3M4.005S": D at 2 gives days "1" and the start
        /// moves two past D to step over T; H at 5 gives "2"; M at 7 gives "3"; S at 13 gives
        /// "4.005".
        /// </summary>
        public static TimeSpan XmlReadSchemaTimeSpan(String s)
        {
            // Text that does not start with P yields a zero span and not an error.
            if (s[0] != 'P')
            {
                return new TimeSpan(0);
            }
            int fieldStart;
            int start = 0;
            int days = 0, hours = 0, minutes = 0, seconds = 0, milliseconds = 0;

            fieldStart = start + 1;

            // IndexOf finds the first occurrence anywhere in s; in the written layout each of D,
            // H, M and S appears once and in this order.
            start = s.IndexOf("D");
            if (start >= 0)
            {
                days = Convert.ToInt32(s.Substring(fieldStart, start - fieldStart));
                fieldStart = start + 1 + 1;
            }

            start = s.IndexOf("H");
            if (start >= 0)
            {
                hours = Convert.ToInt32(s.Substring(fieldStart, start - fieldStart));
                fieldStart = start + 1;
            }

            start = s.IndexOf("M");
            if (start >= 0)
            {
                minutes = Convert.ToInt32(s.Substring(fieldStart, start - fieldStart));
                fieldStart = start + 1;
            }

            start = s.IndexOf("S");
            if (start >= 0)
            {
                // The seconds field is read as a dot-decimal number and rounded to whole
                // milliseconds, then split, e.g. 4.005 gives 4005, which is 4 s and 5 ms.
                int totalMilliseconds = Convert.ToInt32(System.Math.Round(Convert.ToDouble(s.Substring(fieldStart, start - fieldStart), EnglishCulture) * 1000));
                seconds = totalMilliseconds / 1000;
                milliseconds = totalMilliseconds - seconds * 1000;
                fieldStart = start + 1;
            }

            return new TimeSpan(days, hours, minutes, seconds, milliseconds);
        }

        /// <summary>
        /// Splits "ddd.HH:mm:ss,fff" at the dot; the time part uses a comma, so it is not split
        /// again. A lone number is read as whole days, while more than two parts or any parse error
        /// leave the zero span.
        /// </summary>
        public static TimeSpan XmlReadTimeSpan(String s)
        {
            TimeSpan ts = new TimeSpan(0);
            String[] ssp = s.Split('.');
            if (ssp.Length <= 2)
            {
                try
                {
                    int days = Convert.ToInt32(ssp[0]);
                    if (ssp.Length > 1)
                    {
                        DateTime dt = XmlReadTime(ssp[1]);
                        ts = new TimeSpan(days, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                    }
                    else
                    {
                        ts = new TimeSpan(days, 0, 0, 0, 0);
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
            return ts;
        }

        /// <summary>
        /// Only a case-insensitive "true" gives true; "1" and any other text give false, and a null
        /// s throws.
        /// </summary>
        public static Boolean XmlReadSchemaBoolean(String s)
        {
            return (s.ToUpper() == "TRUE");
        }

        public static Boolean XmlReadBoolean(String s)
        {
            return (s.ToUpper() == "TRUE");
        }

        public static int XmlReadSchemaInteger(String s)
        {
            return Convert.ToInt32(s);
        }

        public static int XmlReadInteger(String s)
        {
            return Convert.ToInt32(s);
        }

        public static double XmlReadSchemaDouble(String s)
        {
            return Convert.ToDouble(s, EnglishCulture);
        }

        public static double XmlReadDouble(String s)
        {
            return Convert.ToDouble(s, GermanCulture);
        }

        /// <summary>
        /// Linear, case-sensitive search for the first exact match, e.g. "B" in {"A","B"} gives 1
        /// while "b" gives 0; no match, or an empty array, gives 0.
        /// </summary>
        public static int XmlReadSchemaEnum(String s, String[] enumStrings)
        {
            int i = 0;
            bool found = false;

            while ((!found) && (i < enumStrings.Length))
            {
                found = (enumStrings[i] == s);

                if (!found)
                    ++i;
            }

            if (found)
                return i;

            return 0;
        }

        /// <summary>
        /// Same search and fallback as XmlReadSchemaEnum.
        /// </summary>
        public static int XmlReadEnum(String s, String[] enumStrings)
        {
            int i = 0;
            bool found = false;

            while ((!found) && (i < enumStrings.Length))
            {
                found = (enumStrings[i] == s);

                if (!found)
                    ++i;
            }

            if (found)
                return i;

            return 0;
        }
    }
}
