/*
 * Builds the three business errors a calculation script can raise: a command only the desktop can
 * run, a failure while running, and a script id that cannot be found. Each one carries HTTP status
 * 422, the same outcome key saying nothing was saved, and an English message. The values that
 * message uses are also put into Params and MessageParams for a localised text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Others.Scripting
{
    internal static class BeasScriptErrors
    {
        private const string NothingSaved = "SYSTEM.MESSAGES.ERRORS.NOTHING_SAVED";

        public static BusinessRuleException Unsupported(int scriptId, string command) => new(
            "CALC_SCRIPT_COMMAND_UNSUPPORTED",
            "SYSTEM.MESSAGES.ERRORS.CALC_SCRIPT_COMMAND_UNSUPPORTED",
            $"Calculation script {scriptId} uses '{command}', which only the beas desktop can run. Nothing was saved.")
        {
            Status = 422,
            OutcomeKey = NothingSaved,
            Params = new Dictionary<string, object> { ["command"] = command, ["scriptId"] = scriptId },
            MessageParams = new Dictionary<string, object> { ["command"] = command, ["scriptId"] = scriptId }
        };

        public static BusinessRuleException Failed(int scriptId, string reason) => new(
            "CALC_SCRIPT_FAILED",
            "SYSTEM.MESSAGES.ERRORS.CALC_SCRIPT_FAILED",
            $"Calculation script {scriptId} failed: {reason}. Nothing was saved.")
        {
            Status = 422,
            OutcomeKey = NothingSaved,
            Params = new Dictionary<string, object> { ["scriptId"] = scriptId, ["reason"] = reason },
            MessageParams = new Dictionary<string, object> { ["scriptId"] = scriptId, ["reason"] = reason }
        };

        /// <summary>
        /// The id and the line may both be null. The message and MessageParams show a missing id as
        /// "&lt;NULL&gt;", while Params carries an empty string, and the line is trimmed or left
        /// empty.
        /// </summary>
        public static BusinessRuleException NotFound(long? scriptId, string? line) => new(
            "CALC_SCRIPT_NOT_FOUND",
            "SYSTEM.MESSAGES.ERRORS.CALC_SCRIPT_NOT_FOUND",
            $"Calculation: Don't find Script Id {scriptId?.ToString(CultureInfo.InvariantCulture) ?? "<NULL>"} for {line?.Trim()}. Nothing was saved.")
        {
            Status = 422,
            OutcomeKey = NothingSaved,
            Params = new Dictionary<string, object> { ["scriptId"] = scriptId?.ToString(CultureInfo.InvariantCulture) ?? "", ["line"] = line?.Trim() ?? "" },
            MessageParams = new Dictionary<string, object> { ["scriptId"] = scriptId?.ToString(CultureInfo.InvariantCulture) ?? "<NULL>", ["line"] = line?.Trim() ?? "" }
        };
    }
}
