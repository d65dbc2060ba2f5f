/*
 * Pins down the library's extension methods through small literal inputs and exact expected
 * outputs. The areas covered are exception text, XML conversion and XSLT, and token parsing where
 * zero, MinValue and junk count as missing. It also covers type conversion, date formats, database
 * null mapping, query strings, string helpers and JSON options. The expected strings document the
 * formats the methods produce.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Mvc;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// The values are declared out of numeric order, so the GetValues assertion shows that it
        /// returns declaration order (Red, Green, Blue) rather than order by the numbers 2, 1, 3.
        /// </summary>
        public enum Color { Red = 2, Green = 1, Blue = 3 }

        public class Dto { public int A { get; set; } public string S { get; set; } }

        /// <summary>
        /// Expected texts use the platform newline, so they hold on any runtime.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void ExceptionTextCoversInnerExceptions()
        {
            var inner = new ArgumentException("inner");
            var outer = new InvalidOperationException("outer", inner);

            // ToStringComplete joins each exception's full ToString with a newline, outer first,
            // while ToStringAll puts only each message followed by three newlines.
            Assert.Equal(outer + NL + inner + NL, outer.ToStringComplete());
            Assert.Equal("outer" + NL + NL + NL + "inner" + NL + NL + NL, outer.ToStringAll());
        }

        [Fact]
        public void XmlNodesConvertBothWays()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<a x='1'><b /></a>");

            // Single-quoted attributes come back double-quoted, and DisableFormatting keeps
            // indentation out of the comparison.
            Assert.Equal("<a x=\"1\"><b /></a>", doc.DocumentElement.GetXElement().ToString(SaveOptions.DisableFormatting));
            Assert.Equal("<a x=\"1\"><b /></a>", XElement.Parse("<a x='1'><b/></a>").GetXmlNode().OuterXml);
            // A null XmlNode gives a null XElement, but a null XElement gives a node object with
            // no children rather than null, hence the FirstChild check.
            Assert.Null(((XmlNode)null).GetXElement());
            Assert.Null(((XElement)null).GetXmlNode().FirstChild);
        }

        [Fact]
        public void TransformAppliesXsltAndSwallowsBadXslt()
        {
            const string xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
                + "<xsl:template match='/'><out><xsl:value-of select='/in/@v' /></out></xsl:template></xsl:stylesheet>";

            // The stylesheet copies attribute v into an out element, so v='7' yields <out>7</out>.
            Assert.Equal("<out>7</out>", "<in v='7' />".Transform(xsl).Root.ToString());
            // A stylesheet that is not XSLT gives a document with no root instead of an exception,
            // while malformed input XML still throws XmlException.
            Assert.Null("<in v='7' />".Transform("<notxsl />").Root);
            Assert.Throws<XmlException>(() => "<in".Transform(xsl));
        }

        [Fact]
        public void ChildAndChildrenMatchTheLocalNameOfDirectChildren()
        {
            // The first item lies in namespace urn:p and item 2 is a grandchild, so the results
            // show that Child and Children match on local name only and look just one level deep.
            var root = XDocument.Parse("<r xmlns:p='urn:p'><p:item id='1'><item id='2' /></p:item><item id='3' /></r>").Root;

            Assert.Equal("1", root.Child("item").Attribute("id").Value);
            Assert.Null(root.Child("none"));
            // Ids 1 and 3 only: item 2 is not a direct child of the root.
            Assert.Equal(new[] { "1", "3" }, root.Children("item").Select(e => e.Attribute("id").Value));
            Assert.Equal(new[] { "2" }, root.Child("item").Children("item").Select(e => e.Attribute("id").Value));
        }

        [Fact]
        public void ElementValuesFallBackToDefaults()
        {
            var e = XElement.Parse("<f on='true' bad='yes'>false</f>");

            // With only a default, ToBoolean reads the element text; with a name, it reads that
            // attribute. An unparsable value or a null element falls back to the default.
            Assert.False(e.ToBoolean(true));
            Assert.True(e.ToBoolean("on", false));
            Assert.True(e.ToBoolean("bad", true));
            Assert.True(((XElement)null).ToBoolean(true));
            // ToString(default) reads the element text, and an absent attribute yields the
            // default, but an empty element yields "" and not the default.
            Assert.Equal("false", e.ToString("d"));
            Assert.Equal("true", e.ToString("on", "d"));
            Assert.Equal("d", e.ToString("none", "d"));
            Assert.Equal("", new XElement("x").ToString("d"));
        }

        [Fact]
        public void EnumValuesAndNames()
        {
            Assert.Equal(new object[] { Color.Red, Color.Green, Color.Blue }, Color.Blue.GetValues().Cast<object>());
            Assert.Throws<ArgumentException>(() => typeof(int).GetValues());
            // Names match regardless of case, and a numeric string maps by value, so "1" is Green.
            Assert.Equal(Color.Blue, "blue".ToEnum(typeof(Color)));
            Assert.Equal(Color.Green, "1".ToEnum(typeof(Color)));
            Assert.Throws<ArgumentException>(() => "Purple".ToEnum(typeof(Color)));
        }

        [Theory]
        [InlineData("42", 42)]
        [InlineData("0", null)]
        [InlineData("abc", null)]
        [InlineData(null, null)]
        public void ToInt32TreatsZeroAsMissing(string token, int? expected)
        {
            Assert.Equal(expected, token.ToInt32());
        }

        [Fact]
        public void NumericTokensParseAndTreatZeroAsMissing()
        {
            Assert.Equal((byte)5, "5".ToByte());
            Assert.Equal((short)5, "5".ToInt16());
            Assert.Equal(5L, "5".ToInt64());
            Assert.Equal(5m, "5".ToDecimal());
            Assert.Equal(5d, "5".ToDouble());
            Assert.Equal(5f, "5".ToFloat());
            // The ?? chain passes only if every one of the six conversions returns null for "0".
            Assert.Null("0".ToByte() ?? "0".ToInt16() ?? "0".ToInt64() ?? "0".ToDecimal() ?? "0".ToDouble() ?? (object)"0".ToFloat());
            // A plain number string does not convert to a byte array and comes back null.
            Assert.Null("5".ToByteArray());
        }

        /// <summary>
        /// A number counts as true only when positive (1 true, -1 false), "TRUE" shows words ignore
        /// case, and other words and null are false.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData("TRUE", true)]
        [InlineData("1", true)]
        [InlineData("-1", false)]
        [InlineData("yes", false)]
        [InlineData(null, false)]
        public void ToBooleanAcceptsWordsAndPositiveNumbers(object token, bool expected)
        {
            Assert.Equal(expected, token.ToBoolean());
        }

        [Fact]
        public void ToDateTimeTreatsMinValueAsMissing()
        {
            Assert.Equal(new DateTime(2020, 1, 2), "2020-01-02".ToDateTime());
            // DateTime.MinValue counts as no date and gives null, as does unparsable text.
            Assert.Null(DateTime.MinValue.ToDateTime());
            Assert.Null("junk".ToDateTime());
        }

        /// <summary>
        /// A failed parse gives the default (0) for a non-nullable target and null for a nullable
        /// one; enums take a name in any case or a number, 5 being Friday.
        /// </summary>
        [Theory]
        [InlineData("0", typeof(int), 0)]
        [InlineData("abc", typeof(int), 0)]
        [InlineData("abc", typeof(int?), null)]
        [InlineData("7", typeof(long?), 7L)]
        [InlineData("friday", typeof(DayOfWeek), DayOfWeek.Friday)]
        [InlineData("5", typeof(DayOfWeek), DayOfWeek.Friday)]
        [InlineData("1", typeof(bool), true)]
        [InlineData("7", typeof(uint), 7u)]
        public void ChangeTypeConvertsTokens(string token, Type type, object expected)
        {
            Assert.Equal(expected, token.ChangeType(type));
        }

        [Fact]
        public void ChangeTypeFailures()
        {
            // A failed DateTime conversion gives MinValue for the plain type, but null for the
            // nullable type and for the TypeCode overload.
            Assert.Equal(DateTime.MinValue, "x".ChangeType(typeof(DateTime)));
            Assert.Null("x".ChangeType(typeof(DateTime?)));
            Assert.Null("x".ChangeType(TypeCode.DateTime));
            // The string overload takes a TypeCode name or its number, and 9 is TypeCode.Int32.
            Assert.Equal(42, "42".ChangeType("Int32"));
            Assert.Equal(42, "42".ChangeType("9"));
            // Unlike int, which fell back to 0 above, null into an enum and text into uint throw.
            Assert.Throws<ArgumentException>(() => ((object)null).ChangeType(typeof(DayOfWeek)));
            Assert.Throws<FormatException>(() => "x".ChangeType(typeof(uint)));
        }

        [Fact]
        public void DateFormats()
        {
            const string date = "2021-03-04 05:06:07";

            Assert.Equal("04-03-2021", date.ToDDMMYYYY());
            Assert.Equal("2021-03-04", date.ToYYYYMMDD());
            Assert.Equal("05:06", date.ToHHMM());
            Assert.Equal("05:06:07", date.ToHHMMSS());
            // Unparsable text gives an empty string.
            Assert.Equal("", "junk".ToDDMMYYYY());
        }

        [Fact]
        public void DbValuesMapNullsBothWays()
        {
            // Null, an empty nullable and DateTime.MinValue become DBNull. An empty string stays
            // "" when typed as object but becomes DBNull through the string overload, so the
            // argument's static type picks the behaviour.
            Assert.Equal(DBNull.Value, ((object)null).ToDbValue());
            Assert.Equal("", ((object)"").ToDbValue());
            Assert.Equal(DBNull.Value, "".ToDbValue());
            Assert.Equal(DBNull.Value, ((int?)null).ToDbValue());
            Assert.Equal(5, ((int?)5).ToDbValue());
            Assert.Equal(DBNull.Value, DateTime.MinValue.ToDbValue());
            // The way back maps DBNull to null, or to "" for ToStringSafe.
            Assert.Null(DBNull.Value.ToClr());
            Assert.Equal("", DBNull.Value.ToStringSafe());
            var values = new object[] { "a" };
            // Value returns null for an index past the end, but lets a negative index throw.
            Assert.Equal("a", values.Value(0));
            Assert.Null(values.Value(1));
            Assert.Throws<IndexOutOfRangeException>(() => values.Value(-1));
        }

        [Fact]
        public void QueryStringBecomesNameValues()
        {
            // The leading ? is dropped and repeated keys join with commas. A bare name gets an
            // empty value, the pair with an empty name shows up under x, and c=d=e, with two
            // equals signs, adds no key.
            var values = "?a=1&b&a=2&=x&c=d=e".ToNameValueCollection();

            Assert.Equal(new[] { "a", "b", "x" }, values.AllKeys);
            Assert.Equal("1,2", values["a"]);
            Assert.Equal("", values["b"]);
            Assert.Empty("".ToNameValueCollection());
        }

        /// <summary>
        /// A dotted local part passes, while a host without a dot, a space in the name and the
        /// museum domain are refused.
        /// </summary>
        [Theory]
        [InlineData("john.doe@example.com", true)]
        [InlineData("a@b", false)]
        [InlineData("a b@c.com", false)]
        [InlineData("x@example.museum", false)]
        public void IsEmail(string text, bool expected)
        {
            Assert.Equal(expected, text.IsEmail());
        }

        [Fact]
        public void StringHelpers()
        {
            Assert.Equal("héllo", "\t h\u00e9llo\u2603\r\n ".Cleanse());
            // The comparison decides what matches: case-insensitive replaces all three words,
            // ordinal only the exact one. Matches do not overlap, so "aaa" becomes "ba".
            Assert.Equal("bye bye bye", "Hello hello HELLO".Replace("hello", "bye", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("Hello bye HELLO", "Hello hello HELLO".Replace("hello", "bye", StringComparison.Ordinal));
            Assert.Equal("ba", "aaa".Replace("aa", "b", StringComparison.Ordinal));
            var sb = new StringBuilder("x");
            sb.AppendBracketed("y");
            Assert.Equal("x[y]", sb.ToString());
            // Empty text gives a null element rather than an exception.
            Assert.Null("".ToXElement());
            Assert.Equal("a", "<a />".ToXElement().Name.LocalName);
        }

        [Fact]
        public void JsonOptions()
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var local = date.ToLocalTime().ToString();
            var data = new { D = date, S = @"x\y" };
            // A second instant in another half of the year checks the local-time text under a
            // different UTC offset.
            var summer = new DateTime(2020, 7, 2, 3, 4, 5, DateTimeKind.Utc);

            // By default, a DateTime becomes \/Date(n)\/ with n the milliseconds since the Unix
            // epoch, and the backslash in S is escaped once.
            Assert.Equal(@"{""D"":""\/Date(1577934245000)\/"",""S"":""x\\y""}", data.ToJson());
            // FormatDateTime writes the local time's ToString text instead, and with All the
            // two-backslash escape of S comes out as four backslashes.
            Assert.Equal(@"{""D"":""" + local + @""",""S"":""x\\y""}", data.ToJson(JsonSerializerOptions.FormatDateTime));
            Assert.Equal(@"{""D"":""" + local + @""",""S"":""x\\\\y""}", data.ToJson(JsonSerializerOptions.All));
            // scripts/test.sh runs the tests in a zone with daylight-saving time
            Assert.Equal(@"""" + summer.ToLocalTime() + @"""", summer.ToJson(JsonSerializerOptions.FormatDateTime));
            // With this option the escaped quotes lose their backslashes, leaving bare quote
            // characters inside the JSON string.
            Assert.Equal(@"""say ""hi""""", "say \"hi\"".ToJson(JsonSerializerOptions.EscapeDoubleSlashQuotes));
        }

        [Fact]
        public void ParseJsonFillsTheTargetType()
        {
            // ParseJson fills the target type's properties by name and returns object, hence the
            // cast.
            var dto = (Dto)@"{""A"":1,""S"":""x""}".ParseJson(typeof(Dto));

            Assert.Equal(1, dto.A);
            Assert.Equal("x", dto.S);
        }
    }
}
