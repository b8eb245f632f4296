/*
 * Builds a reusable expression that turns a GL account entity, plus the indent path of its parent,
 * into a GlAccountDto. Scalar columns are copied as they are, segment data comes from the
 * account's Segment, and counters are copied only when that segment has them. Indent is the parent
 * path with the segment's account code appended. So if each result's Indent is passed as the
 * indent of its children, the path grows by one dotted level per call.
 */
using BeasBusiness.Models.Account;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Account
{
    /// <summary>
    /// Holds only static read-only expression fields, with no mutable state.
    /// </summary>
    internal static class GlAccountMapper
    {
        /// <summary>
        /// Joins a path and one segment with a dot: ("100", "1010") gives "100.1010". FromDbToDto
        /// compiles and invokes it only when the indent is not null.
        /// </summary>
        private static readonly Expression<Func<string, string, string>> NextSegment =
            (account, segment) => account + "." + segment;

        /// <summary>
        /// indent may be null: then Indent is the segment's account code alone, for example "1010";
        /// otherwise it is indent + "." + that code. AcctCodeLink and Indent both come from
        /// Segment.AcctCode, not from the account's own AcctCode. Segment is read without a null
        /// check, so it must be present. Counters is the only guarded navigation and maps to null
        /// when absent.
        /// </summary>
        public static readonly Expression<Func<GlAccountDB, string, GlAccountDto>> FromDbToDto =
            (db, indent) => new GlAccountDto
            {
                AcctCode = db.AcctCode,
                AcctCodeLink = db.Segment.AcctCode,
                AcctClass = db.AcctClass,
                AcctCurrency = db.AcctCurrency,
                AcctName = db.AcctName,
                Blocked = db.Blocked,
                DecimalPlaces = db.DecimalPlaces,
                ExRate = db.ExRate,
                Balance = db.Balance,
                IsDunningReconcile = db.IsDunningReconcile,
                ExRateReconcilePosting = db.ExRateReconcilePosting,
                IsTranslationRevaluationACC = db.IsTranslationRevaluationACC,
                IsAmountsTaxAccountingRequired = db.IsAmountsTaxAccountingRequired,
                TaxCode = db.TaxCode,
                IsForeignCurrencyRevaluationACC = db.IsForeignCurrencyRevaluationACC,
                RevaluationDate = db.RevaluationDate,
                IsExRateAccount = db.IsExRateAccount,
                ActType = db.ActType,
                Levels = db.Levels,
                IsSys = db.IsSys,
                GroupMask = db.GroupMask,
                Segment_0 = db.Segment.Segment_0,
                Segment_1 = db.Segment.Segment_1,
                Segment_2 = db.Segment.Segment_2,
                Segment_3 = db.Segment.Segment_3,
                Segment_4 = db.Segment.Segment_4,
                Segment = db.Segment.Name,
                LineType = db.Segment.LineType,
                gl_Exists = db.gl_Exists,
                Directory = db.Directory,
                TemplateID = db.TemplateID,
                AdjInflAct = db.AdjInflAct,
                
                // Calculate new Indent by appending the segment to the account code
                Indent = indent != null 
                    ? NextSegment.Compile().Invoke(indent, db.Segment.AcctCode)
                    : db.Segment.AcctCode,

                Counters = db.Segment.Counters != null 
                    ? new GlAccountCountersDto
                    {
                        AcctCode = db.Segment.Counters.AcctCode,
                        Counter_0 = db.Segment.Counters.Counter_0,
                        Counter_1 = db.Segment.Counters.Counter_1,
                        Counter_2 = db.Segment.Counters.Counter_2,
                        Counter_3 = db.Segment.Counters.Counter_3,
                        Counter_4 = db.Segment.Counters.Counter_4
                    }
                    : null
            };
    }
}
