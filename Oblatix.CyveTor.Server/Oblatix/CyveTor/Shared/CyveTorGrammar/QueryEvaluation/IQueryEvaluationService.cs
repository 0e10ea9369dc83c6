namespace Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;

/// <summary>
/// Evaluates queries such as <c>group = "editor.exe" and not (name contains draft or notes != "")</c>
/// over a subject whose values it reads by field name.
/// </summary>
public interface IQueryEvaluationService
{
    /// <summary>
    /// The query's test of a subject given by its values per field; an empty query holds for every
    /// subject. Throws <see cref="FormatException"/> for a query out of the grammar.
    /// </summary>
    Func<Func<string, IEnumerable<string>>, bool> Compile(string? query);
}
