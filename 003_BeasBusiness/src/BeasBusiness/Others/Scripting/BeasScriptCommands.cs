/*
 * Decides whether a script command can be passed over on the server instead of being run. Message
 * commands have their converted text recorded on the context and logged as a warning. Desktop-only
 * commands, matched by exact name or by a prefix, are logged at debug level. Skip returns true for
 * both cases and false for anything else, which leaves that command to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.Scripting
{
    internal static class BeasScriptCommands
    {
        // Desktop-only behaviour: focus, layout and screen painting. Ignored on the server.
        private static readonly HashSet<string> Cosmetic = new(StringComparer.Ordinal)
        {
            "setfocus", "visible", "protect", "setcolumn", "styleset", "redraw", "setredraw", "setpointer", "setpointerxy",
            "menu", "titel", "title", "addtabsheet", "tabsheet", "tab", "pictureinfo", "markierung",
            "savewinpos", "reswinpos", "addwinpos", "bringtotop", "setposition", "beasicon", "setlocalzoom",
            "redrawallcolumns", "design", "programming", "debug",
            "prozent", "progressbar", "beashelp", "wait", "modifywindow", "enable", "disable", "show", "hide",
            "massenable", "massdisable", "massshow", "masshide", "massvisible", "massprotect",
            "dropsearch", "tabdropdown", "drag", "dwtext", "accepttext", "settocurrentwindow",
            "isnull", "%isnull"
        };

        /// <summary>
        /// Any command that begins with one of these counts as desktop-only, so "scrollup" or
        /// "dropdownlist" match as well as the bare word.
        /// </summary>
        private static readonly string[] CosmeticPrefixes =
        {
            // desktop commands matched by their prefix (see Cosmetic)
            "addbutton", "scroll", "dropdown", "dropdate"
        };

        // The server logs instead of showing a desktop dialog.
        private static readonly HashSet<string> MessageCommands =
            new(StringComparer.Ordinal) { "message", "meldung", "messagebox" };

        /// <summary>
        /// Names are compared ordinally and case-sensitively, so the caller has to pass them in
        /// lower case; "Message" would fall through and return false.
        /// </summary>
        public static bool Skip(BeasScriptContext context, string command, string parameter, Func<string, string> convert)
        {
            if (MessageCommands.Contains(command))
            {
                // Only message commands pass their parameter through convert, and the result is
                // trimmed before it is stored; cosmetic commands never convert their parameter.
                var text = convert(parameter).Trim();
                context.Messages.Add(text);
                context.Logger?.LogWarning(
                    "Calculation script {ScriptId}: the message \"{Text}\" is not shown on the server",
                    context.ScriptId, text);
                return true;
            }

            if (Cosmetic.Contains(command) || CosmeticPrefixes.Any(prefix => command.StartsWith(prefix, StringComparison.Ordinal)))
            {
                context.Logger?.LogDebug(
                    "Calculation script {ScriptId}: '{Command}' only changes the desktop window and is skipped",
                    context.ScriptId, command);
                return true;
            }

            return false;
        }
    }
}
