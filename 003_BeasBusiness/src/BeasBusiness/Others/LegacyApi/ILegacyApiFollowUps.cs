namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Runs follow-up calls against the legacy API within a time budget.
    /// </summary>
    public interface ILegacyApiFollowUps
    {
        /// <summary>
        /// The budget limits the total time of all calls; what names the operation in messages.
        /// </summary>
        Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what);
    }
}
