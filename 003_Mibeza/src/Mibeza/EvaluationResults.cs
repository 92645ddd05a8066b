/*
 * Keeps one static map of answers keyed by string and turns it into a percentage. Add stores
 * entries, CalculateResults scores them and Clear empties the map.
 */
using System.Collections.Generic;

namespace Mibeza
{
    public static class EvaluationResults
    {
        public static Dictionary<string, string> results = new Dictionary<string, string>();

        public static float CalculateResults()
        {
            int howManyYes = 0;
            int howManyNo = 0;

            foreach (var result in results)
            {
                // Values that do not parse as integers are ignored. Any integer other than 1
                // counts as a no.
                if (int.TryParse(result.Value, out int resultInt))
                {
                    if (resultInt == 1)
                        howManyYes++;
                    else
                        howManyNo++;
                }
            }

            // Example: values "1", "0", "1" and "x" give 2 yes and 1 no, so 2/3*100 ≈ 66.7. With
            // no integer values this is 0/0 in float, which gives NaN.
            return (float)howManyYes / (howManyYes + howManyNo) * 100;
        }

        public static void Add(string key, string value)
        {
            // Dictionary.Add throws on a repeated key, so each key can be added only once between
            // clears.
            results.Add(key, value);
        }

        public static void Clear()
        {
            results.Clear();
        }
    }
}
