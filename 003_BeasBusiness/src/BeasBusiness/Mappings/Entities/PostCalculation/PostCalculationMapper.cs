/*
 * Converts post-calculation records between the database entity, the DTO and the domain object.
 * FromDbToDto is an expression tree, so a LINQ query can use it as a projection, including the
 * aggregates over Runs. FromDtoToDomain copies the editable fields. FromDomainToDb writes those
 * fields back onto an entity the caller already holds. Flags stored as numbers or "J"/"N" strings
 * become bools on read and are turned back into those codes on write.
 */
using BeasBusiness.Models.PostCalculation;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.PostCalculation
{
    internal static class PostCalculationMapper
    {

        /// <summary>
        /// Only what a query provider can translate belongs in this lambda. CheckOrder treats null
        /// as 1, so null and 1 give true, while 0 or 2 give false. MaterialPlan is true only for
        /// "J", so "N", null or any other code gives false. Valuation is trimmed for the same
        /// reason as CalculationType. LastCalculated is the newest CalcDate over Runs, and RunCount
        /// is 0 when there are no runs.
        /// </summary>
        public static readonly Expression<Func<PostCalculationDB, PostCalculationDto>> FromDbToDto =
            db => new PostCalculationDto
            {
                Id = db.Id,
                // Trimujeme (jsou to VARCHAR2 - stejný problém jako v šabloně "Jednoduchá kalkulace 2":
                // hodnoty s koncovou mezerou by selhaly při rovnostním porovnání s hodnotami z číselníku).
                Description = db.Description,
                CalculationType = db.CalculationType != null ? db.CalculationType.Trim() : null,
                Info = db.Info,

                DocEntryFrom = db.DocEntryFrom,
                DocEntryTo = db.DocEntryTo,
                Project = db.Project,

                ItemCodeFrom = db.ItemCodeFrom,
                ItemCodeTo = db.ItemCodeTo,
                ItemGroup = db.ItemGroup,
                ItemProperty = db.ItemProperty,
                MaterialGroup = db.MaterialGroup,
                WorkOrderType = db.WorkOrderType,
                CompletionFlag = db.CompletionFlag,
                CompletionDate = db.CompletionDate,
                CloseDateFrom = db.CloseDateFrom,
                CloseDateTo = db.CloseDateTo,
                CloseDateArea = db.CloseDateArea,
                ChangeDateFrom = db.ChangeDateFrom,
                ChangeDateTo = db.ChangeDateTo,
                CheckOrder = (db.CheckOrder ?? 1) == 1,
                FilterString = db.FilterString,
                SchemaId = db.SchemaId,
                ValuationFrom = db.ValuationFrom,
                ValuationTo = db.ValuationTo,
                Valuation = db.Valuation != null ? db.Valuation.Trim() : null,
                CalculationMode = db.CalculationMode,
                OneLevelCalc = db.OneLevelCalc,
                CostRate = db.CostRate,
                MaterialPlan = db.MaterialPlan == "J",

                // Datum posledního přepočtu (NULL = zatím nepřepočteno).
                LastCalculated = db.Runs.Max(r => r.CalcDate),
                RunCount = db.Runs.Count,

                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// Copies field by field. Id, LastCalculated, RunCount and the created/modified audit
        /// values are not carried over, so the domain object does not identify its row, and the
        /// target entity has to be passed separately to FromDomainToDb.
        /// </summary>
        public static PostCalculationDomain FromDtoToDomain(this PostCalculationDto dto)
        {
            return new PostCalculationDomain
            {
                Description = dto.Description,
                CalculationType = dto.CalculationType,
                Info = dto.Info,

                DocEntryFrom = dto.DocEntryFrom,
                DocEntryTo = dto.DocEntryTo,
                Project = dto.Project,

                ItemCodeFrom = dto.ItemCodeFrom,
                ItemCodeTo = dto.ItemCodeTo,
                ItemGroup = dto.ItemGroup,
                ItemProperty = dto.ItemProperty,
                MaterialGroup = dto.MaterialGroup,
                WorkOrderType = dto.WorkOrderType,
                CompletionFlag = dto.CompletionFlag,
                CompletionDate = dto.CompletionDate,
                CloseDateFrom = dto.CloseDateFrom,
                CloseDateTo = dto.CloseDateTo,
                CloseDateArea = dto.CloseDateArea,
                ChangeDateFrom = dto.ChangeDateFrom,
                ChangeDateTo = dto.ChangeDateTo,
                CheckOrder = dto.CheckOrder,
                FilterString = dto.FilterString,
                SchemaId = dto.SchemaId,
                ValuationFrom = dto.ValuationFrom,
                ValuationTo = dto.ValuationTo,
                Valuation = dto.Valuation,
                CalculationMode = dto.CalculationMode,
                OneLevelCalc = dto.OneLevelCalc,
                CostRate = dto.CostRate,
                MaterialPlan = dto.MaterialPlan
            };
        }

        /// <summary>
        /// Overwrites the given entity in place and does not create one. Id, Runs and the audit
        /// columns are left as they were, so the caller keeps control of those.
        /// </summary>
        public static void FromDomainToDb(this PostCalculationDomain domain, PostCalculationDB db)
        {
            // Only Description is trimmed here, and the DTO projection does not trim it on read.
            db.Description = domain.Description?.Trim();
            db.CalculationType = domain.CalculationType;
            db.Info = domain.Info;

            db.DocEntryFrom = domain.DocEntryFrom;
            db.DocEntryTo = domain.DocEntryTo;
            db.Project = domain.Project;

            db.ItemCodeFrom = domain.ItemCodeFrom;
            db.ItemCodeTo = domain.ItemCodeTo;
            db.ItemGroup = domain.ItemGroup;
            db.ItemProperty = domain.ItemProperty;
            db.MaterialGroup = domain.MaterialGroup;
            db.WorkOrderType = domain.WorkOrderType;
            db.CompletionFlag = domain.CompletionFlag;
            // Nechávají se zadávat jen s příznakem "Vybrané datum" => jinak se uloží NULL
            db.CompletionDate = domain.CompletionFlag == "B"
                ? domain.CompletionDate : null;
            // Close dates are kept only when CloseDateArea is 99. With any other area, for example
            // 1, both CloseDateFrom and CloseDateTo are stored as null, while the area itself is
            // still written below.
            db.CloseDateFrom = domain.CloseDateArea == 99
                ? domain.CloseDateFrom : null;
            db.CloseDateTo = domain.CloseDateArea == 99
                ? domain.CloseDateTo : null;
            db.CloseDateArea = domain.CloseDateArea;
            db.ChangeDateFrom = domain.ChangeDateFrom;
            db.ChangeDateTo = domain.ChangeDateTo;
            // A round trip normalises the stored value. A row read with null CheckOrder shows as
            // true and is saved back as 1.
            db.CheckOrder = domain.CheckOrder ? 1 : 0;
            db.FilterString = domain.FilterString;
            db.SchemaId = domain.SchemaId;
            db.ValuationFrom = domain.ValuationFrom;
            db.ValuationTo = domain.ValuationTo;
            db.Valuation = domain.Valuation;
            db.CalculationMode = domain.CalculationMode;
            db.OneLevelCalc = domain.OneLevelCalc;
            db.CostRate = domain.CostRate;
            // Any MaterialPlan code other than "J" that is read as false is saved back as "N".
            db.MaterialPlan = domain.MaterialPlan ? "J" : "N";
        }
    }
}
