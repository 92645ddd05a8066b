/*
 * Contracts for the logic expression parser. ICommandParser follows the Try pattern: it returns
 * whether it handled the command and gives a ValueProvider through out, which must be assigned
 * even when it returns false. The other two interfaces supply a boolean result and a numeric
 * result.
 */
namespace TELVOZO.LogicExpressionParser
{
    public interface ICommandParser
    {
        bool Parse(Parser aParser, string aCommand, out ValueProvider aResult);
    }

    public interface ILogicResult
    {
        bool GetResult();
    }

    public interface INumberProvider
    {
        double GetNumber();
    }
}
