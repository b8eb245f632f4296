/*
 * Checks the run/delete gate, which is keyed by company and definition id. A conflicting entry
 * throws a BusinessRuleException with status 409, and disposing the returned handle frees the key.
 * Each test uses its own company key, so gates held by one test never block another.
 */
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.PostCalculations;

namespace Enterprise.Tests.Services;

/// <summary>
/// The gate that keeps a post-calculation definition from being run and deleted (or run twice)
/// at the same time, per company.
/// </summary>
public class PostCalculationRunGateTests
{
    [Fact]
    public void DeleteWhileRunning_IsRefusedWithConflict_AndAllowedAfterTheRunEnds()
    {
        using (PostCalculationRunGate.EnterForRun("SBO_GATE_A", 7))
        {
            var refused = Assert.Throws<BusinessRuleException>(() => PostCalculationRunGate.EnterForDelete("SBO_GATE_A", 7));
            Assert.Equal(409, refused.Status);
            Assert.Equal("POST_CALC_BUSY", refused.Code);
        }

        using var delete = PostCalculationRunGate.EnterForDelete("SBO_GATE_A", 7);
    }

    [Fact]
    public void OtherDefinitionsAndOtherCompanies_AreNotBlocked()
    {
        using var run = PostCalculationRunGate.EnterForRun("SBO_GATE_B", 1);
        using var otherDefinition = PostCalculationRunGate.EnterForRun("SBO_GATE_B", 2);
        using var otherCompany = PostCalculationRunGate.EnterForRun("SBO_GATE_C", 1);
    }

    /// <summary>
    /// The first handle's second Dispose must do nothing, so the gate stays with second and a third
    /// run entry is refused.
    /// </summary>
    [Fact]
    public void DisposingTwice_DoesNotReleaseAGateTakenAgainMeanwhile()
    {
        var first = PostCalculationRunGate.EnterForRun("SBO_GATE_D", 3);
        first.Dispose();
        using var second = PostCalculationRunGate.EnterForRun("SBO_GATE_D", 3);
        first.Dispose();
        Assert.Throws<BusinessRuleException>(() => PostCalculationRunGate.EnterForRun("SBO_GATE_D", 3));
    }
}
