/*
 * Converts service level agreement conditions between two string forms. One is a list of condition
 * strings with four '¬'-separated parts: join code, "{TR,name}" field expression, comparison code
 * and value. The other is one bracketed criteria string whose items hold five parts: field
 * sequence, operator text, value, join text and data type. Both directions resolve fields through
 * the metadata of the given module and throw on any part that cannot be mapped. Join operators sit
 * one item apart in the two forms: writing moves each join back one item and reading moves it
 * forward again.
 */
using NAMMBLLib;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.ServiceLevelAgreements
{
    public static class ServiceLevelAgreementConditionConverter
    {
        /// <summary>
        /// Separator between parts in both forms; every split and join in this class uses it.
        /// </summary>
        private static readonly string strSeparator = '¬'.ToString();

        /// <summary>
        /// Codes 8 to 11 are extra comparison codes used only in the condition form. 8 and 9 mark a
        /// value that names the same field, and 10 and 11 mark an empty value. They fold back to
        /// plain equal and not-equal in the criteria form.
        /// </summary>
        private const int SameFieldEqualOperator = 8;
        private const int SameFieldNotEqualOperator = 9;
        private const int EmptyEqualOperator = 10;
        private const int EmptyNotEqualOperator = 11;

        /// <summary>
        /// Operator text used in the criteria form; reading looks up by key, while writing scans
        /// for the key whose enum value matches.
        /// </summary>
        private static readonly Dictionary<string, ComparisonOpEnum> ComparisonOperatorMapping = new Dictionary<string, ComparisonOpEnum>
        {
            { "=", ComparisonOpEnum.opEqual },
            { "!=", ComparisonOpEnum.opNotEqual },
            { ">", ComparisonOpEnum.opTRGreater },
            { "<", ComparisonOpEnum.opTRLess },
            { ">=", ComparisonOpEnum.opTRGreaterOrEqual },
            { "<=", ComparisonOpEnum.opTRLessOrEqual },
            { "LIKE", ComparisonOpEnum.opTRLike },
            { "NOT LIKE", ComparisonOpEnum.opTRNotLike }
        };

        /// <summary>
        /// The empty key maps to opLast, so an opLast code in a condition writes as empty join text
        /// and an empty join part reads back as opLast.
        /// </summary>
        private static readonly Dictionary<string, LogicalOpEnum> JoinOperatorMapping = new Dictionary<string, LogicalOpEnum>
        {
            { "AND", LogicalOpEnum.opAND },
            { "OR", LogicalOpEnum.opOR },
            { "", LogicalOpEnum.opLast },
        };

        /// <summary>
        /// Returns null, not an empty string, when conditions is empty.
        /// </summary>
        public static string ToCriteriaFormat(ApplicationContext applicationContext, int moduleSequence,
            IEnumerable<string> conditions)
        {
            var module = applicationContext.MetaData.Modules.GetModuleBySequence(moduleSequence);
            var criteriaItems = conditions.Select(s =>
            {
                string[] parts = s.Split(new string[] { strSeparator }, System.StringSplitOptions.None);
                if (parts.Length != 4) throw new System.Exception($"Invalid condition string: {s}");

                // Takes the text between the first comma and the next "}", so "{TR,Priority}"
                // gives "Priority", and looks the field up by that display name.
                var displayName = new Regex(",(.*?)}").Match(parts[1]).Groups[1].ToString();
                var field = module.Fields.GetFieldByDisplayName(displayName);
                if (field == null) throw new System.Exception($"No field found with the name: {displayName}");

                // Codes 8 to 11 fold to equal or not-equal before the operator text is found by
                // enum value. An unknown code leaves a default pair with a null key, which
                // triggers the throw below; a non-numeric code throws from int.Parse.
                var compOperator = ComparisonOperatorMapping.FirstOrDefault(pair => pair.Value == ComparisonOperatorToMblFormat(int.Parse(parts[2]))).Key;
                if (compOperator == null) throw new System.Exception($"No comparison operator found with the key: {parts[2]}");

                // The join code is compared with each enum member's integer value.
                string joinOperator = JoinOperatorMapping.FirstOrDefault(pair => (int) pair.Value == int.Parse(parts[0])).Key;
                if (joinOperator == null) throw new System.Exception($"No join operator found with the key: {parts[0]}");

                return new
                {
                    sequence = field.Sequence,
                    compOperator = compOperator,
                    value = parts[3],
                    joinOperator = joinOperator,
                    dataType = field.DBType
                };
            }).ToList();

            if (criteriaItems.Count > 0)
            {
                // Builds "[[seq¬op¬value¬join¬type],...]", where each item's join is taken from
                // the next item, found by skipping to the same object. The last item gets empty
                // join text. Example: condition joins opLast, AND, OR are written as AND, OR, "".
                return $"[{string.Join(",", criteriaItems.Select(s => $"[{s.sequence}" + strSeparator + $"{s.compOperator}" + strSeparator + $"{s.value}" + strSeparator + $"{criteriaItems.SkipWhile(x => x != s).Skip(1).FirstOrDefault()?.joinOperator}" + strSeparator + $"{s.dataType}]"))}]";
            }

            return null;
        }

        public static IEnumerable<string> ToMblConditionFormat(ApplicationContext applicationContext,
            int moduleSequence,
            string criteria)
        {
            // Null or empty criteria gives an empty list.
            if (!string.IsNullOrEmpty(criteria))
            {
                var module = applicationContext.MetaData.Modules.GetModuleBySequence(moduleSequence);
                // Drops the outer brackets, then splits on "[...]" items. Because the pattern has
                // a capture group, Regex.Split returns the item text between "" and "," pieces,
                // and the filter removes those pieces. Example: "[[1¬=¬x¬AND¬3],[2¬=¬y¬¬3]]"
                // yields "1¬=¬x¬AND¬3" and "2¬=¬y¬¬3".
                var conditionItems = new Regex(@"\[(.*?)\]").Split(criteria.Substring(1, criteria.Length - 2))
                    .Where(s => !new[] { "", "," }.Contains(s))
                    .Select(s =>
                    {
                        var parts = s.Split(new string[] { strSeparator }, System.StringSplitOptions.None);
                        // The fifth part, the data type, only counts toward the length check and
                        // is not read.
                        if (parts.Length != 5) throw new System.Exception($"Invalid creteria string: {s}");

                        // Join operator
                        var joinOperator = JoinOperatorMapping.FirstOrDefault(pair => pair.Key == parts[3]);
                        if (joinOperator.Key == null) throw new System.Exception($"No join operator found with the key: {parts[3]}");

                        // Comparison operator
                        var compOperator = ComparisonOperatorMapping.FirstOrDefault(pair => pair.Key == parts[1]);
                        if (compOperator.Key == null) throw new System.Exception($"No comparison operator found with the key: {parts[1]}");

                        // Field
                        var field = module.Fields.GetFieldBySequence(int.Parse(parts[0]));
                        if (field == null) throw new System.Exception($"No field found with the seq: {parts[0]}");

                        // Value
                        var value = parts[2];

                        // The comparison code can come back as 8 to 11 from
                        // ResolveComparisonOperator rather than the plain enum value.
                        return new
                        {
                            joinOperator = (int) joinOperator.Value,
                            fieldExpression = $"{{TR,{field.DisplayName}}}",
                            compOperator = ResolveComparisonOperator(compOperator.Value, field.DisplayName, value),
                            value = value
                        };
                    }).ToList();

                // Reverse the sequence of criteria conditions to ensure the correct join operators
                var reverseConditionItems = conditionItems.AsEnumerable().Reverse();

                // Undoes the shift made when writing: each condition takes the join of the item
                // before it, and the first one gets opLast.
                return conditionItems.Select(s =>
                    $"{reverseConditionItems.SkipWhile(x => x != s).Skip(1).FirstOrDefault()?.joinOperator ?? (int)LogicalOpEnum.opLast}" + strSeparator +
                    $"{s.fieldExpression}" + strSeparator +
                    $"{s.compOperator}" + strSeparator +
                    $"{s.value}");
            }
            else return new List<string>(); 
        }

        /// <summary>
        /// Maps codes 8 and 10 to opEqual and 9 and 11 to opNotEqual; every other code is cast
        /// directly to the enum.
        /// </summary>
        private static ComparisonOpEnum ComparisonOperatorToMblFormat(int op)
        {
            switch (op)
            {
                case SameFieldEqualOperator:
                case EmptyEqualOperator:
                    return ComparisonOpEnum.opEqual;
                case SameFieldNotEqualOperator:
                case EmptyNotEqualOperator:
                    return ComparisonOpEnum.opNotEqual;
                default: return (ComparisonOpEnum)op;
            }
        }

        /// <summary>
        /// Works only on equal and not-equal. An empty value gives 10 or 11. A value whose text
        /// between a comma and "}" equals the field's display name gives 8 or 9; for example, field
        /// "Priority" with value "{TR,Priority}" and opEqual gives 8. Every other operator returns
        /// its enum integer.
        /// </summary>
        private static int ResolveComparisonOperator(ComparisonOpEnum op, string fieldName, object value)
        {
            int _op = (int)op;
            if (op == ComparisonOpEnum.opEqual || op == ComparisonOpEnum.opNotEqual)
            {
                if (value.ToString() == string.Empty)
                {
                    _op = op == ComparisonOpEnum.opEqual ? EmptyEqualOperator : EmptyNotEqualOperator;
                }
                else
                {
                    string _value = value.ToString();
                    var m = new Regex(",(.*?)}").Match(_value);
                    if (fieldName.Equals(m.Groups.Count > 0 ? m.Groups[1].ToString() : _value))
                    {
                        _op = op == ComparisonOpEnum.opEqual ? SameFieldEqualOperator : SameFieldNotEqualOperator;
                    }
                }
            }
            return _op;
        }
    }
}
