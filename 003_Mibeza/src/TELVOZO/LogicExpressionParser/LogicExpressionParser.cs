// Stand-in for TELVOZO's LogicExpressionParser: parses logic and number expressions into a tree that is evaluated on demand.
using System;
using System.Collections.Generic;
using System.Globalization;
using TELVOZO.ExpressionParser;

namespace TELVOZO.LogicExpressionParser
{
    /// <summary>
    /// One node of a parsed expression. Every value is a number; as a logic result any number
    /// other than 0 is true, and comparisons and logic operators give 1 or 0.
    /// </summary>
    public class ValueProvider : ILogicResult, INumberProvider
    {
        /// <summary>
        /// Variable passes null here and overrides GetNumber, so this delegate is only called for
        /// the other nodes.
        /// </summary>
        private readonly Func<double> mGet;

        public ValueProvider(Func<double> aGet)
        {
            mGet = aGet;
        }

        public virtual double GetNumber()
        {
            return mGet();
        }

        public bool GetResult()
        {
            // NaN is not equal to 0, so a NaN result also counts as true.
            return GetNumber() != 0;
        }
    }

    /// <summary>
    /// A name in an expression that is neither a constant, a function nor true/false. It reads 0
    /// (false) until it is set.
    /// </summary>
    public class Variable : ValueProvider
    {
        /// <summary>
        /// Defaults to 0, which is why an unset variable reads false.
        /// </summary>
        private double mValue;

        public Variable() : base(null)
        {
        }

        public override double GetNumber()
        {
            return mValue;
        }

        public void Set(bool aValue)
        {
            mValue = aValue ? 1 : 0;
        }
    }

    /// <summary>
    /// A parsed expression with its variables; the indexer gives the variable of that name,
    /// adding it when the expression does not use it.
    /// </summary>
    public class LogicExpression : ValueProvider
    {
        /// <summary>
        /// May be the same dictionary that other expressions were parsed with, so a variable set
        /// through one expression changes in all of them.
        /// </summary>
        private readonly Dictionary<string, Variable> variables;

        public LogicExpression(Func<double> aRoot, Dictionary<string, Variable> aVariables) : base(aRoot)
        {
            variables = aVariables;
        }

        public Variable this[string aName]
        {
            get
            {
                // Adding on a miss is also how ParseAtom registers each unknown name it meets;
                // ExpressionParser.Evaluate then finds such names in its dictionary and throws.
                if (!variables.TryGetValue(aName, out Variable variable))
                {
                    variable = new Variable();
                    variables[aName] = variable;
                }
                return variable;
            }
        }
    }

    /// <summary>
    /// Parses expressions with numbers, + - * / % ^, unary minus, brackets, comparisons
    /// (== != &lt; &gt; &lt;= &gt;=), and/or/not (&amp;&amp; || !), true/false, constants,
    /// functions and variables. Names are letters, digits, '_' and '.', not starting with a digit.
    /// Errors throw a FormatException.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Looked up while parsing, so a function or constant added after Parse has no effect on
        /// that expression; a constant's delegate is still called at each evaluation.
        /// </summary>
        public readonly Dictionary<string, ExpressionDelegate> functions = new Dictionary<string, ExpressionDelegate>();
        public readonly Dictionary<string, Func<double>> constants = new Dictionary<string, Func<double>>();

        /// <summary>
        /// Cursor state for the parse in progress, reset by each call to Parse.
        /// </summary>
        private string mText;
        private int mPos;
        private LogicExpression mExpression;

        /// <summary>
        /// aVariables (null for a new set) holds the variables, shared with other expressions
        /// parsed with the same dictionary.
        /// </summary>
        public LogicExpression Parse(string aExpression, Dictionary<string, Variable> aVariables)
        {
            mText = aExpression ?? "";
            mPos = 0;
            ValueProvider root = null;
            // The root lambda reads root when it is evaluated, so root can be assigned after the
            // expression exists; it has to exist first because ParseAtom registers variables on it
            // through mExpression.
            LogicExpression expression = new LogicExpression(() => root.GetNumber(), aVariables ?? new Dictionary<string, Variable>());
            mExpression = expression;
            root = ParseOr();
            // Peek skips trailing whitespace, so "1 " is accepted, but "1 2" stops after 1 and
            // throws Unexpected '2' at 2.
            if (Peek() != '\0')
            {
                throw Error("Unexpected '" + mText[mPos] + "'");
            }
            return expression;
        }

        private ValueProvider ParseOr()
        {
            ValueProvider left = ParseAnd();
            // Precedence rises down the chain: or, and, not, comparison, + -, * / %, unary and ^,
            // then atoms; each loop makes its operator left-associative.
            while (Accept("||") || Accept("or"))
            {
                ValueProvider a = left, b = ParseAnd();
                // The operands are copied into a and b because left is reassigned; a lambda
                // capturing left would end up reading itself. || short-circuits, so b is skipped
                // when a is true.
                left = new ValueProvider(() => a.GetResult() || b.GetResult() ? 1 : 0);
            }
            return left;
        }

        private ValueProvider ParseAnd()
        {
            ValueProvider left = ParseNot();
            while (Accept("&&") || Accept("and"))
            {
                ValueProvider a = left, b = ParseNot();
                left = new ValueProvider(() => a.GetResult() && b.GetResult() ? 1 : 0);
            }
            return left;
        }

        private ValueProvider ParseNot()
        {
            // The "!=" check keeps that operator from being split into a not and a stray '='.
            bool bang = Peek() == '!' && !At("!=");
            if (bang)
            {
                mPos++;
            }
            // Not recurses on itself, so "!!x" is x, and it binds tighter than and/or but looser
            // than a comparison: "!a == b" is !(a == b).
            if (bang || Accept("not"))
            {
                ValueProvider a = ParseNot();
                return new ValueProvider(() => a.GetResult() ? 0 : 1);
            }
            return ParseComparison();
        }

        private ValueProvider ParseComparison()
        {
            ValueProvider a = ParseSum();
            Func<double, double, bool> compare = null;
            // Two-character operators are tried first, so "<=" is never read as "<". Only one
            // comparison is taken: in "1<2<3" the second '<' is left over and Parse throws.
            if (Accept("=="))
            {
                compare = (x, y) => x == y;
            }
            else if (Accept("!="))
            {
                compare = (x, y) => x != y;
            }
            else if (Accept("<="))
            {
                compare = (x, y) => x <= y;
            }
            else if (Accept(">="))
            {
                compare = (x, y) => x >= y;
            }
            else if (Accept("<"))
            {
                compare = (x, y) => x < y;
            }
            else if (Accept(">"))
            {
                compare = (x, y) => x > y;
            }
            if (compare == null)
            {
                return a;
            }
            ValueProvider b = ParseSum();
            // Compares exact doubles, so 0.1+0.2 == 0.3 gives 0.
            return new ValueProvider(() => compare(a.GetNumber(), b.GetNumber()) ? 1 : 0);
        }

        private ValueProvider ParseSum()
        {
            ValueProvider left = ParseProduct();
            while (true)
            {
                // Same copy as in ParseOr. "5-2-1" builds (5-2)-1, which is 2.
                ValueProvider a = left;
                if (Accept("+"))
                {
                    ValueProvider b = ParseProduct();
                    left = new ValueProvider(() => a.GetNumber() + b.GetNumber());
                }
                else if (Accept("-"))
                {
                    ValueProvider b = ParseProduct();
                    left = new ValueProvider(() => a.GetNumber() - b.GetNumber());
                }
                else
                {
                    return left;
                }
            }
        }

        private ValueProvider ParseProduct()
        {
            ValueProvider left = ParseUnary();
            while (true)
            {
                ValueProvider a = left;
                if (Accept("*"))
                {
                    ValueProvider b = ParseUnary();
                    left = new ValueProvider(() => a.GetNumber() * b.GetNumber());
                }
                else if (Accept("/"))
                {
                    ValueProvider b = ParseUnary();
                    // Double arithmetic never throws here: 1/0 is infinity, and 0/0 and 5%0 are
                    // NaN.
                    left = new ValueProvider(() => a.GetNumber() / b.GetNumber());
                }
                else if (Accept("%"))
                {
                    ValueProvider b = ParseUnary();
                    left = new ValueProvider(() => a.GetNumber() % b.GetNumber());
                }
                else
                {
                    return left;
                }
            }
        }

        /// <summary>
        /// Unary minus binds looser than ^, so -2^2 is -4; ^ is right-associative.
        /// </summary>
        private ValueProvider ParseUnary()
        {
            // Minus recurses before the atom, so -2^2 is -(2^2) = -4. The exponent is parsed with
            // ParseUnary, so 2^3^2 is 2^9 = 512 and 2^-1 is 0.5.
            if (Accept("-"))
            {
                ValueProvider a = ParseUnary();
                return new ValueProvider(() => -a.GetNumber());
            }
            if (Accept("+"))
            {
                return ParseUnary();
            }
            ValueProvider left = ParseAtom();
            if (Accept("^"))
            {
                ValueProvider b = ParseUnary();
                return new ValueProvider(() => Math.Pow(left.GetNumber(), b.GetNumber()));
            }
            return left;
        }

        private ValueProvider ParseAtom()
        {
            char c = Peek();
            if (Accept("("))
            {
                // Brackets restart at ParseOr, so logic and comparisons can be nested in them.
                ValueProvider inner = ParseOr();
                Expect(")");
                return inner;
            }
            int start = mPos;
            // c comes from Peek, which has already skipped whitespace, so start is the number's
            // first character. Digits and dots are taken greedily: ".5" parses, "1.2.3" throws Bad
            // number, and "1e3" stops before 'e'.
            if (char.IsDigit(c) || c == '.')
            {
                while (mPos < mText.Length && (char.IsDigit(mText[mPos]) || mText[mPos] == '.'))
                {
                    mPos++;
                }
                if (!double.TryParse(mText.Substring(start, mPos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double number))
                {
                    throw Error("Bad number");
                }
                return new ValueProvider(() => number);
            }
            if (!char.IsLetter(c) && c != '_')
            {
                throw Error(c == '\0' ? "Unexpected end" : "Unexpected '" + c + "'");
            }
            // Dots are name characters, so "a.b" is one name.
            while (mPos < mText.Length && IsNameChar(mText[mPos]))
            {
                mPos++;
            }
            string name = mText.Substring(start, mPos - start);
            // Accept skips whitespace first, so "f (x)" is a call too.
            if (Accept("("))
            {
                if (!functions.TryGetValue(name, out ExpressionDelegate function))
                {
                    throw Error("Unknown function '" + name + "'");
                }
                List<ValueProvider> arguments = new List<ValueProvider>();
                // "f()" calls the function with an empty array.
                if (!Accept(")"))
                {
                    do
                    {
                        arguments.Add(ParseOr());
                    }
                    while (Accept(","));
                    Expect(")");
                }
                // The arguments are evaluated again, left to right, into a new array on every
                // evaluation.
                return new ValueProvider(() => function(arguments.ConvertAll(x => x.GetNumber()).ToArray()));
            }
            // Checked before the constants, so a constant named "true" or "False" is never
            // reached. Of the two words only "true" has four letters, so it gives 1 and "false"
            // gives 0.
            if (name.Equals("true", StringComparison.OrdinalIgnoreCase) || name.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                double value = name.Length == 4 ? 1 : 0;
                return new ValueProvider(() => value);
            }
            if (constants.TryGetValue(name, out Func<double> constant))
            {
                return new ValueProvider(constant);
            }
            // Anything else becomes a variable; the same name always returns the same Variable
            // from the dictionary.
            return mExpression[name];
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.';
        }

        private char Peek()
        {
            while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))
            {
                mPos++;
            }
            return mPos < mText.Length ? mText[mPos] : '\0';
        }

        private bool At(string aToken)
        {
            // Case-insensitive, so "AND", "Or" and "NOT" match too; a remainder shorter than the
            // token does not match.
            return string.Compare(mText, mPos, aToken, 0, aToken.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Takes the token if it is next; a word (and, or, not) only when no name character
        /// follows it.
        /// </summary>
        private bool Accept(string aToken)
        {
            Peek();
            if (!At(aToken))
            {
                return false;
            }
            int end = mPos + aToken.Length;
            // A word needs a boundary after it: in "orange" the "or" is not taken, and the whole
            // word is read as a name.
            if (char.IsLetter(aToken[0]) && end < mText.Length && IsNameChar(mText[end]))
            {
                return false;
            }
            mPos = end;
            return true;
        }

        private void Expect(string aToken)
        {
            if (!Accept(aToken))
            {
                throw Error("Expected '" + aToken + "'");
            }
        }

        private FormatException Error(string aMessage)
        {
            // mPos is where the cursor stood when the error was found.
            return new FormatException(aMessage + " at " + mPos + " in \"" + mText + "\"");
        }
    }
}
