/*
 * Defines storage for documents grouped in scopes named by a type and identifier string pair,
 * where each document inside a scope is addressed by an integer number. Every single-document call
 * therefore needs all three values.
 */
using BeasBusiness.Models.Document;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IDocumentsRepository
    {
        /// <summary>
        /// Lists every document attached to the given type + key.
        /// </summary>
        Task<List<DocumentDto>> GetByScopeAsync(string type, string identifier);

        Task<DocumentDto> GetByKeyAsync(string type, string identifier, int number);

        Task<DocumentDto> CreateAsync(DocumentDto dto, string currentUser);

        Task<DocumentDto> UpdateAsync(string type, string identifier, int number, DocumentDto dto, string currentUser);

        Task DeleteAsync(string type, string identifier, int number);
    }
}
