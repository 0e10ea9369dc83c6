/*
 * Compiles a query string into a predicate over a field lookup. The caller supplies a function
 * that returns all values of a field name. Compile tokenizes with one regex. A recursive-descent
 * Parser then builds nested closures, in which or binds weakest, then and, then not and
 * parentheses.
 */
using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;

/// <summary>
/// The grammar: <c>or</c> of <c>and</c> of <c>not</c>, parentheses, and conditions
/// <c>field (= | != | contains) value</c>, the value a word or in double quotes ("" for a quote).
/// A condition holds when one of the field's values does, ignoring case (!= when none is equal).
/// </summary>
public class QueryEvaluationService : IQueryEvaluationService
{
    /// <summary>
    /// A token is one of: a quoted string, a parenthesis, != (tried before =), =, or a run free of
    /// whitespace, parentheses, =, ! and quotes. Whitespace around a token is part of its match.
    /// </summary>
    private static readonly Regex Token = new(@"\s*(""(?:[^""]|"""")*""|\(|\)|!=|=|[^\s()=!""]+)\s*", RegexOptions.Compiled);

    public Func<Func<string, IEnumerable<string>>, bool> Compile(string? query)
    {
        var text = query?.Trim() ?? "";
        var matches = Token.Matches(text);
        // Matches aren't anchored, so the regex skips characters it cannot match. Summing the
        // match lengths and comparing with the text length catches a skip, such as a lone ! or an
        // unclosed quote.
        if (matches.Sum(a => a.Length) != text.Length)
            throw new FormatException($"Query {query} has a character out of the grammar.");
        var tokens = matches.Select(a => a.Groups[1].Value).ToList();
        // An empty or whitespace-only query, or a null one, matches everything.
        if (tokens.Count == 0)
            return _ => true;
        var parser = new Parser(tokens);
        var test = parser.ParseOr();
        // Tokens left over after a full expression raise an error that names the last consumed
        // token. For example, a = b c stops at c and reports "after b".
        return parser.Position == tokens.Count ? test : throw new FormatException($"Query {query} has more after {tokens[parser.Position - 1]}.");
    }

    private sealed class Parser(List<string> tokens)
    {
        public int Position { get; private set; }

        public Func<Func<string, IEnumerable<string>>, bool> ParseOr()
        {
            var test = ParseAnd();
            while (Accept("or"))
            {
                // test is reassigned below, so a closure over test itself would call itself. The
                // locals fix each closure to its own operands, and a or b or c nests as (a or b)
                // or c.
                var (left, right) = (test, ParseAnd());
                test = a => left(a) || right(a);
            }
            return test;
        }

        private Func<Func<string, IEnumerable<string>>, bool> ParseAnd()
        {
            var test = ParseUnary();
            while (Accept("and"))
            {
                var (left, right) = (test, ParseUnary());
                test = a => left(a) && right(a);
            }
            return test;
        }

        private Func<Func<string, IEnumerable<string>>, bool> ParseUnary()
        {
            if (Accept("not"))
            {
                var operand = ParseUnary();
                return a => !operand(a);
            }
            if (Accept("("))
            {
                var inner = ParseOr();
                return Accept(")") ? inner : throw new FormatException("A ) is missing.");
            }
            var field = Next();
            // Operators ignore case, so CONTAINS works. The and, or and not keywords ignore case
            // too, through Accept.
            var op = Next().ToLowerInvariant();
            var value = Next();
            // A quoted value loses its outer quotes, and each doubled quote becomes one quote.
            if (value.StartsWith('"'))
                value = value[1..^1].Replace("\"\"", "\"");
            // A field with no values fails = and contains, but passes !=.
            return op switch
            {
                "=" => a => a(field).Any(b => b.Equals(value, StringComparison.OrdinalIgnoreCase)),
                "!=" => a => !a(field).Any(b => b.Equals(value, StringComparison.OrdinalIgnoreCase)),
                "contains" => a => a(field).Any(b => b.Contains(value, StringComparison.OrdinalIgnoreCase)),
                _ => throw new FormatException($"Unknown operator {op}.")
            };
        }

        private bool Accept(string token)
        {
            // At the end of the tokens Accept returns false instead of throwing, so the loops stop
            // cleanly. Only Next reports a query that ends too early.
            if (Position >= tokens.Count || !tokens[Position].Equals(token, StringComparison.OrdinalIgnoreCase))
                return false;
            Position++;
            return true;
        }

        private string Next() => Position < tokens.Count ? tokens[Position++] : throw new FormatException("The query ends too early.");
    }
}
