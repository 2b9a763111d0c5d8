// Stand-in for DevExpress XPO, which no registry serves here: the reader of criteria text.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Reads criteria text: [paths] and bare names, 'strings', numbers (5, 0L, 1.5m), #dates#, {guids},
    /// True/False/null, ?; =, ==, !=, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=, Like, Is [Not] Null, In (...),
    /// IsNull(x), Contains(x, y); then Not, And, Or in that order of binding, and parentheses.
    /// </summary>
    internal class CriteriaParser
    {
        /// <summary>
        /// There are no arithmetic signs (+, *, /, %, or a minus not followed by a digit) and no
        /// &amp;&amp;, || or !, so criteria text using them throws here, while the DevExpress
        /// criteria language accepts them.
        /// </summary>
        static readonly string[] Symbols = { "==", "!=", "<>", "<=", ">=", "=", "<", ">", "(", ")", ",", "?" };
        static readonly Dictionary<string, BinaryOperatorType> Comparisons = new Dictionary<string, BinaryOperatorType>
        {
            ["="] = BinaryOperatorType.Equal, ["=="] = BinaryOperatorType.Equal, ["!="] = BinaryOperatorType.NotEqual, ["<>"] = BinaryOperatorType.NotEqual,
            ["<"] = BinaryOperatorType.Less, ["<="] = BinaryOperatorType.LessOrEqual, [">"] = BinaryOperatorType.Greater, [">="] = BinaryOperatorType.GreaterOrEqual,
        };

        readonly string text;
        readonly object[] parameters;
        int pos, parameter;
        string symbol, name;
        object value;
        bool isProperty, isValue;

        internal CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters;
            Next();
        }

        internal CriteriaOperator Parse()
        {
            var result = Or();
            if (pos < text.Length || symbol != null || name != null || isValue)
                throw Error();
            return result;
        }

        /// <summary>
        /// Unreadable text throws FormatException here, while DevExpress reports criteria syntax
        /// errors with its own CriteriaParserException.
        /// </summary>
        Exception Error() => new FormatException($"Criteria '{text}' cannot be read at position {pos}");

        /// <summary>Reads the next token into symbol (operator), name (bare word), isProperty ([path] in name) or isValue (value).</summary>
        void Next()
        {
            symbol = name = null;
            value = null;
            isProperty = isValue = false;
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            if (pos >= text.Length)
                return;
            char c = text[pos];
            if (c == '[')
            {
                int end = text.IndexOf(']', pos);
                name = text.Substring(pos + 1, end - pos - 1);
                isProperty = true;
                pos = end + 1;
            }
            else if (c == '\'')
            {
                var s = "";
                while (true)
                {
                    int end = text.IndexOf('\'', pos + 1);
                    if (end < 0)
                        throw Error();
                    s += text.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                    if (pos < text.Length && text[pos] == '\'')
                        s += "'";
                    else
                        break;
                }
                Value(s);
            }
            else if (c == '#' || c == '{')
            {
                int end = text.IndexOf(c == '#' ? '#' : '}', pos + 1);
                var inner = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                Value(c == '{' ? Guid.Parse(inner) : (object)DateTime.ParseExact(inner, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None));
            }
            else if (char.IsDigit(c) || c == '-' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))
            {
                int start = pos++;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.' || text[pos] == 'E' || text[pos] == 'e' || (text[pos] == '+' || text[pos] == '-') && char.ToUpper(text[pos - 1]) == 'E'))
                    pos++;
                var digits = text.Substring(start, pos - start);
                char suffix = pos < text.Length ? char.ToLower(text[pos]) : ' ';
                var inv = CultureInfo.InvariantCulture;
                if ("lmf".IndexOf(suffix) >= 0)
                    pos++;
                Value(suffix == 'l' ? long.Parse(digits, inv) : suffix == 'm' ? decimal.Parse(digits, NumberStyles.Float, inv) : suffix == 'f' ? float.Parse(digits, inv)
                    : digits.IndexOfAny(new[] { '.', 'E', 'e' }) >= 0 ? double.Parse(digits, inv) : int.TryParse(digits, NumberStyles.Integer, inv, out var i) ? i : (object)long.Parse(digits, inv));
            }
            else if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
                    pos++;
                name = text.Substring(start, pos - start);
            }
            else
            {
                symbol = Array.Find(Symbols, s => string.CompareOrdinal(text, pos, s, 0, s.Length) == 0) ?? throw Error();
                pos += symbol.Length;
            }
        }

        void Value(object v)
        {
            value = v;
            isValue = true;
        }

        bool Keyword(string word)
        {
            if (isProperty || !string.Equals(name, word, StringComparison.OrdinalIgnoreCase))
                return false;
            Next();
            return true;
        }

        void Expect(string s)
        {
            if (symbol != s && !Keyword(s))
                throw Error();
            if (symbol == s)
                Next();
        }

        CriteriaOperator Or()
        {
            var list = new List<CriteriaOperator> { And() };
            while (Keyword("or"))
                list.Add(And());
            return list.Count == 1 ? list[0] : new GroupOperator(GroupOperatorType.Or, list.ToArray());
        }

        CriteriaOperator And()
        {
            var list = new List<CriteriaOperator> { Not() };
            while (Keyword("and"))
                list.Add(Not());
            return list.Count == 1 ? list[0] : new GroupOperator(GroupOperatorType.And, list.ToArray());
        }

        CriteriaOperator Not() => Keyword("not") ? new UnaryOperator(UnaryOperatorType.Not, Not()) : Comparison();

        /// <summary>
        /// Between is not read, unlike in DevExpress criteria: in "[A] Between (1, 2)" the word
        /// Between is left as a pending name, so Parse throws.
        /// </summary>
        CriteriaOperator Comparison()
        {
            var left = Primary();
            if (symbol != null && Comparisons.TryGetValue(symbol, out var type))
            {
                Next();
                return new BinaryOperator(left, Primary(), type);
            }
            if (Keyword("like"))
                return new BinaryOperator(left, Primary(), BinaryOperatorType.Like);
            if (Keyword("is"))
            {
                bool not = Keyword("not");
                Expect("null");
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? new UnaryOperator(UnaryOperatorType.Not, isNull) : (CriteriaOperator)isNull;
            }
            if (Keyword("in"))
                return new InOperator(left, List().ToArray());
            return left;
        }

        List<CriteriaOperator> List()
        {
            Expect("(");
            var list = new List<CriteriaOperator>();
            while (symbol != ")")
            {
                list.Add(Or());
                if (symbol == ",")
                    Next();
                else if (symbol != ")")
                    throw Error();
            }
            Next();
            return list;
        }

        CriteriaOperator Primary()
        {
            if (symbol == "(")
            {
                Next();
                var inner = Or();
                Expect(")");
                return inner;
            }
            if (symbol == "?")
            {
                Next();
                var p = parameters != null && parameter < parameters.Length ? parameters[parameter] : null;
                parameter++;
                return new OperandValue(p);
            }
            if (isValue)
            {
                var v = value;
                Next();
                return new OperandValue(v);
            }
            if (name == null)
                throw Error();
            var word = name;
            bool bracketed = isProperty;
            Next();
            if (!bracketed)
            {
                switch (word.ToLowerInvariant())
                {
                    case "true": return new OperandValue(true);
                    case "false": return new OperandValue(false);
                    case "null": return new OperandValue(null);
                }
                if (symbol == "(")
                    return new FunctionOperator((FunctionOperatorType)Enum.Parse(typeof(FunctionOperatorType), word, true), List().ToArray());
            }
            return new OperandProperty(word);
        }
    }
}
