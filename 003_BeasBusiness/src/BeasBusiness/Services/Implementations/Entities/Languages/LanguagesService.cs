using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Languages
{
    /// <summary>
    /// Holds the predicate that decides which languages count as installed.
    /// </summary>
    public class LanguagesService : ILanguagesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Language.LanguageLookupDto> Get() => beasContext.Languages.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Language.LanguageMapper.FromDbToDto);
        /// <summary>
        /// GUI status value for an installed language.
        /// </summary>
        private const string InstalledLanguage = "J";

        private readonly BeasDbContext beasContext;

        public LanguagesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Predicate for installed languages (GUI == "J").
        /// </summary>
        internal static readonly Expression<Func<LanguageDB, bool>> InstalledLanguages =
            language => language.Gui == InstalledLanguage;
    }
}
