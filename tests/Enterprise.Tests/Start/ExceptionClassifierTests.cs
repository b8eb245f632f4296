/*
 * Builds the exception classifier on the JSON message catalogue. It checks that one required-field
 * failure becomes a 400 ValidationFailed error whose message names the field and whose single
 * detail carries that field's rule and text.
 */
using BeasBusiness.Others.Exceptions;
using Microsoft.Extensions.Localization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Localization;

namespace Enterprise.Tests.Start;

/// <summary>The classifier the error middleware uses, on the embedded message catalogue.</summary>
public class ExceptionClassifierTests
{
    /// <summary>
    /// One classifier is shared by every test in the class.
    /// </summary>
    private static readonly ExceptionClassifier Classifier = new(new ApiErrorMessages(
        new StringLocalizer<SharedMessages>(new JsonStringLocalizerFactory())));

    [Fact]
    public void FieldFailureBecomesValidationFailedWithOneDetailPerField()
    {
        var error = Classifier.Classify(FieldValidationException.Required("ItemCode"));

        Assert.Equal(400, error.Status);
        Assert.Equal("ValidationFailed", error.Code);
        Assert.Equal("Some fields are not valid: ItemCode.", error.Message);
        var detail = Assert.Single(error.Details!);
        Assert.Equal("Required", detail.Code);
        Assert.Equal("ItemCode is required.", detail.Message);
    }
}
