/*
 * Parses a formula string into a LINQ expression tree. Tokenize splits the text into numbers,
 * quoted text, identifiers and the symbols + - * / ( ). A recursive descent parser then nests
 * additive over multiplicative over unary over primary, so * and / bind tighter than + and -.
 * Identifiers go to the caller's resolver, which returns the field expression or null. Arithmetic
 * passes through ToDecimal, and syntax problems throw FormulaSyntaxException with a character
 * offset.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using BeasBusiness.Models.CustomField;

// Parses the arithmetic of a formula into an expression tree: numbers fold into decimals (exact), '+' concatenates
// when one side is text, missing operands are 0.
internal static class FormulaExpressionParser
{
    public static Expression Parse(string formula, Func<string, Expression> resolveIdentifier)
    {
        var tokens = Tokenize(formula);
        if (tokens.Count == 0)
        {
            // Whitespace-only input also lands here, since Tokenize drops whitespace.
            throw new FormulaSyntaxException("The formula is empty.", 0);
        }

        var pos = 0;
        var result = ParseAdditive(tokens, ref pos, resolveIdentifier);
        // Parsing stops at the first token that no rule accepts; in "1 2" the additive rule
        // returns after 1, leaving 2 to be reported here.
        if (pos != tokens.Count)
        {
            throw new FormulaSyntaxException($"Unexpected '{tokens[pos].Text}'.", tokens[pos].Start);
        }

        return result;
    }

    // additive := multiply (('+' | '-') multiply)*.
    private static Expression ParseAdditive(List<Token> t, ref int pos, Func<string, Expression> resolve)
    {
        var left = ParseMultiplicative(t, ref pos, resolve);
        // Left-associative loop: "10 - 3 - 2" builds (10 - 3) - 2, giving 5.
        while (pos < t.Count && (t[pos].Text is "+" or "-"))
        {
            var op = t[pos];
            pos++;
            var right = ParseMultiplicative(t, ref pos, resolve);
            left = op.Text == "+" ? BuildAddOrConcat(left, right, op) : Subtract(left, right, op);
        }

        return left;
    }

    private static Expression ParseMultiplicative(List<Token> t, ref int pos, Func<string, Expression> resolve)
    {
        var left = ParseUnary(t, ref pos, resolve);
        // Both operands are forced to decimal, so text in a product or quotient fails at parse
        // time, and decimal division keeps fractions: 1 / 4 gives 0.25.
        while (pos < t.Count && (t[pos].Text is "*" or "/"))
        {
            var op = t[pos];
            pos++;
            var right = ParseUnary(t, ref pos, resolve);
            var l = ToDecimal(left, op);
            var r = ToDecimal(right, op);
            left = op.Text == "*" ? Expression.Multiply(l, r) : Expression.Divide(l, r);
        }

        return left;
    }

    private static Expression ParseUnary(List<Token> t, ref int pos, Func<string, Expression> resolve)
    {
        // Unary minus recurses, so "--2" is Negate(Negate(2)) = 2, and the Kind check keeps a
        // quoted '-' as text.
        if (pos < t.Count && t[pos].Kind == TokenKind.Symbol && t[pos].Text == "-")
        {
            var op = t[pos];
            pos++;
            return Expression.Negate(ToDecimal(ParseUnary(t, ref pos, resolve), op));
        }

        return ParsePrimary(t, ref pos, resolve);
    }

    private static Expression ParsePrimary(List<Token> t, ref int pos, Func<string, Expression> resolve)
    {
        // Reached when an operator or '(' has nothing after it, as in "1 +"; the reported position
        // is the end of the last token.
        if (pos >= t.Count)
        {
            throw new FormulaSyntaxException("The formula ends unexpectedly.", t.Count > 0 ? t[^1].End : 0);
        }

        var token = t[pos];
        switch (token.Kind)
        {
            case TokenKind.Number:
                pos++;
                // The tokenizer accepts any run of digits and dots, so "1.2.3" becomes one token
                // and is rejected here.
                if (!decimal.TryParse(token.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                {
                    throw new FormulaSyntaxException($"'{token.Text}' is not a valid number.", token.Start);
                }

                return Expression.Constant(number, typeof(decimal));
            case TokenKind.String:
                pos++;
                return Expression.Constant(token.Text, typeof(string));
            case TokenKind.Identifier:
                pos++;
                // A null from the resolver means the name is not a known field.
                return resolve(token.Text) ?? throw new FormulaSyntaxException($"'{token.Text}' is not a field of this entity.", token.Start);
        }

        // A parenthesis restarts at the additive level, so "(1 + 2) * 3" gives 9.
        if (token.Text == "(")
        {
            pos++;
            var inner = ParseAdditive(t, ref pos, resolve);
            if (pos >= t.Count || t[pos].Text != ")")
            {
                throw new FormulaSyntaxException("Missing closing parenthesis.", token.Start);
            }

            pos++;
            return inner;
        }

        throw new FormulaSyntaxException($"Unexpected '{token.Text}'.", token.Start);
    }

    private static Expression BuildAddOrConcat(Expression left, Expression right, Token op)
    {
        // If either side is text, + goes through string.Concat(object, object) and the other side
        // is boxed. So 1 + 2 + 'x' adds first and then gives "3x", and a null number adds nothing
        // to the text.
        if (left.Type == typeof(string) || right.Type == typeof(string))
        {
            var l = left.Type == typeof(string) ? left : Expression.Convert(left, typeof(object));
            var r = right.Type == typeof(string) ? right : Expression.Convert(right, typeof(object));
            return Expression.Call(typeof(string).GetMethod(nameof(string.Concat), [typeof(object), typeof(object)])!, l, r);
        }

        return Expression.Add(ToDecimal(left, op), ToDecimal(right, op));
    }

    private static Expression Subtract(Expression left, Expression right, Token op) => Expression.Subtract(ToDecimal(left, op), ToDecimal(right, op));

    // any number operand folds to decimal; text operands are a diagnostic
    private static Expression ToDecimal(Expression e, Token op)
    {
        if (e.Type == typeof(decimal))
        {
            return e;
        }

        if (e.Type == typeof(decimal?))
        {
            return Expression.Coalesce(e, Expression.Constant(0m));
        }

        var underlying = Nullable.GetUnderlyingType(e.Type) ?? e.Type;
        var numeric = underlying == typeof(int)
            || underlying == typeof(long)
            || underlying == typeof(short)
            || underlying == typeof(byte)
            || underlying == typeof(double)
            || underlying == typeof(float)
            || underlying == typeof(decimal);
        if (!numeric)
        {
            // Text or any other non-numeric type next to an arithmetic operator is rejected at
            // parse time, at the operator's position.
            throw new FormulaSyntaxException($"'{op.Text}' needs numbers, but one side is {underlying.Name}.", op.Start);
        }

        // Non-nullable numbers convert directly; nullable ones convert to decimal? and then
        // coalesce, so a null int? also counts as 0.
        return e.Type == underlying ? Expression.Convert(e, typeof(decimal)) : Expression.Coalesce(Expression.Convert(e, typeof(decimal?)), Expression.Constant(0m));
    }

    private static List<Token> Tokenize(string s)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                var start = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                {
                    i++;
                }

                tokens.Add(new Token(TokenKind.Number, s[start..i], start, i));
            }
            else if (c is '\'' or '"')
            {
                var start = i;
                var open = i + 1;
                i = open;
                while (i < s.Length && s[i] != c)
                {
                    i++;
                }

                if (i >= s.Length)
                {
                    throw new FormulaSyntaxException("Unterminated text literal.", start);
                }

                tokens.Add(new Token(TokenKind.String, s[open..i], start, i + 1));
                i++;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                var start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                {
                    i++;
                }

                tokens.Add(new Token(TokenKind.Identifier, s[start..i], start, i));
            }
            else if ("+-*/()".IndexOf(c) >= 0)
            {
                tokens.Add(new Token(TokenKind.Symbol, c.ToString(), i, i + 1));
                i++;
            }
            else
            {
                throw new FormulaSyntaxException($"'{c}' cannot be used in a formula.", i);
            }
        }

        return tokens;
    }

    /// <summary>
    /// Start and End are character offsets with End exclusive, and they give the positions in error
    /// messages.
    /// </summary>
    private readonly record struct Token(TokenKind Kind, string Text, int Start, int End);

    private enum TokenKind
    {
        Number,
        String,
        Identifier,
        Symbol,
    }
}
