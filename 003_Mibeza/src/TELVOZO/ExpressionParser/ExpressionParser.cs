// Stand-in for TELVOZO's ExpressionParser: evaluates number expressions with the constants and functions handed in.
using System;
using System.Collections.Generic;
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
            foreach (string name in unknown.Keys)
            {
                throw new FormatException("Unknown name '" + name + "' in \"" + aExpression + "\"");
            }
            return expression.GetNumber();
        }
    }
}
