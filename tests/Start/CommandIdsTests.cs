/*
 * Checks that every command number the code looks up is backed at each layer. Source text of two
 * projects is scanned for numeric GetSolvaVexCommandById calls and for handler registrations, four
 * command enums are reflected, and Menus.vsct is parsed. Each looked-up id must map to exactly one
 * enum name that is a vsct button, whose symbol has the same value, and that has a handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DebuggerShared.Package.Commands;
using DebuggerShared.Visualizer.QuickAttach;
using Tests.Views;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The code looks commands of the extension's command set up by number
    /// (SolvaVexCommands.GetSolvaVexCommandById, which throws when none has it): each number it asks
    /// for is a command of the enums, a button of Menus.vsct and the command of a registered handler.
    /// </summary>
    public class CommandIdsTests
    {
        [Fact]
        public void EveryCommandIdTheCodeLooksUpIsDeclaredWithAHandler()
        {
            var root = XamlViewCheck.RepoRoot();
            var sources = new[] { "DebuggerShared", "Visualizer2010" }
                .SelectMany(project => Directory.GetFiles(Path.Combine(root, project), "*.cs", SearchOption.AllDirectories))
                .Select(File.ReadAllText).ToList();
            // Only literal numeric arguments are found. Lookups through a variable or constant are
            // not seen.
            var lookedUp = sources.SelectMany(text => Regex.Matches(text, @"GetSolvaVexCommandById\((\d+)\)").Cast<Match>())
                .Select(match => int.Parse(match.Groups[1].Value)).Distinct().ToList();
            // Takes the SolvaVexCommands field named in each Get…MenuItem call and reads that
            // static CommandID's ID by reflection.
            var handled = sources.SelectMany(text => Regex.Matches(text, @"Get\w*MenuItem\(\s*SolvaVexCommands\.(\w+)").Cast<Match>())
                .Select(match => ((System.ComponentModel.Design.CommandID)typeof(DebuggerShared.Package.Menus.SolvaVexCommands)
                    .GetField(match.Groups[1].Value).GetValue(null)).ID).ToList();
            var declared = new[] { typeof(SolvaVexCommandsEnum), typeof(QuickAttachCommandsEnum), typeof(SimplifyNumbersCommandsEnum), typeof(SimplifyArrowsCommandsEnum) }
                .SelectMany(type => Enum.GetValues(type).Cast<object>().Select(value => (Name: value.ToString(), Id: Convert.ToInt32(value)))).ToList();
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
            var vsct = XDocument.Load(Path.Combine(root, "Visualizer2010", "Menus.vsct"));
            var buttons = vsct.Descendants(ns + "Button").Select(button => (string)button.Attribute("id")).ToList();
            // Symbol values are parsed as hexadecimal. ToDictionary throws if two symbols share a
            // name.
            var symbols = vsct.Descendants(ns + "IDSymbol").ToDictionary(symbol => (string)symbol.Attribute("name"), symbol => Convert.ToInt32((string)symbol.Attribute("value"), 16));

            // Pins the exact set of looked-up ids, so any new lookup must also be added here.
            Assert.Equal(new[] { 530, 1024, 1027, 1028 }, lookedUp.OrderBy(id => id));
            foreach (var id in lookedUp)
            {
                // Single throws unless exactly one enum value across the four enums has this id.
                var name = declared.Single(command => command.Id == id).Name;
                Assert.Contains(name, buttons);
                // The indexer throws if the name has no IDSymbol.
                Assert.Equal(id, symbols[name]);
                Assert.Contains(id, handled);
            }
        }
    }
}
