/*
 * Evaluates script arithmetic to a decimal with a recursive-descent parser. Sum handles + and -,
 * Product handles * and /, Power handles a right-associative ^, Unary handles leading signs, and
 * Atom reads parentheses, number literals and function calls. All of them advance the shared
 * position at. Evaluate runs Sum once and fails if text is left over, and depth tracks open
 * argument lists so a comma there separates arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BeasBusiness.Others.Scripting
{
    /// <summary>
    /// Script math: integer/decimal literals, + - * / ^, unary signs, parentheses, and
    /// round/int/abs/min/max/truncate/mod. Divisions by zero, non-numbers and unknown calls are errors.
    /// </summary>
    internal sealed class BeasScriptExpression
    {
        private readonly string text;
        private int at;

        /// <summary>
        /// Blank input yields 0. For example, "2 + 3 * 4" reads Product 2, then +, then Product 3*4
        /// = 12, giving 14.
        /// </summary>
        public static decimal Evaluate(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return 0m;

            var parser = new BeasScriptExpression(expression);
            var result = parser.Sum();
            parser.Skip();
            // Leftover text, such as the ")" in "1+2)", is an error rather than being ignored.
            if (parser.at < parser.text.Length)
                throw new FormatException($"unexpected '{parser.text.Substring(parser.at)}' in \"{expression.Trim()}\"");

            return result;
        }

        private BeasScriptExpression(string text) => this.text = text;

        /// <summary>
        /// Loops left to right, so "10 - 3 - 2" evaluates as (10 - 3) - 2 = 5.
        /// </summary>
        private decimal Sum()
        {
            var value = Product();
            while (true)
            {
                if (Take('+')) value += Product();
                else if (Take('-')) value -= Product();
                else return value;
            }
        }

        private decimal Product()
        {
            var value = Power();
            while (true)
            {
                if (Take('*')) value *= Power();
                else if (Take('/'))
                {
                    var divisor = Power();
                    // The zero test is on the decimal value, so "1/0.0" fails as well, and the
                    // message quotes the whole expression.
                    if (divisor == 0m) throw new DivideByZeroException($"division by zero in \"{text.Trim()}\"");
                    value /= divisor;
                }
                else return value;
            }
        }

        private decimal Power()
        {
            var value = Unary();
            // The exponent is parsed by a recursive Power call, making ^ right-associative:
            // "2^3^2" is 2^9 = 512. The work goes through double, so precision can be lost, and a
            // result outside the decimal range throws OverflowException on the cast.
            if (Take('^')) value = (decimal)Math.Pow((double)value, (double)Power());
            return value;
        }

        private decimal Unary()
        {
            // A sign is applied before ^ is seen, so "-2^2" reads as (-2)^2 = 4.
            if (Take('-')) return -Unary();
            if (Take('+')) return Unary();
            return Atom();
        }

        private decimal Atom()
        {
            Skip();
            if (Take('('))
            {
                var value = Sum();
                Expect(')');
                return value;
            }

            // With no function open, "3,5" reads as 3.5, while inside max(3,5) the comma ends the
            // literal 3.
            if (at < text.Length && (char.IsDigit(text[at]) || text[at] == '.'))
            {
                var first = at;
                while (at < text.Length && (char.IsDigit(text[at]) || text[at] == '.')) at++;
                // A decimal comma ("3,5") is part of the number when the digits have no decimal point, no
                // function is open, and a digit follows it; inside a function's argument list it is a separator.
                if (at + 1 < text.Length && text[at] == ',' && char.IsDigit(text[at + 1])
                    && !text[first..at].Contains('.') && !InFunction)
                {
                    at++;
                    while (at < text.Length && char.IsDigit(text[at])) at++;
                }

                // A kept comma becomes a point before parsing; a literal such as "1.2.3" fails to
                // parse and raises FormatException.
                var literal = text[first..at].Replace(',', '.');
                if (!decimal.TryParse(literal, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                    throw new FormatException($"'{literal}' is not a number");
                return number;
            }

            // A name must be followed by '(' even with no arguments, so a bare word like "x" is
            // rejected; variables are not resolved here.
            if (at < text.Length && char.IsLetter(text[at]))
            {
                var nameStart = at;
                while (at < text.Length && char.IsLetterOrDigit(text[at])) at++;
                var name = text[nameStart..at].ToLowerInvariant();

                Expect('(');
                // depth stays raised while arguments are parsed, so in round(max(1,2),1) every
                // comma is treated as a separator.
                depth++;
                var arguments = new List<decimal>();
                Skip();
                // "f()" leaves the list empty; min and max then fall through to the
                // unknown-function error.
                if (!Take(')'))
                {
                    do { arguments.Add(Sum()); } while (Take(','));
                    Expect(')');
                }
                depth--;

                return Call(name, arguments);
            }

            throw new FormatException(at < text.Length
                ? $"unexpected '{text[at..]}' in \"{text.Trim()}\""
                : $"incomplete expression \"{text.Trim()}\"");
        }

        private int depth;
        private bool InFunction => depth > 0;

        private static decimal Call(string name, List<decimal> args)
        {
            // A missing argument raises FormatException. Extra arguments are ignored by every
            // function except min and max.
            decimal Arg(int i) => i < args.Count ? args[i] : throw new FormatException($"{name}() needs {i + 1} argument(s)");

            // round takes an optional decimal count and rounds halves away from zero: round(2.5)
            // gives 3 and round(-2.345,2) gives -2.35. int floors, so int(-1.5) is -2. mod keeps
            // the dividend's sign, so mod(-7,3) is -1.
            return name switch
            {
                "round" => Math.Round(Arg(0), (int)(args.Count > 1 ? args[1] : 0m), MidpointRounding.AwayFromZero),
                "truncate" => Truncate(Arg(0), (int)(args.Count > 1 ? args[1] : 0m)),
                "int" => Math.Floor(Arg(0)),
                "abs" => Math.Abs(Arg(0)),
                "min" when args.Count > 0 => args.Min(),
                "max" when args.Count > 0 => args.Max(),
                "mod" => Arg(1) == 0m ? throw new DivideByZeroException("mod by zero") : Arg(0) % Arg(1),
                _ => throw new FormatException($"unknown function {name}()")
            };
        }

        // Truncates to 0..12 decimals.
        private static decimal Truncate(decimal value, int decimals)
        {
            // truncate(1.987,2) scales to 198.7, cuts to 198 and divides back to 1.98; cutting is
            // toward zero, and a negative count acts as 0.
            var factor = (decimal)Math.Pow(10, Math.Clamp(decimals, 0, 12));
            return decimal.Truncate(value * factor) / factor;
        }

        private void Skip() { while (at < text.Length && char.IsWhiteSpace(text[at])) at++; }
        /// <summary>
        /// Whitespace is skipped before every token, so spaces may sit between tokens but not
        /// inside a number or name.
        /// </summary>
        private bool Take(char c) { Skip(); if (at < text.Length && text[at] == c) { at++; return true; } return false; }
        private void Expect(char c) { if (!Take(c)) throw new FormatException($"'{c}' expected in \"{text.Trim()}\""); }
    }
}
