/*
 * Extension helpers grouped by concern: exception text, moving between XmlNode and XElement, XSLT,
 * enum values, lenient parsing of loosely typed values such as database fields, date formatting,
 * DBNull mapping, string utilities, XElement lookups and JSON through one shared
 * JavaScriptSerializer. The parsing family is the core. IsNull treats null and DBNull alike, each
 * ToXxx parses the value's ToString text, and ChangeType dispatches on the target type to those
 * parsers. For non-nullable targets ChangeType substitutes zero, false or MinValue. The ToDbValue
 * overloads go the other way, mapping null, empty strings, unset nullables and DateTime.MinValue
 * to DBNull.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Lannera.Afx.Mvc;

namespace Lannera.Afx.ComponentModel
{
    public static class Extensions
    {
        #region Exception Handling

        /// <summary>
        /// Walks the InnerException chain from the outer exception inward, appending each level's
        /// ToString on its own line. A null argument yields an empty string.
        /// </summary>
        public static string ToStringComplete(this Exception e)
        {
            var sb = new StringBuilder();
            while (e != null)
            {
                sb.AppendLine(e.ToString());
                e = e.InnerException;
            }
            return sb.ToString();
        }

        #endregion

        #region Xml Extensions

        /// <summary>
        /// Copies the node into a fresh XDocument through its writer. A null node leaves the
        /// document without a root, so the result is null.
        /// </summary>
        public static XElement GetXElement(this XmlNode node)
        {
            var doc = new XDocument();
            if (node != null)
            {
                using (var writer = doc.CreateWriter())
                {
                    node.WriteTo(writer);
                }
            }
            return doc.Root;                
        }

        /// <summary>
        /// Returns the whole XmlDocument rather than a node inside it. A null element gives an
        /// empty document with no DocumentElement.
        /// </summary>
        public static XmlNode GetXmlNode(this XElement element)
        {
            var doc = new XmlDocument();
            if (element != null)
            {
                using (var reader = element.CreateReader())
                {
                    doc.Load(reader);
                }
            }
            return doc;
        }

        /// <summary>
        /// The XML text is parsed before the guarded transform, so malformed XML throws here
        /// instead of producing an empty document.
        /// </summary>
        public static XDocument Transform(this string xml, string xsl)
        {
            return Transform(XElement.Parse(xml), xsl);
        }

        /// <summary>
        /// The stylesheet arrives as XSLT text and is compiled on every call, and its output is
        /// written into a new XDocument.
        /// </summary>
        public static XDocument Transform(this XElement xml, string xsl)
        {
            var doc = new XDocument();
            try
            {

                using (var xr = XmlReader.Create(new StringReader(xsl)))
                {
                    var xt = new XslCompiledTransform();
                    xt.Load(xr);
                    using (var xw = doc.CreateWriter())
                    {
                        xt.Transform(xml.CreateReader(), xw);
                    }
                }
            }
            catch
            {
            }
            // Any failure while loading or running the stylesheet is discarded, so the caller gets
            // an empty or partly written document instead of an exception.
            return doc;
        }

        #endregion

        #region Enum Extensions

        /// <summary>
        /// Uses the runtime type of the given value, so any member of the enum works as the
        /// argument.
        /// </summary>
        public static IEnumerable GetValues(this Enum enumType)
        {
            return GetValues(enumType.GetType());
        }

        public static IEnumerable GetValues(this Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            // IsLiteral keeps the enum's constant members and drops the instance field that holds
            // the underlying value. GetValue ignores its argument for static fields, and the boxed
            // values are materialized into a list.
            return (from field in enumType.GetFields() where field.IsLiteral select field.GetValue(enumType)).ToList();
        }

        #endregion

        #region Parse Tokens

        /// <summary>
        /// Treats a null reference and DBNull.Value the same, so database field values and ordinary
        /// objects go through the same converters.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            return Convert.IsDBNull(obj) || obj == null;
        }

        public static byte? ToByte(this object obj)
        {
            byte value;
            // Zero counts as missing, so "0", null and "abc" all give null while "7" gives 7.
            // Parsing uses the current culture on the value's ToString text.
            return IsNull(obj) || !byte.TryParse(obj.ToString(), out value) || value == 0 ? null : new byte?(value);
        }

        public static byte[] ToByteArray(this object obj)
        {
            // Only an actual byte array passes. Any other type yields null through the as cast.
            return !IsNull(obj) ? obj as byte[] : null;
        }

        public static short? ToInt16(this object obj)
        {
            short value;
            // Text outside the type's range, such as "70000" for short, fails TryParse and also
            // yields null.
            return IsNull(obj) || !short.TryParse(obj.ToString(), out value) || value == 0 ? null : new short?(value);
        }

        public static int? ToInt32(this object obj)
        {
            int value;
            return IsNull(obj) || !int.TryParse(obj.ToString(), out value) || value == 0 ? null : new int?(value);
        }

        public static long? ToInt64(this object obj)
        {
            long value;
            return IsNull(obj) || !long.TryParse(obj.ToString(), out value) || value == 0 ? null : new long?(value);
        }

        public static decimal? ToDecimal(this object obj)
        {
            decimal value;
            // "0.00" parses to zero and so becomes null too. Decimal separators follow the current
            // culture.
            return IsNull(obj) || !decimal.TryParse(obj.ToString(), out value) || value  == 0 ? null : new decimal?(value);
        }

        public static double? ToDouble(this object obj)
        {
            double value;
            return IsNull(obj) || !double.TryParse(obj.ToString(), out value) || value == 0 ? null : new double?(value);
        }

        public static float? ToFloat(this object obj)
        {
            float value;
            return IsNull(obj) || !float.TryParse(obj.ToString(), out value) || value == 0 ? null : new float?(value);
        }

        /// <summary>
        /// Missing values are false and boxed booleans are returned directly. Text "True" or
        /// "false" is parsed ignoring case, and otherwise integer text above zero is true: "1" is
        /// true, while "0", "-1" and "yes" are false.
        /// </summary>
        public static bool ToBoolean(this object obj)
        {
            if (IsNull(obj))
            {
                return false;
            }
            if (obj.GetType() == typeof(bool))
            {
                return (bool)obj;
            }
            if (obj.GetType() == typeof(bool?))
            {
                return ((bool?)obj).Value;
            }
            var s = obj.ToString();
            bool b;
            if (bool.TryParse(s, out b))
            {
                return b;
            }
            int i;
            return int.TryParse(s, out i) && i > 0;
        }

        public static DateTime? ToDateTime(this object obj)
        {
            DateTime date;
            // DateTime.MinValue is treated as missing, the same marker ToDbValue(DateTime) writes
            // as DBNull.
            if (!IsNull(obj) && DateTime.TryParse(obj.ToString(), out date) && date != DateTime.MinValue)
            {
                return date;
            }
            return null;
        }

        #endregion

        #region Date Formats

        /// <summary>
        /// The value's text is parsed with the current culture before being formatted as
        /// day-month-year with hyphens. A DateTime therefore makes a ToString round trip, and
        /// missing or unparsable input gives an empty string.
        /// </summary>
        public static string ToDDMMYYYY(this object dateObj)
        {
            DateTime date;
            if (!IsNull(dateObj) && DateTime.TryParse(dateObj.ToString(), out date))
            {
                return date.ToString("dd-MM-yyyy");
            }
            return string.Empty;
        }

        public static string ToYYYYMMDD(this object dateObj)
        {
            DateTime date;
            if (!IsNull(dateObj) && DateTime.TryParse(dateObj.ToString(), out date))
            {
                return date.ToString("yyyy-MM-dd");
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only the time of day, on a 24-hour clock, with no seconds.
        /// </summary>
        public static string ToHHMM(this object dateObj)
        {
            DateTime date;
            if (!IsNull(dateObj) && DateTime.TryParse(dateObj.ToString(), out date))
            {
                return date.ToString("HH:mm");
            }
            return string.Empty;
        }

        public static string ToHHMMSS(this object dateObj)
        {
            DateTime date;
            if (!IsNull(dateObj) && DateTime.TryParse(dateObj.ToString(), out date))
            {
                return date.ToString("HH:mm:ss");
            }
            return string.Empty;
        }

        #endregion

        #region Convert Object Null -> Default

        /// <summary>
        /// Turns DBNull.Value into null and leaves every other value untouched.
        /// </summary>
        public static object ToClr(this object obj)
        {
            return IsNull(obj) ? null : obj;
        }

        public static string ToStringSafe(this object obj)
        {
            return IsNull(obj) ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Only a null reference becomes DBNull. A string argument typed as string binds to the
        /// string overload instead, which also maps empty text.
        /// </summary>
        public static object ToDbValue(this object obj)
        {
            return obj ?? DBNull.Value;
        }

        /// <summary>
        /// An unset nullable becomes DBNull, otherwise the underlying value is boxed.
        /// </summary>
        public static object ToDbValue<T>(this T? obj)
            where T : struct
        {
            return obj.HasValue ? obj.Value : (object)DBNull.Value;
        }

        public static object ToDbValue(this DateTime obj)
        {
            // MinValue serves as the "no date" marker and is stored as DBNull.
            return obj == DateTime.MinValue ? DBNull.Value : (object)obj; 
        }

        /// <summary>
        /// A null array, or an index at or past the end, gives null instead of throwing.
        /// </summary>
        public static object Value(this object[] values, int index)
        {
            if (values != null && values.Length > index)
            {
                return values[index];
            }
            return null;
        }

        #endregion

        #region Change object type

        /// <summary>
        /// Enum targets are parsed from the value's text. Non-nullable numeric targets get zero and
        /// DateTime gets MinValue when the parser returns null, while nullable targets keep null.
        /// For example, "0" or "abc" converted to int gives 0, and to int? gives null.
        /// </summary>
        public static object ChangeType(this object obj, Type type)
        {
            if (type.IsSubclassOf(typeof(Enum)))
            {
                return ToEnum(ToStringSafe(obj), type);
            }
            if (type == typeof(bool))
            {
                return ToBoolean(obj);
            }
            if (type == typeof(DateTime?))
            {
                return ToDateTime(obj);
            }
            if (type == typeof(DateTime))
            {
                return ToDateTime(obj) ?? DateTime.MinValue;
            }
            if (type == typeof(byte?))
            {
                return ToByte(obj);
            }
            if (type == typeof(byte))
            {
                return ToByte(obj) ?? (byte)0;
            }
            if (type == typeof(short?))
            {
                return ToInt16(obj);
            }
            if (type == typeof(short))
            {
                return ToInt16(obj) ?? (short)0;
            }
            if (type == typeof(int?))
            {
                return ToInt32(obj);
            }
            if (type == typeof(int))
            {
                return ToInt32(obj) ?? 0;
            }
            if (type == typeof(long?))
            {
                return ToInt64(obj);
            }
            if (type == typeof(long))
            {
                return ToInt64(obj) ?? 0;
            }
            if (type == typeof(float?))
            {
                return ToFloat(obj);
            }
            if (type == typeof(float))
            {
                return ToFloat(obj) ?? 0;
            }
            if (type == typeof(double?))
            {
                return ToDouble(obj);
            }
            if (type == typeof(double))
            {
                return ToDouble(obj) ?? 0;
            }
            if (type == typeof(decimal?))
            {
                return ToDecimal(obj);
            }
            if (type == typeof(decimal))
            {
                return ToDecimal(obj) ?? decimal.Zero;
            }
            // Remaining types such as string fall through to Convert.ChangeType with the invariant
            // culture, and the object is passed as is.
            return Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
        }

        public static object ChangeType(this object obj, string typeCode)
        {
            // Accepts a TypeCode name, matched ignoring case, or its numeric value as text. An
            // unknown name makes Enum.Parse throw.
            return ChangeType(obj, (TypeCode)ToEnum(typeCode, typeof(TypeCode)));
        }

        public static object ChangeType(this object obj, TypeCode typeCode)
        {
            if (typeCode == TypeCode.Boolean)
            {
                return ToBoolean(obj);
            }
            if (typeCode == TypeCode.DateTime)
            {
                // This returns a nullable DateTime, so failed or MinValue input comes back as null
                // rather than MinValue.
                return ToDateTime(obj);
            }
            return Convert.ChangeType(obj, typeCode, CultureInfo.InvariantCulture);
        }

        #endregion

        #region String Helpers

        /// <summary>
        /// Splits on '&amp;' and then '=' after stripping leading '?', with no URL decoding. For
        /// "?a=1&amp;b&amp;c=d=e" the result holds a="1" and b="", and c=d=e is skipped because it
        /// has three parts.
        /// </summary>
        public static NameValueCollection ToNameValueCollection(this string queryString)
        {
            var collection = new NameValueCollection();
            if (string.IsNullOrEmpty(queryString))
            {
                return collection;
            }
            string[] pairs = queryString.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                // RemoveEmptyEntries drops empty sides, so both "x=" and "=x" become key x with an
                // empty value.
                var args = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                switch (args.Length)
                {
                    case 1:
                        collection.Add(args[0], string.Empty);
                        break;
                    case 2:
                        collection.Add(args[0], args[1]);
                        break;
                    default:
                        continue;
                }
            }
            return collection;
        }

        /// <summary>
        /// Keeps only characters with codes 32 to 255, dropping control characters and anything
        /// past Latin-1, and then trims the ends. For example, a tab followed by "ab " becomes
        /// "ab".
        /// </summary>
        public static string Cleanse(this string str)
        {
            if (string.IsNullOrEmpty(str)) { return string.Empty; }
            var sb = new StringBuilder();
            foreach (char c in str)
            {
                if (c < 32 || c > 255)
                {
                    sb.Append("");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Email validation using Reg Expressions
        /// </summary>
        public static bool IsEmail(this string s)
        {
            var emailRegex = new Regex(@"^[a-zA-Z0-9._-]+@([a-zA-Z0-9.-]+\.)+[a-zA-Z0-9.-]{2,4}$");
            return emailRegex.IsMatch(s);
        }

        /// <summary>
        /// Integer text goes through Enum.ToObject, which accepts numbers with no named member.
        /// Other text is parsed by name ignoring case, and an unknown or empty name throws.
        /// </summary>
        public static object ToEnum(this string s, Type enumType)
        {
            int enumValue;
            if (int.TryParse(s, out enumValue))
            {
                return Enum.ToObject(enumType, enumValue);    
            }
            return Enum.Parse(enumType, s, true);
        }

        public static object ToDbValue(this string s)
        {
            return string.IsNullOrEmpty(s) ? DBNull.Value : (object)s;
        }

        public static XElement ToXElement(this string s)
        {
            // Null or empty text gives null rather than a parse error, but malformed XML still
            // throws.
            return string.IsNullOrEmpty(s) ? null : XElement.Parse(s);
        }

        public static void AppendBracketed(this StringBuilder sb, string s)
        {
            // The text is appended unchanged between square brackets, so "Name" becomes "[Name]".
            sb.Append('[');
            sb.Append(s);
            sb.Append(']');
        }

        /// <summary>
        /// For each level of the chain it writes the message line, a blank line, the stack trace
        /// and a newline, then moves to the inner exception until none is left.
        /// </summary>
        public static string ToStringAll(this Exception ex)
        {
            var builder = new StringBuilder();
            do
            {
                builder.AppendLine(ex.Message);
                builder.Append(Environment.NewLine);
                builder.Append(ex.StackTrace);
                builder.Append(Environment.NewLine);
                ex = ex.InnerException;
            } while (ex != null);
            return builder.ToString();
        }

        /// <summary>
        /// Passes -1 so the private overload picks its default builder capacity.
        /// </summary>
        public static string Replace(this string searchString, string oldValue, string newValue, StringComparison comparisonType)
        {
            return Replace(searchString, oldValue, newValue, comparisonType, -1);
        }

        private static string Replace(this string searchString, string oldValue, string newValue, StringComparison comparisonType, int stringBuilderInitialSize)
        {
            if (searchString == null)
            {
                return null;
            }
            // An empty search value would match at every position, so the input is returned
            // unchanged instead of looping forever.
            if (string.IsNullOrEmpty(oldValue))
            {
                return searchString;
            }
            int position = 0;
            int oldLength = oldValue.Length;
            int index = searchString.IndexOf(oldValue, comparisonType);
            // Without a size, capacity is the input length capped at 4096, and the builder grows
            // past that as needed.
            var sb = new StringBuilder(stringBuilderInitialSize < 0 ? Math.Min(4096, searchString.Length) : stringBuilderInitialSize);
            while (index >= 0)
            {
                // Trace for "aXbx" with "x" to "-" under OrdinalIgnoreCase: matches at 1 and 3
                // copy "a", "-", "b", "-", and the empty tail then gives "a-b-".
                sb.Append(searchString, position, index - position);
                sb.Append(newValue);
                position = index + oldLength;
                // Searching resumes after the matched text, so a newValue that contains oldValue
                // is not replaced again.
                index = searchString.IndexOf(oldValue, position, comparisonType);
            }
            sb.Append(searchString, position, searchString.Length - position);
            return sb.ToString();
        }

        #endregion

        #region XElement Helpers

        public static XElement Child(this XContainer e, string localName)
        {
            // Selects direct child elements by local name, whatever their namespace. Child returns
            // the first in document order, or null if there is none.
            return System.Xml.XPath.Extensions.XPathSelectElement(e, string.Format("./*[local-name()='{0}']", localName));
        }

        public static IEnumerable<XElement> Children(this XContainer e, string localName)
        {
            return System.Xml.XPath.Extensions.XPathSelectElements(e, string.Format("./*[local-name()='{0}']", localName));
        }

        public static bool ToBoolean(this XElement e, bool defaultValue)
        {
            return ToBoolean(e, string.Empty, defaultValue);
        }

        /// <summary>
        /// With no attribute name the element's own text is parsed. A missing attribute, or text
        /// other than true or false in any case, yields defaultValue.
        /// </summary>
        public static bool ToBoolean(this XElement e, string attributeName, bool defaultValue)
        {
            if (e == null)
            {
                return defaultValue;
            }
            string node = string.Empty;
            if (string.IsNullOrEmpty(attributeName))
            {
                node = e.Value;
            }
            else
            {
                var attr = e.Attribute(attributeName);
                if (attr != null)
                {
                    node = attr.Value;
                }
            }
            bool result;
            return bool.TryParse(node, out result) ? result : defaultValue;
        }

        public static string ToString(this XElement e, string defaultValue)
        {
            return ToString(e, null, defaultValue);
        }

        /// <summary>
        /// With no attribute name the element's text is returned even when empty. defaultValue
        /// applies only to a null element or a missing attribute.
        /// </summary>
        public static string ToString(this XElement e, string attributeName, string defaultValue)
        {
            if (e == null)
            {
                return defaultValue;
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                return e.Value;
            }
            var attr = e.Attribute(attributeName);
            return attr != null ? attr.Value : defaultValue;
        }

        #endregion

        #region JSON Extensions

        /// <summary>
        /// Shared by ToJson, ParseJson and JsonDateConverter. The length limit is raised to
        /// int.MaxValue and nesting is capped at 100 levels.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 100 };
        /// <summary>
        /// Matches the serializer's escaped date form, backslash-slash Date(milliseconds)
        /// backslash-slash, with an optional minus, and captures the Date(...) part.
        /// </summary>
        private const string DatePattern = "\\\\\\/(Date\\(-?\\d+\\))\\\\\\/";
        
        public static string ToJson(this object data, JsonSerializerOptions options = JsonSerializerOptions.None)
        {
            var json = Serializer.Serialize(data);

            // This combination converts dates first, then doubles every backslash, then collapses
            // backslash-quote. The net effect is that escaped quotes stay as they were while other
            // escapes, such as a newline's, gain an extra backslash.
            if ((options & JsonSerializerOptions.All) == JsonSerializerOptions.All)
            {
                if (json.Contains(@"/Date("))
                {
                    // The replacement leaves the enclosing JSON quotes in place, so each date
                    // becomes a quoted string in the current culture's format.
                    json = Regex.Replace(json, DatePattern, JsonDateConverter);
                }
                json = json.Replace(@"\", @"\\");
                json = json.Replace(@"\" + @"""", @"""");
            }

            if ((options & JsonSerializerOptions.FormatDateTime) == JsonSerializerOptions.FormatDateTime)
            {
                if (json.Contains(@"/Date("))
                {
                    json = Regex.Replace(json, DatePattern, JsonDateConverter);
                }
            }

            if ((options & JsonSerializerOptions.EscapeBackSlash) == JsonSerializerOptions.EscapeBackSlash)
            {
                json = json.Replace(@"\", @"\\");
            }

            if ((options & JsonSerializerOptions.EscapeDoubleSlashQuotes) == JsonSerializerOptions.EscapeDoubleSlashQuotes)
            {
                // On its own this step unescapes embedded quotes, turning backslash-quote into a
                // bare quote.
                json = json.Replace(@"\" + @"""", @"""");
            }

            return json;
        }

        public static object ParseJson(this string json, Type targetType)
        {
            // Uses the same length and nesting limits as serialization.
            return Serializer.Deserialize(json, targetType);
        }

        private static string JsonDateConverter(Match regexDateMatch)
        {
            // For the Date(0) form the two replacements leave "0". That number is rebuilt as a
            // quoted JSON date string so the serializer can parse it, and 0 maps to the Unix
            // epoch.
            string timePortion = regexDateMatch.ToString().Replace(@"\/Date(", "").Replace(@")\/", "");
            string jsonDateString = @"""\/Date(" + timePortion + @")\/""";
            var date = (DateTime)Serializer.Deserialize(jsonDateString, typeof(DateTime));
            // Deserialization yields UTC; it is shown at the local offset of that date.
            date = date.ToLocalTime();
            // DateTime.ToString with no format uses the current culture's short date and long time
            // patterns.
            return date.ToString();
        }

        #endregion
    }
}
