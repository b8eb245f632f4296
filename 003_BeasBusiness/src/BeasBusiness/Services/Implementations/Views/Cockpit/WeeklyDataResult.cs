namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    /// <summary>Week labels and the count per week, oldest week first (the cockpit's weekly charts).</summary>
    internal sealed class WeeklyDataResult
    {
        public List<string> Labels { get; set; } = new();

        public List<int> Values { get; set; } = new();
    }
}
