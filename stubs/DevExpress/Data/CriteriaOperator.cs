// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 GridDataViewer/PageDataViewer: CriteriaOperator.Parse, LegacyToString, filter strings kept in
// the report settings; the grid filter editor's CurrentNode.FirstOperand.PropertyName).
// The criteria text is parsed into a small tree that the stand-in grid and report evaluate on rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    /// <summary>A filter condition parsed from criteria text such as <c>[Status] = 'Closed' And [Id] &gt; 3</c>.</summary>
    public abstract class CriteriaOperator
    {
        internal const int OrPrecedence = 1;
        internal const int AndPrecedence = 2;
        internal const int NotPrecedence = 3;
        internal const int ComparePrecedence = 4;
        internal const int AddPrecedence = 5;
        internal const int MultiplyPrecedence = 6;
        internal const int UnaryPrecedence = 7;
        internal const int PrimaryPrecedence = 8;

        /// <summary>Parses criteria text; returns null for empty text.</summary>
        public static CriteriaOperator Parse(string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
                return null;
            return new CriteriaParser(criteria).ParseAll();
        }

        /// <summary>The criteria as text in the parser's syntax.</summary>
        public string LegacyToString()
        {
            return ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract int Precedence { get; }

        internal abstract void Write(StringBuilder sb);

        internal abstract object Evaluate(Func<string, object> getValue);

        internal abstract void CollectProperties(ICollection<string> names);

        internal void WriteOperand(StringBuilder sb, CriteriaOperator operand, int precedence)
        {
            if (operand == null)
            {
                sb.Append("null");
                return;
            }
            bool parens = operand.Precedence < precedence;
            if (parens)
                sb.Append('(');
            operand.Write(sb);
            if (parens)
                sb.Append(')');
        }

        /// <summary>True when the condition holds for the row whose values <paramref name="getValue"/> returns.</summary>
        internal bool Fit(Func<string, object> getValue)
        {
            object result = Evaluate(getValue);
            return result is bool && (bool)result;
        }

        internal IList<string> GetProperties()
        {
            var names = new List<string>();
            CollectProperties(names);
            return names;
        }

        /// <summary>The operands of a top-level And (or this condition alone).</summary>
        internal IList<CriteriaOperator> SplitAnd()
        {
            var group = this as GroupOperator;
            if (group != null && !group.IsOr)
                return group.Operands.ToList();
            return new List<CriteriaOperator> { this };
        }

        internal static CriteriaOperator CombineAnd(IEnumerable<CriteriaOperator> operands)
        {
            var list = operands.Where(o => o != null).ToList();
            if (list.Count == 0)
                return null;
            if (list.Count == 1)
                return list[0];
            return new GroupOperator(false, list);
        }
    }

    /// <summary>A column (property) named in a criteria.</summary>
    public sealed class OperandProperty : CriteriaOperator
    {
        private readonly string propertyName;

        internal OperandProperty(string propertyName)
        {
            this.propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return propertyName; }
        }

        internal override int Precedence
        {
            get { return PrimaryPrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[').Append(propertyName).Append(']');
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            return CriteriaValues.Normalize(getValue(propertyName));
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            if (!names.Contains(propertyName))
                names.Add(propertyName);
        }
    }

    internal sealed class OperandValue : CriteriaOperator
    {
        internal OperandValue(object value)
        {
            Value = value;
        }

        internal object Value { get; private set; }

        internal override int Precedence
        {
            get { return PrimaryPrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            object value = CriteriaValues.Normalize(Value);
            if (value == null)
                sb.Append("null");
            else if (value is bool)
                sb.Append((bool)value ? "True" : "False");
            else if (value is DateTime)
            {
                var date = (DateTime)value;
                sb.Append('#').Append(date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append('#');
            }
            else if (value is Guid)
                sb.Append('{').Append(((Guid)value).ToString("D")).Append('}');
            else if (CriteriaValues.IsNumeric(value))
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else
                sb.Append('\'').Append(Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''")).Append('\'');
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            return CriteriaValues.Normalize(Value);
        }

        internal override void CollectProperties(ICollection<string> names)
        {
        }
    }

    internal enum BinaryOperatorType
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Like,
        Plus,
        Minus,
        Multiply,
        Divide,
        Modulo
    }

    internal sealed class BinaryOperator : CriteriaOperator
    {
        private static readonly string[] Symbols = { "=", "<>", "<", "<=", ">", ">=", "Like", "+", "-", "*", "/", "%" };

        internal BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType kind)
        {
            Left = left;
            Right = right;
            Kind = kind;
        }

        internal CriteriaOperator Left { get; private set; }

        internal CriteriaOperator Right { get; private set; }

        internal BinaryOperatorType Kind { get; private set; }

        internal static string GetSymbol(BinaryOperatorType kind)
        {
            return Symbols[(int)kind];
        }

        internal override int Precedence
        {
            get
            {
                switch (Kind)
                {
                    case BinaryOperatorType.Plus:
                    case BinaryOperatorType.Minus:
                        return AddPrecedence;
                    case BinaryOperatorType.Multiply:
                    case BinaryOperatorType.Divide:
                    case BinaryOperatorType.Modulo:
                        return MultiplyPrecedence;
                    default:
                        return ComparePrecedence;
                }
            }
        }

        internal override void Write(StringBuilder sb)
        {
            WriteOperand(sb, Left, Precedence);
            sb.Append(' ').Append(GetSymbol(Kind)).Append(' ');
            WriteOperand(sb, Right, Precedence + 1);
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object left = Left == null ? null : Left.Evaluate(getValue);
            object right = Right == null ? null : Right.Evaluate(getValue);
            switch (Kind)
            {
                case BinaryOperatorType.Equal:
                    return CriteriaValues.AreEqual(left, right);
                case BinaryOperatorType.NotEqual:
                    return !CriteriaValues.AreEqual(left, right);
                case BinaryOperatorType.Less:
                case BinaryOperatorType.LessOrEqual:
                case BinaryOperatorType.Greater:
                case BinaryOperatorType.GreaterOrEqual:
                    int? order = CriteriaValues.Compare(left, right);
                    if (order == null)
                        return false;
                    if (Kind == BinaryOperatorType.Less)
                        return order < 0;
                    if (Kind == BinaryOperatorType.LessOrEqual)
                        return order <= 0;
                    if (Kind == BinaryOperatorType.Greater)
                        return order > 0;
                    return order >= 0;
                case BinaryOperatorType.Like:
                    if (left == null || right == null)
                        return false;
                    return CriteriaValues.Like(CriteriaValues.ToText(left), CriteriaValues.ToText(right));
                default:
                    return CriteriaValues.Arithmetic(Kind, left, right);
            }
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            if (Left != null)
                Left.CollectProperties(names);
            if (Right != null)
                Right.CollectProperties(names);
        }
    }

    internal sealed class GroupOperator : CriteriaOperator
    {
        internal GroupOperator(bool isOr, IEnumerable<CriteriaOperator> operands)
        {
            IsOr = isOr;
            Operands = new List<CriteriaOperator>();
            foreach (var operand in operands)
            {
                var group = operand as GroupOperator;
                if (group != null && group.IsOr == isOr)
                    Operands.AddRange(group.Operands);
                else
                    Operands.Add(operand);
            }
        }

        internal bool IsOr { get; private set; }

        internal List<CriteriaOperator> Operands { get; private set; }

        internal override int Precedence
        {
            get { return IsOr ? OrPrecedence : AndPrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            for (int i = 0; i < Operands.Count; i++)
            {
                if (i > 0)
                    sb.Append(IsOr ? " Or " : " And ");
                WriteOperand(sb, Operands[i], Precedence + 1);
            }
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            if (IsOr)
                return Operands.Any(o => o.Fit(getValue));
            return Operands.All(o => o.Fit(getValue));
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            foreach (var operand in Operands)
                operand.CollectProperties(names);
        }
    }

    internal enum UnaryOperatorType
    {
        Not,
        IsNull,
        Minus
    }

    internal sealed class UnaryOperator : CriteriaOperator
    {
        internal UnaryOperator(UnaryOperatorType kind, CriteriaOperator operand)
        {
            Kind = kind;
            Operand = operand;
        }

        internal UnaryOperatorType Kind { get; private set; }

        internal CriteriaOperator Operand { get; private set; }

        internal override int Precedence
        {
            get
            {
                if (Kind == UnaryOperatorType.Not)
                    return NotPrecedence;
                return Kind == UnaryOperatorType.IsNull ? ComparePrecedence : UnaryPrecedence;
            }
        }

        internal override void Write(StringBuilder sb)
        {
            switch (Kind)
            {
                case UnaryOperatorType.Not:
                    sb.Append("Not ");
                    WriteOperand(sb, Operand, Precedence);
                    break;
                case UnaryOperatorType.IsNull:
                    WriteOperand(sb, Operand, Precedence + 1);
                    sb.Append(" Is Null");
                    break;
                default:
                    sb.Append('-');
                    WriteOperand(sb, Operand, Precedence);
                    break;
            }
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            switch (Kind)
            {
                case UnaryOperatorType.Not:
                    return !Operand.Fit(getValue);
                case UnaryOperatorType.IsNull:
                    return Operand.Evaluate(getValue) == null;
                default:
                    return CriteriaValues.Arithmetic(BinaryOperatorType.Minus, 0, Operand.Evaluate(getValue));
            }
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            Operand.CollectProperties(names);
        }
    }

    internal sealed class InOperator : CriteriaOperator
    {
        internal InOperator(CriteriaOperator operand, IList<CriteriaOperator> values)
        {
            Operand = operand;
            Values = values;
        }

        internal CriteriaOperator Operand { get; private set; }

        internal IList<CriteriaOperator> Values { get; private set; }

        internal override int Precedence
        {
            get { return ComparePrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            WriteOperand(sb, Operand, Precedence + 1);
            sb.Append(" In (");
            for (int i = 0; i < Values.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                WriteOperand(sb, Values[i], OrPrecedence);
            }
            sb.Append(')');
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object value = Operand.Evaluate(getValue);
            return Values.Any(v => CriteriaValues.AreEqual(value, v.Evaluate(getValue)));
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            Operand.CollectProperties(names);
            foreach (var value in Values)
                value.CollectProperties(names);
        }
    }

    internal sealed class BetweenOperator : CriteriaOperator
    {
        internal BetweenOperator(CriteriaOperator test, CriteriaOperator begin, CriteriaOperator end)
        {
            Test = test;
            Begin = begin;
            End = end;
        }

        internal CriteriaOperator Test { get; private set; }

        internal CriteriaOperator Begin { get; private set; }

        internal CriteriaOperator End { get; private set; }

        internal override int Precedence
        {
            get { return ComparePrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            WriteOperand(sb, Test, Precedence + 1);
            sb.Append(" Between(");
            WriteOperand(sb, Begin, OrPrecedence);
            sb.Append(", ");
            WriteOperand(sb, End, OrPrecedence);
            sb.Append(')');
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object value = Test.Evaluate(getValue);
            int? low = CriteriaValues.Compare(value, Begin.Evaluate(getValue));
            int? high = CriteriaValues.Compare(value, End.Evaluate(getValue));
            return low != null && high != null && low >= 0 && high <= 0;
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            Test.CollectProperties(names);
            Begin.CollectProperties(names);
            End.CollectProperties(names);
        }
    }

    internal sealed class FunctionOperator : CriteriaOperator
    {
        internal static readonly string[] Names = { "Contains", "StartsWith", "EndsWith", "IsNullOrEmpty", "IsNull", "Upper", "Lower", "Len", "Trim" };

        internal FunctionOperator(string name, IList<CriteriaOperator> arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        internal string Name { get; private set; }

        internal IList<CriteriaOperator> Arguments { get; private set; }

        internal override int Precedence
        {
            get { return PrimaryPrecedence; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Name).Append('(');
            for (int i = 0; i < Arguments.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                WriteOperand(sb, Arguments[i], OrPrecedence);
            }
            sb.Append(')');
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            var args = Arguments.Select(a => a.Evaluate(getValue)).ToList();
            switch (Name)
            {
                case "Contains":
                case "StartsWith":
                case "EndsWith":
                    if (args.Count != 2 || args[0] == null || args[1] == null)
                        return false;
                    string text = CriteriaValues.ToText(args[0]);
                    string part = CriteriaValues.ToText(args[1]);
                    if (Name == "Contains")
                        return text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (Name == "StartsWith")
                        return text.StartsWith(part, StringComparison.OrdinalIgnoreCase);
                    return text.EndsWith(part, StringComparison.OrdinalIgnoreCase);
                case "IsNullOrEmpty":
                    return args.Count == 0 || string.IsNullOrEmpty(CriteriaValues.ToText(args[0]));
                case "IsNull":
                    if (args.Count == 2)
                        return args[0] ?? args[1];
                    return args.Count == 0 || args[0] == null;
                case "Upper":
                    return args.Count == 0 || args[0] == null ? null : CriteriaValues.ToText(args[0]).ToUpper(CultureInfo.CurrentCulture);
                case "Lower":
                    return args.Count == 0 || args[0] == null ? null : CriteriaValues.ToText(args[0]).ToLower(CultureInfo.CurrentCulture);
                case "Len":
                    return args.Count == 0 || args[0] == null ? (object)null : CriteriaValues.ToText(args[0]).Length;
                default:
                    return args.Count == 0 || args[0] == null ? null : CriteriaValues.ToText(args[0]).Trim();
            }
        }

        internal override void CollectProperties(ICollection<string> names)
        {
            foreach (var argument in Arguments)
                argument.CollectProperties(names);
        }
    }

    /// <summary>Comparison and conversion rules used when criteria are evaluated.</summary>
    internal static class CriteriaValues
    {
        internal static object Normalize(object value)
        {
            return value == DBNull.Value ? null : value;
        }

        /// <summary>A DataTable value as the column's type: null for DBNull, and the enum value for an enum column
        /// (a DataTable keeps enum values as their underlying integers).</summary>
        internal static object FromColumn(System.Data.DataColumn column, object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (column.DataType.IsEnum && !(value is Enum))
                return Enum.ToObject(column.DataType, value);
            return value;
        }

        internal static bool IsNumeric(object value)
        {
            if (value == null || value is Enum)
                return false;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        internal static string ToText(object value)
        {
            value = Normalize(value);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static bool AreEqual(object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
                return left == null && right == null;
            int? order = Compare(left, right);
            return order != null ? order == 0 : Equals(left, right);
        }

        /// <summary>Orders two values after bringing them to one type; null when they can't be ordered.</summary>
        internal static int? Compare(object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
                return null;
            if (left is Enum || right is Enum)
            {
                Type enumType = left is Enum ? left.GetType() : right.GetType();
                object l = ToEnum(enumType, left);
                object r = ToEnum(enumType, right);
                if (l == null || r == null)
                    return string.Compare(ToText(left), ToText(right), StringComparison.OrdinalIgnoreCase);
                return Convert.ToInt64(l, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(r, CultureInfo.InvariantCulture));
            }
            if (IsNumeric(left) && IsNumeric(right))
            {
                if (left is double || left is float || right is double || right is float)
                    return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            }
            if (left.GetType() == right.GetType() && left is IComparable)
                return ((IComparable)left).CompareTo(right);
            object converted = ChangeType(right, left.GetType());
            if (converted != null && left is IComparable)
                return ((IComparable)left).CompareTo(converted);
            converted = ChangeType(left, right.GetType());
            if (converted != null && right is IComparable)
                return -((IComparable)right).CompareTo(converted);
            return string.CompareOrdinal(ToText(left), ToText(right));
        }

        internal static bool Like(string text, string pattern)
        {
            var regex = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(text, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        internal static object Arithmetic(BinaryOperatorType kind, object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
                return null;
            if (kind == BinaryOperatorType.Plus && (left is string || right is string))
                return ToText(left) + ToText(right);
            if (!IsNumeric(left) || !IsNumeric(right))
                return null;
            double l = Convert.ToDouble(left, CultureInfo.InvariantCulture);
            double r = Convert.ToDouble(right, CultureInfo.InvariantCulture);
            switch (kind)
            {
                case BinaryOperatorType.Plus:
                    return l + r;
                case BinaryOperatorType.Minus:
                    return l - r;
                case BinaryOperatorType.Multiply:
                    return l * r;
                case BinaryOperatorType.Divide:
                    return r == 0 ? (object)null : l / r;
                default:
                    return r == 0 ? (object)null : l % r;
            }
        }

        private static object ToEnum(Type enumType, object value)
        {
            if (value.GetType() == enumType)
                return value;
            var text = value as string;
            if (text != null)
            {
                try
                {
                    return Enum.Parse(enumType, text.Trim(), true);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
            if (IsNumeric(value))
                return Enum.ToObject(enumType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return null;
        }

        private static object ChangeType(object value, Type type)
        {
            try
            {
                if (type == typeof(Guid))
                    return value is string ? (object)new Guid((string)value) : null;
                if (type == typeof(DateTime) && value is string)
                    return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                if (type == typeof(TimeSpan) && value is string)
                    return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            return null;
        }
    }

    /// <summary>Reads criteria text: [Property], 'text', numbers, #date#, {guid}, True/False/null,
    /// = == &lt;&gt; != &lt; &lt;= &gt; &gt;=, And/&amp;&amp;, Or/||, Not/!, Is [Not] Null, [Not] Like, [Not] In (..),
    /// [Not] Between(.., ..), + - * / %, functions Contains/StartsWith/EndsWith/IsNullOrEmpty/IsNull/Upper/Lower/Len/Trim.</summary>
    internal sealed class CriteriaParser
    {
        private enum TokenKind
        {
            Property,
            Value,
            Identifier,
            Symbol,
            End
        }

        private sealed class Token
        {
            internal TokenKind Kind;
            internal string Text;
            internal object Value;
            internal int Position;
        }

        private readonly string text;
        private readonly List<Token> tokens = new List<Token>();
        private int index;

        internal CriteriaParser(string text)
        {
            this.text = text;
            Tokenize();
        }

        internal CriteriaOperator ParseAll()
        {
            CriteriaOperator result = ParseOr();
            if (Current.Kind != TokenKind.End)
                throw Error("Unexpected '" + Current.Text + "'");
            return result;
        }

        private Token Current
        {
            get { return tokens[index]; }
        }

        private Token Next
        {
            get { return tokens[Math.Min(index + 1, tokens.Count - 1)]; }
        }

        private FormatException Error(string message)
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "Criteria \"{0}\" at {1}: {2}.", text, Current.Position, message));
        }

        private static bool IsKeyword(Token token, string keyword)
        {
            return token.Kind == TokenKind.Identifier && string.Equals(token.Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool TakeKeyword(string keyword)
        {
            if (!IsKeyword(Current, keyword))
                return false;
            index++;
            return true;
        }

        private bool TakeSymbol(params string[] symbols)
        {
            if (Current.Kind != TokenKind.Symbol || !symbols.Contains(Current.Text))
                return false;
            index++;
            return true;
        }

        private void ExpectSymbol(string symbol)
        {
            if (!TakeSymbol(symbol))
                throw Error("'" + symbol + "' expected");
        }

        private CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (TakeKeyword("Or") || TakeSymbol("||"))
                operands.Add(ParseAnd());
            return operands.Count == 1 ? operands[0] : new GroupOperator(true, operands);
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (TakeKeyword("And") || TakeSymbol("&&"))
                operands.Add(ParseNot());
            return operands.Count == 1 ? operands[0] : new GroupOperator(false, operands);
        }

        private CriteriaOperator ParseNot()
        {
            if (TakeKeyword("Not") || TakeSymbol("!"))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            CriteriaOperator left = ParseAdditive();
            if (Current.Kind == TokenKind.Symbol)
            {
                BinaryOperatorType kind;
                switch (Current.Text)
                {
                    case "=":
                    case "==":
                        kind = BinaryOperatorType.Equal;
                        break;
                    case "<>":
                    case "!=":
                        kind = BinaryOperatorType.NotEqual;
                        break;
                    case "<":
                        kind = BinaryOperatorType.Less;
                        break;
                    case "<=":
                        kind = BinaryOperatorType.LessOrEqual;
                        break;
                    case ">":
                        kind = BinaryOperatorType.Greater;
                        break;
                    case ">=":
                        kind = BinaryOperatorType.GreaterOrEqual;
                        break;
                    default:
                        return left;
                }
                index++;
                return new BinaryOperator(left, ParseAdditive(), kind);
            }
            if (TakeKeyword("Is"))
            {
                bool negate = TakeKeyword("Not");
                if (!TakeKeyword("Null"))
                    throw Error("'Null' expected");
                CriteriaOperator isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return negate ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            bool not = false;
            if (IsKeyword(Current, "Not") && (IsKeyword(Next, "Like") || IsKeyword(Next, "In") || IsKeyword(Next, "Between")))
            {
                index++;
                not = true;
            }
            CriteriaOperator result = null;
            if (TakeKeyword("Like"))
                result = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like);
            else if (TakeKeyword("In"))
            {
                ExpectSymbol("(");
                result = new InOperator(left, ParseList());
            }
            else if (TakeKeyword("Between"))
            {
                ExpectSymbol("(");
                var bounds = ParseList();
                if (bounds.Count != 2)
                    throw Error("Between needs two values");
                result = new BetweenOperator(left, bounds[0], bounds[1]);
            }
            if (result == null)
                return left;
            return not ? new UnaryOperator(UnaryOperatorType.Not, result) : result;
        }

        private IList<CriteriaOperator> ParseList()
        {
            var items = new List<CriteriaOperator>();
            if (TakeSymbol(")"))
                return items;
            do
            {
                items.Add(ParseOr());
            }
            while (TakeSymbol(","));
            ExpectSymbol(")");
            return items;
        }

        private CriteriaOperator ParseAdditive()
        {
            CriteriaOperator left = ParseMultiplicative();
            while (Current.Kind == TokenKind.Symbol && (Current.Text == "+" || Current.Text == "-"))
            {
                var kind = Current.Text == "+" ? BinaryOperatorType.Plus : BinaryOperatorType.Minus;
                index++;
                left = new BinaryOperator(left, ParseMultiplicative(), kind);
            }
            return left;
        }

        private CriteriaOperator ParseMultiplicative()
        {
            CriteriaOperator left = ParseUnary();
            while (Current.Kind == TokenKind.Symbol && (Current.Text == "*" || Current.Text == "/" || Current.Text == "%"))
            {
                var kind = Current.Text == "*" ? BinaryOperatorType.Multiply : Current.Text == "/" ? BinaryOperatorType.Divide : BinaryOperatorType.Modulo;
                index++;
                left = new BinaryOperator(left, ParseUnary(), kind);
            }
            return left;
        }

        private CriteriaOperator ParseUnary()
        {
            if (TakeSymbol("-"))
            {
                CriteriaOperator operand = ParseUnary();
                var value = operand as OperandValue;
                if (value != null && value.Value is int)
                    return new OperandValue(-(int)value.Value);
                if (value != null && value.Value is long)
                    return new OperandValue(-(long)value.Value);
                if (value != null && value.Value is double)
                    return new OperandValue(-(double)value.Value);
                if (value != null && value.Value is decimal)
                    return new OperandValue(-(decimal)value.Value);
                return new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            TakeSymbol("+");
            return ParsePrimary();
        }

        private CriteriaOperator ParsePrimary()
        {
            Token token = Current;
            switch (token.Kind)
            {
                case TokenKind.Property:
                    index++;
                    return new OperandProperty(token.Text);
                case TokenKind.Value:
                    index++;
                    return new OperandValue(token.Value);
                case TokenKind.Symbol:
                    if (TakeSymbol("("))
                    {
                        CriteriaOperator inner = ParseOr();
                        ExpectSymbol(")");
                        return inner;
                    }
                    throw Error("Unexpected '" + token.Text + "'");
                case TokenKind.Identifier:
                    index++;
                    if (string.Equals(token.Text, "True", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(true);
                    if (string.Equals(token.Text, "False", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(false);
                    if (string.Equals(token.Text, "Null", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(null);
                    if (TakeSymbol("("))
                    {
                        string name = FunctionOperator.Names.FirstOrDefault(n => string.Equals(n, token.Text, StringComparison.OrdinalIgnoreCase));
                        if (name == null)
                            throw Error("Unknown function '" + token.Text + "'");
                        return new FunctionOperator(name, ParseList());
                    }
                    return new OperandProperty(token.Text);
                default:
                    throw Error("Unexpected end");
            }
        }

        private void Tokenize()
        {
            int i = 0;
            while (true)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                    i++;
                var token = new Token { Position = i };
                tokens.Add(token);
                if (i >= text.Length)
                {
                    token.Kind = TokenKind.End;
                    token.Text = string.Empty;
                    return;
                }
                char c = text[i];
                if (c == '[')
                {
                    int end = text.IndexOf(']', i + 1);
                    if (end < 0)
                        throw new FormatException("Criteria \"" + text + "\": ']' expected.");
                    token.Kind = TokenKind.Property;
                    token.Text = text.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (c == '\'')
                {
                    var value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                            throw new FormatException("Criteria \"" + text + "\": unterminated string.");
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                value.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        value.Append(text[i++]);
                    }
                    token.Kind = TokenKind.Value;
                    token.Text = value.ToString();
                    token.Value = token.Text;
                }
                else if (c == '#' || c == '{')
                {
                    int end = text.IndexOf(c == '#' ? '#' : '}', i + 1);
                    if (end < 0)
                        throw new FormatException("Criteria \"" + text + "\": unterminated literal.");
                    string literal = text.Substring(i + 1, end - i - 1);
                    token.Kind = TokenKind.Value;
                    token.Text = literal;
                    try
                    {
                        token.Value = c == '#' ? (object)DateTime.Parse(literal, CultureInfo.InvariantCulture) : new Guid(literal);
                    }
                    catch (FormatException)
                    {
                        throw new FormatException("Criteria \"" + text + "\": bad literal '" + literal + "'.");
                    }
                    i = end + 1;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                        i++;
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                    {
                        i++;
                        if (i < text.Length && (text[i] == '+' || text[i] == '-'))
                            i++;
                        while (i < text.Length && char.IsDigit(text[i]))
                            i++;
                    }
                    string number = text.Substring(start, i - start);
                    char suffix = i < text.Length ? char.ToLowerInvariant(text[i]) : '\0';
                    if ("mfdlu".IndexOf(suffix) >= 0 && suffix != '\0')
                        i++;
                    token.Kind = TokenKind.Value;
                    token.Text = number;
                    if (suffix == 'm')
                        token.Value = decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    else if (number.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 || suffix == 'f' || suffix == 'd')
                        token.Value = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                    else
                    {
                        long value = long.Parse(number, CultureInfo.InvariantCulture);
                        token.Value = value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        i++;
                    token.Kind = TokenKind.Identifier;
                    token.Text = text.Substring(start, i - start);
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    token.Kind = TokenKind.Symbol;
                    if (two == "==" || two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "&&" || two == "||")
                    {
                        token.Text = two;
                        i += 2;
                    }
                    else if ("=<>!()+-*/%,".IndexOf(c) >= 0)
                    {
                        token.Text = c.ToString();
                        i++;
                    }
                    else
                        throw new FormatException("Criteria \"" + text + "\": unexpected '" + c + "' at " + i + ".");
                }
            }
        }
    }
}
