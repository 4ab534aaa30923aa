/*
 * Tests for PlistParser that feed it hand-written plist markup and check the .NET objects it
 * returns. Each test passes only the inner markup to a helper that wraps it in the XML declaration
 * and plist element. Together the tests cover how each value type maps to an object, how keys pair
 * with values, which root element is picked, and how numbers are parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Usb.Events.Tests
{
    public class PlistParserTests
    {
        /// <summary>
        /// Wraps the body in the XML declaration and plist element, so every test writes only the
        /// inner markup.
        /// </summary>
        private static object? Parse(string body)
        {
            return PlistParser.Parse("<?xml version=\"1.0\"?><plist version=\"1.0\">" + body + "</plist>");
        }

        [Fact]
        public void ParsesNestedValuesIntoTheirTypes()
        {
            // Integers come back as long, reals as double, true and false as bool, arrays as
            // List<object> and dicts as Dictionary<string, object>, nested at any depth.
            var root = (Dictionary<string, object>)Parse(
                "<dict><key>name</key><string>disk</string><key>size</key><integer>-42</integer>" +
                "<key>ratio</key><real>1.5</real><key>on</key><true/><key>off</key><false/>" +
                "<key>when</key><date>2024-01-01T00:00:00Z</date>" +
                "<key>items</key><array><integer>1</integer><dict><key>a</key><string>b</string></dict></array>" +
                "</dict>")!;

            Assert.Equal("disk", root["name"]);
            Assert.Equal(-42L, root["size"]);
            Assert.Equal(1.5, root["ratio"]);
            Assert.Equal(true, root["on"]);
            Assert.Equal(false, root["off"]);
            // A date still adds its key to the dictionary, but its value is null.
            Assert.Null(root["when"]);
            var items = (List<object>)root["items"];
            Assert.Equal(1L, items[0]);
            Assert.Equal("b", ((Dictionary<string, object>)items[1])["a"]);
        }

        [Fact]
        public void KeysPairWithTheNextValue()
        {
            // A value with no key before it is dropped, and so is a key followed straight by
            // another key; a repeated key keeps its last value, so only kept and twice remain.
            var root = (Dictionary<string, object>)Parse(
                "<dict><string>orphan</string><key>dropped</key><key>kept</key><string>1</string>" +
                "<key>twice</key><string>first</string><key>twice</key><string>last</string></dict>")!;

            Assert.Equal(2, root.Count);
            Assert.Equal("1", root["kept"]);
            Assert.Equal("last", root["twice"]);
        }

        [Fact]
        public void RootIsDictBeforeArrayAndNothingElse()
        {
            // A dict is chosen as the root even when an array comes before it.
            Assert.IsType<Dictionary<string, object>>(Parse("<array/><dict/>"));
            Assert.Equal(new List<object> { "x" }, Parse("<array><string>x</string></array>"));
            // A root that is neither a dict nor an array throws a plain Exception.
            var error = Assert.Throws<Exception>(() => Parse("<string>x</string>"));
            Assert.StartsWith("Invalid plist", error.Message);
        }

        [Fact]
        public void RealsIgnoreTheCurrentCultureAndIntegersRejectBadText()
        {
            var saved = CultureInfo.CurrentCulture;
            // German culture uses a comma as the decimal separator, so parsing with the current
            // culture would misread 1.5; the finally block restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, ((List<object>)Parse("<array><real>1.5</real></array>")!)[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
            // Integer text with a decimal point throws instead of being rounded.
            Assert.Throws<FormatException>(() => Parse("<array><integer>1.5</integer></array>"));
        }
    }
}
