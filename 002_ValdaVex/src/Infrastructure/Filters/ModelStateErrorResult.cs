using ValdaVex.Infrastructure.Errors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ValdaVex.Infrastructure.Filters
{
    /// <summary>
    /// Builds the common error body from the errors model binding reports,
    /// so that a request with an unreadable body is answered in the same
    /// format as every other error of this web server is.
    /// </summary>
    static class ModelStateErrorResult
    {
        /// <summary>
        /// Builds the error result for the failed entries of the model state.
        /// </summary>
        /// <param name="context">The context of the action whose model state is invalid.</param>
        public static IActionResult Create(ActionContext context)
        {
            var classifier = context.HttpContext.RequestServices.GetRequiredService<ExceptionClassifier>();
            var parameters = context.ActionDescriptor.Parameters
                .Where(parameter => !IsReadFromTheUrlOrHeaders(parameter))
                .Select(parameter => parameter.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Entries without errors are dropped so they name no field.
            var failed = context.ModelState.Where(entry => entry.Value?.Errors.Count > 0).ToList();
            // Errors on a body field are preferred: when any exist, errors keyed only by a
            // parameter name are dropped; otherwise the parameter errors are kept.
            if (failed.Any(entry => !parameters.Contains(entry.Key.Trim())))
            {
                failed = failed.Where(entry => !parameters.Contains(entry.Key.Trim())).ToList();
            }

            // One detail per model error, so an entry with two errors gives two details.
            var details = failed.SelectMany(entry => entry.Value!.Errors.Select(error => Detail(classifier, context, FieldNameOf(entry.Key, parameters), error))).ToList();
            // Only when no detail names a field are the body's values examined again for a more
            // specific cause.
            if (details.All(detail => detail.Target is null))
            {
                var fixedOverflow = JsonBodyTypeMismatch.FindFractionsInWholeNumbers(context).Select(classifier.WholeNumberRequired);
                var movedByTheDotNetReader = JsonBodyTypeMismatch.FindWholeNumbersOutOfRange(context).Select(outOfRange => classifier.OutOfRange(outOfRange.Item1, outOfRange.Item2, outOfRange.Item3));
                var valueTypes = JsonBodyTypeMismatch.Find(context).Select(field => classifier.InvalidValue(field));
                // Undeclared properties are reported only when the OData reader refused the body,
                // as other readers may accept them.
                var undeclared = RefusedByTheODataReader(failed) switch
                {
                    true => JsonBodyTypeMismatch.FindUndeclared(context).Select(field => classifier.InvalidValue(field)),
                    false => Array.Empty<ApiErrorDetail>(),
                };
                var specific = fixedOverflow.Concat(movedByTheDotNetReader).Concat(valueTypes).Concat(undeclared).ToList();
                // The generic details are kept when this search finds nothing.
                if (specific.Count > 0) details = specific;
            }

            return ApiErrorWriter.ToResult(context.HttpContext, classifier.ValidationFailed(details));
        }

        /// <summary>
        /// A message with this text carries a JSON reader position, which is replaced by the
        /// classifier's own sentence.
        /// </summary>
        const string JsonPositionSuffix = " | LineNumber: ";

        /// <summary>
        /// The detail for one model error: the message of the body's reader
        /// when it refused the input, the classifier's sentence for other
        /// exceptions and JSON position messages, and otherwise the message
        /// itself, refined by the validation attribute of the model
        /// (<c>[Range]</c>, <c>[StringLength]</c>) when there is one.
        /// </summary>
        static ApiErrorDetail Detail(ExceptionClassifier classifier, ActionContext context, string? field, ModelError error) =>
            error.Exception switch
            {
                InputFormatterException => new("InvalidValue", field, error.Exception.Message),
                not null when error.Exception.Message.Contains(JsonPositionSuffix, StringComparison.Ordinal) => classifier.InvalidValue(field),
                null when error.ErrorMessage.Contains(JsonPositionSuffix, StringComparison.Ordinal) => classifier.InvalidValue(field),
                null when !string.IsNullOrWhiteSpace(error.ErrorMessage) => field is null ? new("InvalidValue", field, error.ErrorMessage) : ValidationAttributeDetail.Find(classifier, context, field, error.ErrorMessage) ?? new("InvalidValue", field, error.ErrorMessage),
                _ => classifier.InvalidValue(field),
            };

        /// <summary>
        /// Whether the OData reader was what refused the body, as seen from
        /// the model state alone.
        /// </summary>
        static bool RefusedByTheODataReader(IEnumerable<KeyValuePair<string, ModelStateEntry>> failed) =>
            failed.Any(entry => entry.Value.Errors.Any(error => error.Exception is Microsoft.OData.ODataException));

        /// <summary>
        /// A parameter of the action whose value the web client wrote in the
        /// URL's path or query or in a header, not in the request's body.
        /// </summary>
        static bool IsReadFromTheUrlOrHeaders(ParameterDescriptor parameter) =>
            parameter.BindingInfo?.BindingSource is BindingSource source
            && (source == BindingSource.Path || source == BindingSource.Query || source == BindingSource.Header);
        /// <summary>
        /// The name the error body names the value of the record by, with the
        /// leading parameter name removed; <c>null</c> when the key names the
        /// body as a whole or one of the action's parameters.
        /// </summary>
        static string? FieldNameOf(string key, HashSet<string> parameters)
        {
            var field = key.Trim();
            // "$.order.qty" and "order.qty" are treated alike.
            if (field.StartsWith("$.", StringComparison.Ordinal)) field = field[2..];

            var dot = field.IndexOf('.');
            // Removes a leading parameter name, so "order.qty" becomes "qty" when "order" is a
            // parameter.
            if (dot > 0 && parameters.Contains(field[..dot])) field = field[(dot + 1)..];

            // Null means the error concerns the body as a whole, not one field.
            return field is "" or "$" || parameters.Contains(field) ? null : field;
        }
    }
}
