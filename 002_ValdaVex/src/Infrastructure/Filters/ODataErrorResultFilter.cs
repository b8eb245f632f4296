/*
 * Rewrites OData query failures into the common API error body before a result runs. A message is
 * taken from an OData error result, from an ObjectResult holding an ODataError, or from a bad
 * request whose SerializableError has a "Message" entry. Dotted type names in it are shortened,
 * and the result is replaced with an InvalidQuery error.
 */
using ValdaVex.Infrastructure.Errors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.OData.Results;
using System;
using System.Text.RegularExpressions;

namespace ValdaVex.Infrastructure.Filters
{
    sealed class ODataErrorResultFilter : IAlwaysRunResultFilter
    {
        const string ODataQueryFailureMessage = "Message";
        /// <summary>
        /// Matches names of three or more dotted parts and keeps only the last one, so "A.B.C"
        /// becomes "C" while "A.B" stays as it is.
        /// </summary>
        static readonly Regex QualifiedTypeName = new(
            @"\b(?:[A-Za-z_]\w*\.){2,}([A-Za-z_]\w*)\b",
            RegexOptions.Compiled,
            TimeSpan.FromMilliseconds(100));

        public void OnResultExecuting(ResultExecutingContext context)
        {
            var message = context.Result switch
            {
                IODataErrorResult odata => odata.Error?.Message,
                ObjectResult { Value: Microsoft.OData.ODataError error } => error.Message,
                BadRequestObjectResult { Value: SerializableError { } malformed } => malformed.ContainsKey(ODataQueryFailureMessage) ? malformed[ODataQueryFailureMessage] as string : null,
                _ => null,
            };

            // Any other result, or one with no message, passes through unchanged.
            if (message is null) return;

            var sanitized = QualifiedTypeName.Replace(message, match => match.Groups[1].Value);
            // Keeps the original result's status and falls back to 400 when it has none.
            var status = (context.Result as IStatusCodeActionResult)?.StatusCode ?? StatusCodes.Status400BadRequest;
            context.Result = ApiErrorWriter.ToResult(context.HttpContext, new ApiError(status, "InvalidQuery", sanitized));
        }

        public void OnResultExecuted(ResultExecutedContext context) { }
    }
}
