/*
 * Shapes for the expression parser: functions over any number of doubles that return one result or
 * an array, and a read-only numeric value. Because of params, a caller can pass either a list of
 * arguments or an array.
 */
namespace TELVOZO.ExpressionParser
{
    public delegate double ExpressionDelegate(params double[] aParams);

    public delegate double[] MultiResultDelegate(params double[] aParams);

    public interface IValue
    {
        double Value { get; }
    }
}
