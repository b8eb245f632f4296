/*
 * Turns one attendance row and its computed day totals into a preview object for display. Compose
 * trims the row's shift and rule ids and finds the day template for the row's start date. It uses
 * that template with the shift id to pick a work-hours entry, which supplies a fallback wage type
 * and the shift windows. For rows without a shift or with a manual shift, only the identifying
 * fields and the row's computed times are filled. Otherwise it adds shift windows, rule
 * tolerances, totals converted to hours, three time bands and three overtime tiers.
 */
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc
{
    /// <summary>Assembles the UI preview from the arithmetic output and the reference data.</summary>
    internal static class FdcPreviewComposer
    {
        /// <summary>The manual sentinel the attendance editor stores in <c>RechSchichtId</c>.</summary>
        private const string ManualShiftPrefix = "MANUEL";

        public static AttendancePreviewDto Compose(
            FdcDataSet data,
            AttendanceTimeDB row,
            PersonnelDayTimeDB day,
            string shiftName,
            string periodRuleName)
        {
            var shiftId = Trimmed(row.RechSchichtId);
            var ruleId = Trimmed(row.RechStdRglId);
            var template = data.DayTemplateByDate.GetValueOrDefault(row.VonDat.Date);
            // entry is only read through null-conditional access, so when it is missing the
            // windows and the fallback wage type simply stay empty.
            var entry = data.WorkHours.Find(template, shiftId);

            // A blank shift id counts as unresolved. An id starting with the manual prefix in any
            // letter case marks a manual choice. The row's own wage type takes precedence over the
            // entry's.
            var preview = new AttendancePreviewDto
            {
                ShiftResolved = shiftId != null,
                ManualShiftSelection = shiftId != null
                    && shiftId.StartsWith(ManualShiftPrefix, global::System.StringComparison.OrdinalIgnoreCase),
                RechSchichtId = shiftId,
                RechStdRglId = ruleId,
                RechWageType = Trimmed(row.WageType) ?? entry?.WageType,
                ShiftDescription = shiftName,
                PeriodRuleDescription = periodRuleName,
                VonRechDat = row.VonRechDat,
                BisRechDat = row.BisRechDat,
                RechDauerMin = row.RechDauerMin,
                BewertungDat = row.BewertungDat
            };

            // Unresolved and manual shifts stop here, so the window, rule, hour, time-band and
            // overtime fields keep their default values.
            if (!preview.ShiftResolved || preview.ManualShiftSelection)
                return preview;

            if (entry?.Windows != null)
                AddWindows(preview, entry.Windows);

            var rule = ruleId != null
                ? data.RulesById.GetValueOrDefault(ruleId)
                : null;
            if (rule != null)
                AddRule(preview, rule);

            preview.PlanHours = Hours(day.PlanMinutes);
            preview.AttendanceHours = Hours(day.AttendanceMinutes);
            preview.DifferenceHours = Hours(day.Difference);

            preview.TimeAreas = new global::System.Collections.Generic.List<AttendancePreviewTimeAreaDto>
            {
                // Rule windows are seconds after midnight divided by 60 with integer truncation,
                // so 79200 s gives 1320 min. Without a rule the band bounds are null, while
                // missing band minutes show as 0 hours.
                TimeArea(1, rule?.TimeArea1Window, day.TimeArea1),
                TimeArea(2, rule?.TimeArea2Window, day.TimeArea2),
                TimeArea(3, rule?.TimeArea3Window, day.TimeArea3)
            };

            preview.OvertimeTiers = new global::System.Collections.Generic.List<AttendancePreviewOvertimeDto>
            {
                new AttendancePreviewOvertimeDto
                {
                    // A tier the rule leaves unset, or every tier when there is no rule, reports
                    // the threshold -1. A missing overtime value shows as 0.
                    Tier = 1,
                    FromHours = rule?.Overtime1Threshold ?? UnsetThreshold,
                    Hours = day.OverTime1 ?? 0m
                },
                new AttendancePreviewOvertimeDto
                {
                    Tier = 2,
                    FromHours = rule?.Overtime2Threshold ?? UnsetThreshold,
                    Hours = day.OverTime2 ?? 0m
                },
                new AttendancePreviewOvertimeDto
                {
                    Tier = 3,
                    FromHours = rule?.Overtime3Threshold ?? UnsetThreshold,
                    Hours = day.OverTime3 ?? 0m
                }
            };

            return preview;
        }

        /// <summary>
        /// Converts the seconds-since-midnight shift windows to minutes after midnight.
        /// </summary>
        private static void AddWindows(AttendancePreviewDto preview, FdcShiftWindows windows)
        {
            // Each bound is divided by 60, so 28800 seconds becomes 480 minutes, which is 08:00.
            preview.StartFromMin = windows.AnfVonSec / 60;
            preview.StartToMin = windows.AnfBisSec / 60;
            preview.EndFromMin = windows.EndeVonSec / 60;
            preview.EndToMin = windows.EndeBisSec / 60;

            // Pauses whose start is 0 are removed. The remaining pauses fill the three break slots
            // in list order, and any beyond the third are not shown.
            var pauses = windows.Pauses.Where(p => p.VonSec != 0).ToList();
            if (pauses.Count > 0)
            {
                preview.Break1FromMin = pauses[0].VonSec / 60;
                preview.Break1ToMin = pauses[0].BisSec / 60;
            }
            if (pauses.Count > 1)
            {
                preview.Break2FromMin = pauses[1].VonSec / 60;
                preview.Break2ToMin = pauses[1].BisSec / 60;
            }
            if (pauses.Count > 2)
            {
                preview.Break3FromMin = pauses[2].VonSec / 60;
                preview.Break3ToMin = pauses[2].BisSec / 60;
            }
        }

        /// <summary>
        /// The rule's tolerance and core or flex login and logoff values are copied unchanged, with
        /// no unit conversion.
        /// </summary>
        private static void AddRule(AttendancePreviewDto preview, FdcRoundingRule rule)
        {
            preview.ToleranceStartMin = rule.TolZtBegMin;
            preview.ToleranceEndMin = rule.TolZtEndeMin;
            preview.LoginBeforeCoreMin = rule.BegVorKernztMin;
            preview.LoginInCoreMin = rule.BegWaehKernztMin;
            preview.LogoffInCoreMin = rule.EndWaehKernztMin;
            preview.LogoffAfterCoreMin = rule.EndNachKernztMin;
            preview.LogoffAfterFlexMin = rule.EndNachGltztMin;
        }

        /// <summary>
        /// band numbers the slot from 1 to 3, and a null window leaves both bounds null.
        /// </summary>
        private static AttendancePreviewTimeAreaDto TimeArea(
            int band,
            (int From, int To)? window,
            decimal? minutes)
        {
            return new AttendancePreviewTimeAreaDto
            {
                Band = band,
                FromMin = window.HasValue ? window.Value.From / 60 : null,
                ToMin = window.HasValue ? window.Value.To / 60 : null,
                Hours = (minutes ?? 0m) / 60m
            };
        }

        /// <summary>
        /// Null stays null instead of becoming 0, and for example 90 minutes gives 1.5 hours.
        /// </summary>
        private static decimal? Hours(decimal? minutes) =>
            minutes.HasValue ? minutes.Value / 60m : null;

        /// <summary>
        /// Empty and whitespace-only strings both become null, so blank ids are treated as absent
        /// in every check.
        /// </summary>
        private static string? Trimmed(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// Threshold reported for an overtime tier that the rule does not configure.
        /// </summary>
        private const decimal UnsetThreshold = -1m;
    }
}
