// Stand-in for the expression language of MvvmCross' Tibet bindings, as far as the app's Bi.nd
// texts use it: property paths, 'string' literals, !, ||, + (concatenation), parentheses and
// And(...). As a multi-value converter it evaluates the expression over the values of its paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace MvvmCross.Forms.Bindings
{
    public class MvxBindingExpression : IMultiValueConverter
    {
        private readonly string _text;
        private readonly Func<object[], object> _evaluate;
        private int _position;

        private MvxBindingExpression(string text)
        {
            _text = text;
            _evaluate = ParseOr();
            SkipSpaces();
            if (_position < _text.Length)
                throw Error("unexpected text");
        }

        /// <summary>The paths the expression reads, in the order of the converter's values.</summary>
        public IList<string> Paths { get; } = new List<string>();

        /// <summary>The path, when the whole expression is one property path.</summary>
        public string PlainPath { get; private set; }

        public static MvxBindingExpression Parse(string text)
        {
            return new MvxBindingExpression(text.Trim());
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var value = _evaluate(values.Select(v => v == BindableProperty.UnsetValue ? null : v).ToArray());
            if (targetType == typeof(bool))
                return IsTrue(value);
            if (targetType == typeof(string))
                return value?.ToString();
            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Bi.nd expressions bind one way");
        }

        private Func<object[], object> ParseOr()
        {
            var left = ParseAdd();
            while (Accept("||"))
            {
                var l = left;
                var r = ParseAdd();
                left = v => IsTrue(l(v)) || IsTrue(r(v));
            }
            return left;
        }

        private Func<object[], object> ParseAdd()
        {
            var left = ParseUnary();
            while (Accept("+"))
            {
                var l = left;
                var r = ParseUnary();
                // Always joins the two values as text, with a null giving nothing; Tibet's + adds
                // the values when both are numbers.
                left = v => $"{l(v)}{r(v)}";
            }
            return left;
        }

        private Func<object[], object> ParseUnary()
        {
            if (Accept("!"))
            {
                var operand = ParseUnary();
                return v => !IsTrue(operand(v));
            }
            return ParsePrimary();
        }

        private Func<object[], object> ParsePrimary()
        {
            SkipSpaces();
            if (Accept("("))
            {
                var inner = ParseOr();
                Expect(")");
                return inner;
            }

            // Only single-quoted text without escapes is read as a literal, while Tibet also reads
            // double-quoted strings.
            if (_position < _text.Length && _text[_position] == '\'')
            {
                var end = _text.IndexOf('\'', _position + 1);
                if (end < 0)
                    throw Error("unterminated string");
                var literal = _text.Substring(_position + 1, end - _position - 1);
                _position = end + 1;
                return v => literal;
            }

            var startOfName = _position;
            // Digits count as part of a name, so a number such as 1 becomes a property path here
            // instead of a number literal as in Tibet.
            while (_position < _text.Length && (char.IsLetterOrDigit(_text[_position]) || _text[_position] == '_' || _text[_position] == '.'))
                _position++;
            var name = _text.Substring(startOfName, _position - startOfName);
            if (name.Length == 0)
                throw Error("expected a value");

            if (Accept("("))
                return ParseFunction(name);

            var index = Paths.IndexOf(name);
            if (index < 0)
            {
                index = Paths.Count;
                Paths.Add(name);
            }
            PlainPath = startOfName == 0 && _position == _text.Length ? name : null;
            return v => v[index];
        }

        private Func<object[], object> ParseFunction(string name)
        {
            var arguments = new List<Func<object[], object>>();
            if (!Accept(")"))
            {
                do
                    arguments.Add(ParseOr());
                while (Accept(","));
                Expect(")");
            }

            // And is the only function this stub knows, while Tibet offers many more value
            // combiners.
            if (name != "And")
                throw Error($"unknown function {name}");
            return v => arguments.All(a => IsTrue(a(v)));
        }

        private static bool IsTrue(object value)
        {
            return value is bool b ? b : value != null;
        }

        private bool Accept(string token)
        {
            SkipSpaces();
            if (string.CompareOrdinal(_text, _position, token, 0, token.Length) != 0)
                return false;
            _position += token.Length;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
                throw Error($"expected {token}");
        }

        private void SkipSpaces()
        {
            while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
                _position++;
        }

        private FormatException Error(string message)
        {
            return new FormatException($"Bi.nd expression \"{_text}\" at {_position}: {message}");
        }
    }
}
