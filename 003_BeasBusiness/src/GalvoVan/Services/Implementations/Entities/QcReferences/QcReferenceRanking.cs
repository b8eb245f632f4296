using BeasBusiness.Models.QcReference;

namespace BeasBusiness.Services.Implementations.Entities.QcReferences
{
    /// <summary>
    /// The point and order rules of the program's reference choice.
    /// </summary>
    internal static class QcReferenceRanking
    {
        // every supplied condition field scores its full value
        public const int BusinessPartnerPoints = 100;
        public const int WarehousePoints = 100;
        public const int DocumentTypePoints = 50;
        public const int VersionPoints = 100;

        public static IReadOnlyList<QcReferenceRank> Rank(IReadOnlyCollection<QcReferenceDB> references)
        {
            // ordinal compare of the trimmed type
            List<(QcReferenceDB Reference, int Points)> scored = references
                .OrderBy(r => Trimmed(r.Type), StringComparer.Ordinal)
                .ThenByDescending(r => r.QuantityFrom ?? -1)
                .ThenByDescending(r => r.DateFrom ?? DateTime.MinValue)
                .ThenBy(r => r.Number)
                .Select((reference, index) => (reference, points: index + 1 + ConditionPoints(reference)))
                .ToList();

            // highest points first; equal points keep the query order (stable sort)
            return scored
                .OrderByDescending(score => score.Points)
                .Select((score, index) => new QcReferenceRank(score.Reference.Number, score.Points, index + 1))
                .ToList();
        }

        private static int ConditionPoints(QcReferenceDB reference)
        {
            int points = 0;
            if (Trimmed(reference.CardCode) != "") { points += BusinessPartnerPoints; }
            if (Trimmed(reference.WhsCode) != "") { points += WarehousePoints; }
            if (Trimmed(reference.Type) != "") { points += DocumentTypePoints; }
            if (Trimmed(reference.Version) != "") { points += VersionPoints; }
            return points;
        }

        // optional columns fall back to ""
        private static string Trimmed(string? value) => value?.Trim() ?? "";
    }
}
