// Stand-in for TELVOZO's ExpressionParser: evaluates number expressions with the constants and functions handed in.
using System;
using System.Collections.Generic;
using System.Linq;
using TELVOZO.LogicExpressionParser;

namespace TELVOZO.ExpressionParser
{
    /// <summary>
    /// Numbers, + - * / % ^, unary minus, brackets, comparisons (1 or 0), constants read at each
    /// evaluation and functions; a name that is neither throws a FormatException.
    /// </summary>
    public class ExpressionParser
    {
        private readonly Parser mParser = new Parser();

        public void AddConst(string aName, Func<double> aValue)
        {
            mParser.constants[aName] = aValue;
        }

        public void AddFunc(string aName, ExpressionDelegate aFunc)
        {
            mParser.functions[aName] = aFunc;
        }

        public double Evaluate(string aExpression)
        {
            Dictionary<string, Variable> unknown = new Dictionary<string, Variable>();
            LogicExpression expression = mParser.Parse(aExpression, unknown);
            if (unknown.Count > 0)
            {
                throw new FormatException("Unknown name '" + unknown.Keys.First() + "' in \"" + aExpression + "\"");
            }
            return expression.GetNumber();
        }
    }
}
