/*
 * Manages quantity conversions between units of measure, each held as a row with a FROM code, a TO
 * code, a conversion type and a text formula. Create and update check the incoming conversion and
 * stage the row. On request they also stage a reverse row holding the inverse formula, then commit
 * everything with one SaveChangesAsync call so both rows are written together. Delete can remove
 * the reverse row too, but only while its formula still mirrors the deleted one. CheckFormula and
 * Evaluate parse a formula without touching the database, returning either the error position or
 * the inverse, the variables and a computed factor.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.UnitsOfMeasure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UomConversions
{
    public class UomConversionsService : IUomConversionsRepository
    {
        /// <summary>
        /// Returns an untracked, composable query projected through the mapper expression, so
        /// filters and paging added by callers run in the database before any row is read.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.UnitOfMeasure.UomConversion.UomConversionDto> Get() => beasContext.UomConversions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.UnitOfMeasure.UomConversion.UomConversionMapper.FromDBToDTO);
        /// <summary>
        /// Code of the only conversion type in use, "quantity".
        /// </summary>
        private const string QuantityConversion = "Q";

        private readonly BeasDbContext beasContext;

        public UomConversionsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Order matters: the domain rules run first, then both unit codes must exist, then an
        /// existing FROM-&gt;TO quantity row raises AlreadyExistsException; nothing is added to the
        /// context until all three checks pass.
        /// </summary>
        public async Task<UomConversionSaveResult> CreateAsync(UomConversionDto dto, bool applyToInverse, string currentUser)
        {
            var domain = UomConversionMapper.FromDtoToDomain(dto);
            domain.Validate();

            await this.EnsureUnitsExistAsync(domain.FromUomCode, domain.ToUomCode);

            if (await this.FindAsync(domain.FromUomCode, domain.ToUomCode) != null)
            {
                throw new AlreadyExistsException("UOM_CONVERSION", domain.FromUomCode, domain.ToUomCode);
            }

            // One timestamp is shared by the new row and any reverse row, so the pair carries
            // identical created and modified times.
            var now = DateTime.Now;
            var dbEntity = UomConversionMapper.FromDomainToDb(domain, QuantityConversion);
            Stamp(dbEntity, currentUser, now, isNew: true);
            this.beasContext.UomConversions.Add(dbEntity);

            // InverseOutcome is whatever ApplyToInverseAsync reports (None, Created or Updated),
            // or None when the caller did not ask for the reverse.
            var inverseOutcome = applyToInverse
                ? await this.ApplyToInverseAsync(domain, currentUser, now)
                : "None";

            // Commits the new row and any staged reverse row in one call; if ApplyToInverseAsync
            // threw, this line is never reached and nothing is written.
            await this.beasContext.SaveChangesAsync();

            return new UomConversionSaveResult
            {
                Conversion = UomConversionMapper.CompiledFromDbToDto(dbEntity),
                InverseOutcome = inverseOutcome,
            };
        }

        public async Task<UomConversionSaveResult> UpdateAsync(string fromUomCode, string toUomCode, UomConversionDto dto, bool applyToInverse, string currentUser)
        {
            // The codes from the arguments overwrite those in the body, so an update cannot move a
            // conversion to another unit pair; only the formula and the modified stamp change.
            dto.FromUomCode = fromUomCode;
            dto.ToUomCode = toUomCode;

            var domain = UomConversionMapper.FromDtoToDomain(dto);
            domain.Validate();

            // The lookup is tracked, so the formula assignment below is picked up by
            // SaveChangesAsync without an explicit Update call.
            var dbEntity = await this.FindAsync(domain.FromUomCode, domain.ToUomCode)
                ?? throw new EntityNotFoundException("UOM_CONVERSION", domain.FromUomCode, domain.ToUomCode);

            var now = DateTime.Now;
            dbEntity.Formula = domain.Formula;
            Stamp(dbEntity, currentUser, now, isNew: false);

            var inverseOutcome = applyToInverse
                ? await this.ApplyToInverseAsync(domain, currentUser, now)
                : "None";

            await this.beasContext.SaveChangesAsync();

            return new UomConversionSaveResult
            {
                Conversion = UomConversionMapper.CompiledFromDbToDto(dbEntity),
                InverseOutcome = inverseOutcome,
            };
        }

        /// <summary>
        /// Returns None when the reverse was not requested or not found, Deleted when it was
        /// removed along with the row, and Customized when its formula no longer mirrors the
        /// deleted one.
        /// </summary>
        public async Task<string> DeleteAsync(string fromUomCode, string toUomCode, bool deleteInverse)
        {
            // Trimmed here because FindAsync trims the stored codes but compares its arguments as
            // given.
            var from = fromUomCode.Trim();
            var to = toUomCode.Trim();

            var dbEntity = await this.FindAsync(from, to)
                ?? throw new EntityNotFoundException("UOM_CONVERSION", from, to);

            this.beasContext.UomConversions.Remove(dbEntity);

            var inverseOutcome = "None";

            if (deleteInverse)
            {
                var inverse = await this.FindAsync(to, from);

                if (inverse != null)
                {
                    // The comparison uses the formula of the row being removed, which is still
                    // held in memory after Remove.
                    if (IsReciprocal(inverse.Formula, dbEntity.Formula))
                    {
                        this.beasContext.UomConversions.Remove(inverse);
                        inverseOutcome = "Deleted";
                    }
                    else
                    {
                        // The inverse was customized on its own. It is kept, and the caller is told.
                        inverseOutcome = "Customized";
                    }
                }
            }

            // Both removals, if any, are committed together.
            await this.beasContext.SaveChangesAsync();

            return inverseOutcome;
        }

        /// <summary>
        /// Validates a formula without saving anything: null becomes empty and the text is trimmed,
        /// then length-checked before parsing, so the parser never sees more than 200 characters.
        /// </summary>
        public UomConversionFormulaCheck CheckFormula(string formula)
        {
            var trimmed = (formula ?? string.Empty).Trim();

            // For a 250-character formula the reported position is 200, the first character past
            // the limit.
            if (trimmed.Length > 200)
            {
                return new UomConversionFormulaCheck
                {
                    Error = $"The formula must not exceed {200} characters.",
                    Position = 200,
                };
            }

            if (!ConversionFormula.TryParse(trimmed, out var parsed, out var error))
            {
                return new UomConversionFormulaCheck
                {
                    Error = error.Message,
                    Position = error.Position,
                };
            }

            // On success the caller gets the inverse formula and the names of the variables used,
            // both available before anything is saved.
            return new UomConversionFormulaCheck
            {
                IsValid = true,
                InverseFormula = parsed.Inverse(),
                Variables = parsed.Variables.Select(variable => variable.ToString()).ToList(),
            };
        }

        /// <summary>
        /// Computes the conversion factor for sample dimensions and multiplies it by the requested
        /// quantity.
        /// </summary>
        public UomConversionEvaluateResult Evaluate(UomConversionEvaluateRequest request)
        {
            var formula = (request.Formula ?? string.Empty).Trim();

            if (!ConversionFormula.TryParse(formula, out var parsed, out var error))
            {
                return new UomConversionEvaluateResult
                {
                    Error = error.Message,
                    Position = error.Position,
                };
            }

            // Dimensions left empty count as 0, which can make a formula non-computable, for
            // example one that divides by Width.
            var factor = parsed.Evaluate(new ConversionFormulaValues(
                request.Length ?? 0,
                request.Width ?? 0,
                request.Height ?? 0,
                request.Density ?? 0));

            // IsValid stays true because the formula itself parsed; only these values failed, so
            // the error comes back with no factor or quantity.
            if (factor == null)
            {
                return new UomConversionEvaluateResult
                {
                    IsValid = true,
                    Error = "The formula cannot be computed with these values (division by zero or a result out of range).",
                };
            }

            return new UomConversionEvaluateResult
            {
                IsValid = true,
                Factor = factor,
                Quantity = factor * request.Quantity,
            };
        }

        // It creates or updates the inverse conversion (TO -> FROM, with the inverse formula).
        // Nothing is done when the inverse already has the inverse formula. The result says what happened.
        private async Task<string> ApplyToInverseAsync(UomConversionDomain domain, string currentUser, DateTime now)
        {
            var inverse = await this.FindAsync(domain.ToUomCode, domain.FromUomCode);

            // If the reverse already mirrors this formula in either direction, it is left
            // untouched and its stamps are not changed.
            if (inverse != null && IsReciprocal(inverse.Formula, domain.Formula))
            {
                return "None";
            }

            // Computed only after the reciprocal check, from a formula that already passed
            // domain.Validate() in the calling method.
            var inverseFormula = InverseOf(domain.Formula);

            // The guard refuses to store an inverse formula that is too long, rather than cutting it
            // (which would break the round trip).
            if (inverseFormula.Length > 200)
            {
                throw new ValidationException($"The inverse formula would exceed {200} characters; save it without applying it to the inverse.");
            }

            // An existing reverse that differs is overwritten and keeps its original created
            // stamp.
            if (inverse != null)
            {
                inverse.Formula = inverseFormula;
                Stamp(inverse, currentUser, now, isNew: false);
                return "Updated";
            }

            // A missing reverse is created with the two units swapped and the same quantity
            // conversion type.
            var newInverse = new Models.UnitOfMeasure.UomConversion.UomConversionDB
            {
                FromUomCode = domain.ToUomCode,
                ToUomCode = domain.FromUomCode,
                ConversionType = QuantityConversion,
                Formula = inverseFormula,
            };

            Stamp(newInverse, currentUser, now, isNew: true);
            this.beasContext.UomConversions.Add(newInverse);

            return "Created";
        }

        private static string InverseOf(string formula)
        {
            ConversionFormula.TryParse(formula, out var parsed, out _);
            return parsed!.Inverse();
        }

        /// <summary>
        /// Two formulas count as reciprocal when one's normalized form equals the other's inverse.
        /// If either fails to parse the result is false, so Delete keeps such a reverse as
        /// Customized and ApplyToInverseAsync overwrites it.
        /// </summary>
        private static bool IsReciprocal(string inverseFormula, string formula)
        {
            if (!ConversionFormula.TryParse(formula, out var parsed, out _)
                || !ConversionFormula.TryParse(inverseFormula, out var inverseParsed, out _))
            {
                return false;
            }

            // Both directions are tested, so the pair still matches when Inverse() of one formula
            // differs textually from the other's normalized form but the opposite comparison
            // agrees.
            return inverseParsed.Normalized == parsed.Inverse() || parsed.Normalized == inverseParsed.Inverse();
        }

        /// <summary>
        /// Returns a tracked row so callers can edit or remove it; stored codes are trimmed before
        /// comparison but the arguments are not, so callers must pass trimmed codes.
        /// </summary>
        private Task<Models.UnitOfMeasure.UomConversion.UomConversionDB?> FindAsync(string fromUomCode, string toUomCode)
            => this.beasContext.UomConversions.FirstOrDefaultAsync(x =>
                x.FromUomCode.Trim() == fromUomCode
                && x.ToUomCode.Trim() == toUomCode
                && x.ConversionType == QuantityConversion);

        /// <summary>
        /// Fetches the stored codes equal to either argument, then checks each argument in memory
        /// against the trimmed codes, ignoring case. It throws ValidationException naming the first
        /// missing code, checking FROM before TO.
        /// </summary>
        private async Task EnsureUnitsExistAsync(string fromUomCode, string toUomCode)
        {
            var existing = await this.beasContext.UnitsOfMeasure
                .AsNoTracking()
                .Where(x => x.UomCode == fromUomCode || x.UomCode == toUomCode)
                .Select(x => x.UomCode)
                .ToListAsync();

            foreach (var code in new[] { fromUomCode, toUomCode })
            {
                if (!existing.Any(x => x.Trim().Equals(code, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ValidationException($"The unit of measure '{code}' does not exist.");
                }
            }
        }

        /// <summary>
        /// Created fields are set only for new rows and modified fields on every call, so an
        /// updated row keeps its original creator.
        /// </summary>
        private static void Stamp(Models.UnitOfMeasure.UomConversion.UomConversionDB db, string currentUser, DateTime now, bool isNew)
        {
            if (isNew)
            {
                db.CreatedTimestamp = now;
                db.CreatedUser = currentUser;
            }

            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;
        }
    }
}
