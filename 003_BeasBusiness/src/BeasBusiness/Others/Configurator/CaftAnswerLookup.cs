/*
 * Bundles a variable definition, its scope line, formula and row context.
 */
namespace BeasBusiness.Others.Configurator;

internal record CaftAnswerLookup(CaftVariableDefinition Variable, int ScopeLineNumber,
    string Formula, CaftRowContext Context);
