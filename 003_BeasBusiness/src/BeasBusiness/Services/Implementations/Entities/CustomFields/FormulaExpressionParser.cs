/*
 * Parses formula text into a LINQ expression tree by recursive descent. Tokenize splits the text
 * into numbers, quoted text, identifiers and symbols, recording each token's character offsets.
 * The parser then walks that token list with one position index passed by ref, from ParseAdditive
 * through ParseMultiplicative and ParseUnary down to ParsePrimary. This gives '*' and '/' higher
 * precedence than '+' and '-', with all four left-associative. Numeric operands are coerced to
 * decimal and nullable values become 0. Each error is a FormulaSyntaxException carrying the offset
 * of the offending character.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

// Turns formula text into an expression tree. Knows only arithmetic and text concatenation;
// identifiers are resolved by the caller.
internal static class FormulaExpressionParser
{
    /// <summary>
    /// A blank or whitespace-only formula fails at offset 0. Leftover tokens, as in "1 2", fail at
    /// the start of the first unused token.
    /// </summary>
    public static Expression Parse(string formula, Func<string, Expression> resolveIdentifier)
    {
        var tokens = Tokenize(formula);
        if (tokens.Count==0)
            throw new FormulaSyntaxException("The formula is empty.",0);
        var pos=0;
        var expression=ParseAdditive(tokens,ref pos,resolveIdentifier);
        if (pos!=tokens.Count)
            throw new FormulaSyntaxException($"Unexpected '{tokens[pos].Text}'.",tokens[pos].Start);
        return expression;
    }

    private static Expression ParseAdditive(List<Token> t,ref int pos,Func<string,Expression> resolve)
    {
        var left=ParseMultiplicative(t,ref pos,resolve);
        // Folding to the left makes "10 - 2 - 3" build (10 - 2) - 3, which is 5.
        while (pos<t.Count && (t[pos].Text=="+" || t[pos].Text=="-"))
        {
            var op=t[pos]; pos++;
            var right=ParseMultiplicative(t,ref pos,resolve);
            left=op.Text=="+"
                ? BuildAddOrConcat(left,right,op)
                : Subtract(left,right,op);
        }
        return left;
    }

    private static Expression ParseMultiplicative(List<Token> t,ref int pos,Func<string,Expression> resolve)
    {
        var left=ParseUnary(t,ref pos,resolve);
        // Both sides go through ToDecimal, so a text operand throws here. Dividing by a zero
        // decimal throws DivideByZeroException only when the built expression runs.
        while (pos<t.Count && (t[pos].Text=="*" || t[pos].Text=="/"))
        {
            var op=t[pos]; pos++;
            var right=ParseUnary(t,ref pos,resolve);
            var a=ToDecimal(left,op);
            var b=ToDecimal(right,op);
            left=op.Text=="*" ? Expression.Multiply(a,b) : Expression.Divide(a,b);
        }
        return left;
    }

    private static Expression ParseUnary(List<Token> t,ref int pos,Func<string,Expression> resolve)
    {
        // Only '-' is unary, and it recurses, so "--5" is 5 and "-2 * 3" is (-2) * 3. A leading
        // '+' reaches ParsePrimary and fails as unexpected.
        if (pos<t.Count && t[pos].Kind==TokenKind.Symbol && t[pos].Text=="-")
        {
            var op=t[pos]; pos++;
            return Expression.Negate(ToDecimal(ParseUnary(t,ref pos,resolve),op));
        }
        return ParsePrimary(t,ref pos,resolve);
    }

    private static Expression ParsePrimary(List<Token> t,ref int pos,Func<string,Expression> resolve)
    {
        // The error points just past the last token, for example offset 3 for "1 +".
        if (pos>=t.Count)
            throw new FormulaSyntaxException("The formula ends unexpectedly.",t.Count>0 ? t[^1].End : 0);
        var token=t[pos];
        if (token.Kind==TokenKind.Number)
        {
            pos++;
            // Tokenize accepts any run of digits and dots, so "1.2.3" is rejected here rather than
            // there.
            if (!decimal.TryParse(token.Text,NumberStyles.Number,CultureInfo.InvariantCulture,out var value))
                throw new FormulaSyntaxException($"'{token.Text}' is not a valid number.",token.Start);
            return Expression.Constant(value);
        }
        if (token.Kind==TokenKind.String)
        {
            pos++;
            return Expression.Constant(token.Text);
        }
        if (token.Kind==TokenKind.Identifier)
        {
            pos++;
            // A null result from the resolver marks the name as unknown.
            var expression=resolve(token.Text);
            if (expression==null)
                throw new FormulaSyntaxException(
                    $"'{token.Text}' is not a field of this entity.",token.Start);
            return expression;
        }
        if (token.Text=="(")
        {
            pos++;
            var inner=ParseAdditive(t,ref pos,resolve);
            // The error points at the opening parenthesis, not at the end of the text.
            if (pos>=t.Count || t[pos].Text!=")")
                throw new FormulaSyntaxException("Missing closing parenthesis.",token.Start);
            pos++;
            return inner;
        }
        throw new FormulaSyntaxException($"Unexpected '{token.Text}'.",token.Start);
    }

    // '+' joins two values as text when either side is a string, otherwise adds two numbers.
    private static Expression BuildAddOrConcat(Expression left,Expression right,Token op)
    {
        // Because of left association, "1 + 2 + 'x'" gives "3x", while "'x' + 1 + 2" gives "x12".
        var leftIsString=left.Type==typeof(string);
        var rightIsString=right.Type==typeof(string);

        if (leftIsString || rightIsString)
        {
            return Expression.Call(ConcatMethod,
                leftIsString ? left : Expression.Convert(left,typeof(object)),
                rightIsString ? right : Expression.Convert(right,typeof(object)));
        }
        return Expression.Add(ToDecimal(left,op),ToDecimal(right,op));
    }

    private static Expression Subtract(Expression left,Expression right,Token op)
    {
        return Expression.Subtract(ToDecimal(left,op),ToDecimal(right,op));
    }

    private static Expression ToDecimal(Expression e,Token op)
    {
        if (e.Type==typeof(decimal)) return e;
        // A null decimal counts as 0.
        if (e.Type==typeof(decimal?)) return Expression.Coalesce(e,Expression.Constant(0m));
        // Nullable numeric types such as int? are converted to decimal? and then coalesced to 0.
        // Any other type, such as bool, throws and names the type.
        var underlying=Nullable.GetUnderlyingType(e.Type) ?? e.Type;
        if (underlying!=typeof(int)
            && underlying!=typeof(long)
            && underlying!=typeof(short)
            && underlying!=typeof(byte)
            && underlying!=typeof(double)
            && underlying!=typeof(float)
            && underlying!=typeof(decimal))
        {
            throw new FormulaSyntaxException($"'{op.Text}' needs numbers, but one side is {underlying.Name}.",op.Start);
        }
        return e.Type==underlying
            ? Expression.Convert(e,typeof(decimal))
            : Expression.Coalesce(Expression.Convert(e,typeof(decimal?)),Expression.Constant(0m));
    }

    private static List<Token> Tokenize(string s)
    {
        var tokens=new List<Token>();
        var i=0;
        while (i<s.Length)
        {
            var ch=s[i];
            if (char.IsWhiteSpace(ch)) { i++; continue; }
            // A number may begin with a dot only when a digit follows, so ".5" is a number but a
            // lone "." falls through to the final error.
            if (char.IsDigit(ch) || (ch=='.' && i+1<s.Length && char.IsDigit(s[i+1])))
            {
                var start=i;
                while (i<s.Length && (char.IsDigit(s[i]) || s[i]=='.')) i++;
                tokens.Add(new Token(TokenKind.Number,s[start..i],start,i));
                continue;
            }
            // Either quote character opens text. The token text excludes the quotes, while End
            // lies just past the closing one.
            if (ch=='\'' || ch=='"')
            {
                var quote=ch;
                var at=i;
                i++;
                // No escape syntax, so the literal ends at the first matching quote.
                while (i<s.Length && s[i]!=quote) i++;
                if (i>=s.Length)
                    throw new FormulaSyntaxException("Unterminated text literal.",at);
                tokens.Add(new Token(TokenKind.String,s[(at+1)..i],at,i+1));
                i++;
                continue;
            }
            if (char.IsLetter(ch) || ch=='_')
            {
                var start=i;
                // Identifiers may contain digits after the first character.
                while (i<s.Length && (char.IsLetterOrDigit(s[i]) || s[i]=='_')) i++;
                tokens.Add(new Token(TokenKind.Identifier,s[start..i],start,i));
                continue;
            }
            // Any other character, such as '%', throws at its own offset.
            if ("+-*/()".IndexOf(ch)>=0)
            {
                tokens.Add(new Token(TokenKind.Symbol,ch.ToString(),i,i+1));
                i++;
                continue;
            }
            throw new FormulaSyntaxException($"'{ch}' cannot be used in a formula.",i);
        }
        return tokens;
    }

    /// <summary>
    /// Resolves the Concat(object, object) overload. String operands pass unconverted because
    /// string is already an object.
    /// </summary>
    private static readonly MethodInfo ConcatMethod =
        typeof(string).GetMethod("Concat",new[] { typeof(object),typeof(object) })!;

    private enum TokenKind { Number, String, Identifier, Symbol }

    /// <summary>
    /// Start is inclusive and End exclusive, both as offsets into the formula text.
    /// </summary>
    private readonly record struct Token(TokenKind Kind,string Text,int Start,int End);
}
