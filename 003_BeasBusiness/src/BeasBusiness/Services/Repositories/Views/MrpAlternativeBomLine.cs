/*
 * Carries a work order, position and BOM line together as one immutable value that compares equal
 * when all three numbers match.
 */
namespace BeasBusiness.Services.Repositories.Views;

public record MrpAlternativeBomLine(int WorkOrder, int Position, int BomLine);
