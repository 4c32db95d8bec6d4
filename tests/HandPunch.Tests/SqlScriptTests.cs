/*
 * Splits the manager's embedded schema script into batches at GO lines and parses each batch with
 * the SQL Server 2008 grammar. A visitor gathers every parse error, each use of a function that
 * only newer SQL Server versions provide, and every stored procedure with its upper-cased
 * parameter names. A text scan of DataService.cs pairs each quoted procedure name with the quoted
 * @ names in the same call. One test requires a clean parse. The other requires each scanned call
 * to exist in the script with those parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace HandPunch.Tests
{
    /// <summary>
    /// The manager's schema script (SQL Server cannot run here): it must parse as SQL Server 2008
    /// T-SQL batch by batch, and define every stored procedure DataService calls with the
    /// parameter names each call passes.
    /// </summary>
    public class SqlScriptTests
    {
        private static readonly List<string> _Errors = new List<string>();
        /// <summary>
        /// Static initializers run in textual order, so _Errors exists before ParseScript fills it.
        /// The script is parsed once for the whole class.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> _Procedures = ParseScript(_Errors);

        [Fact]
        public void Script_ParsesAsSqlServer2008WithoutNewerFunctions()
        {
            Assert.Empty(_Errors);
            Assert.Contains("PR_GETUSERSCURRENT", _Procedures.Keys);
        }

        [Fact]
        public void Script_DefinesEveryProcedureDataServiceCallsWithItsParameters()
        {
            var calls = DataServiceCalls();
            // This pair is checked along with the calls found by the scan.
            calls.Add(Tuple.Create("PR_SetRequest", "@Request"));
            // Requiring more than 30 distinct names means a scan that found almost nothing fails
            // here instead of passing the emptiness check vacuously.
            Assert.True(calls.Select(c => c.Item1).Distinct().Count() > 30);

            // Both sides are compared in upper case. An entry with a null name only requires the
            // procedure to exist.
            var missing = calls.Where(c => !_Procedures.TryGetValue(c.Item1.ToUpperInvariant(), out var parameters) ||
                                           (c.Item2 != null && !parameters.Contains(c.Item2.ToUpperInvariant())))
                               .Select(c => c.Item1 + " " + c.Item2).Distinct();
            Assert.Empty(missing);
        }

        /// <summary>
        /// Splits on lines holding only GO, as DatabaseInstaller.RunSqlScript does, and collects
        /// each procedure with its parameter names (upper case).
        /// </summary>
        private static Dictionary<string, HashSet<string>> ParseScript(List<string> errors)
        {
            var assembly = typeof(HandPunchServiceManager.Data.DatabaseInstaller).Assembly;
            var batches = new List<string>();
            var batch = new StringBuilder();
            using (var reader = new StreamReader(assembly.GetManifestResourceStream("HandPunchServiceManager.SqlScripts.0000.sql")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Surrounding whitespace and case are ignored, so a line of just "go" also
                    // ends a batch. A line such as "GO 5" does not.
                    if (line.Trim().ToUpper() == "GO")
                    {
                        batches.Add(batch.ToString());
                        batch.Clear();
                    }
                    else
                        batch.AppendLine(line);
                }
            }
            // Text after the last GO forms a final batch.
            batches.Add(batch.ToString());

            var visitor = new Visitor();
            // Two GO lines in a row leave an empty batch, which is skipped.
            foreach (var text in batches.Where(b => b.Length > 0))
            {
                // TSql100Parser is the SQL Server 2008 grammar. The true argument turns quoted
                // identifiers on.
                var fragment = new TSql100Parser(true).Parse(new StringReader(text), out IList<ParseError> parseErrors);
                // The whole batch text goes into the message, because the reported line number
                // counts only within that batch.
                errors.AddRange(parseErrors.Select(e => $"line {e.Line} of batch: {e.Message}\n{text}"));
                // The fragment may be null when parsing fails, and the visitor is then skipped.
                fragment?.Accept(visitor);
            }
            errors.AddRange(visitor.NewerFunctions);
            return visitor.Procedures;
        }

        /// <summary>
        /// Each "PR_..." literal in DataService.cs with the "@..." literals up to the end of the
        /// call it is passed to; a call without parameters gives one entry with a null name.
        /// </summary>
        private static List<Tuple<string, string>> DataServiceCalls()
        {
            string source = File.ReadAllText(Path.Combine(ProgramRunner.RepositoryFolder(),
                "002_HandPunchServiceManager", "src", "Services", "DataService.cs"));

            var calls = new List<Tuple<string, string>>();
            foreach (Match match in Regex.Matches(source, "\"(PR_\\w+)\""))
            {
                // Depth starts at 1 for the open parenthesis of the call that takes the literal.
                // The walk moves forward until that parenthesis is closed, ignoring any inside
                // string literals.
                int depth = 1, i = match.Index + match.Length;
                for (bool inString = false; depth > 0; i++)
                {
                    char c = source[i];
                    // A quote preceded by a backslash is an escaped character inside a string and
                    // does not toggle the string state.
                    if (c == '"' && source[i - 1] != '\\')
                        inString = !inString;
                    else if (!inString && c == '(')
                        depth++;
                    else if (!inString && c == ')')
                        depth--;
                }
                // The substring runs from the procedure literal to just past the closing
                // parenthesis. Only @ names in that span are attributed to this procedure.
                string arguments = source.Substring(match.Index, i - match.Index);
                calls.Add(Tuple.Create(match.Groups[1].Value, (string)null));
                calls.AddRange(Regex.Matches(arguments, "\"(@\\w+)\"").Cast<Match>()
                    .Select(p => Tuple.Create(match.Groups[1].Value, p.Groups[1].Value)));
            }
            return calls;
        }

        private class Visitor : TSqlFragmentVisitor
        {
            public readonly Dictionary<string, HashSet<string>> Procedures = new Dictionary<string, HashSet<string>>();
            public readonly List<string> NewerFunctions = new List<string>();

            public override void Visit(CreateProcedureStatement node)
            {
                // The key drops any schema and is upper-cased. If the script defines the same name
                // twice, the later definition replaces the earlier one.
                Procedures[node.ProcedureReference.Name.BaseIdentifier.Value.ToUpperInvariant()] =
                    new HashSet<string>(node.Parameters.Select(p => p.VariableName.Value.ToUpperInvariant()));
            }

            // SQL Server 2012 functions parse as ordinary function calls in the 2008 grammar.
            public override void Visit(FunctionCall node)
            {
                // The 2008 grammar parses these names as ordinary function calls, so they are
                // recorded as errors by name.
                if (new[] { "CONCAT", "FORMAT", "IIF", "CHOOSE", "TRY_CONVERT", "TRY_PARSE", "EOMONTH" }
                        .Contains(node.FunctionName.Value.ToUpperInvariant()))
                    NewerFunctions.Add(node.FunctionName.Value);
            }
        }
    }
}
