/*
 * Turns three parallel string arrays from a built-in self test into one record per step.
 */
using System.Collections.Generic;

namespace TalmeLia.Models.SystemLogReport
{
    public class BistData
    {
        public BistData(string[] names, string[] results, string[] datas)
        {
            var tests = new List<BistDataTest>();
            // The names array sets the count. The results and datas arrays must be at least as
            // long, or this throws IndexOutOfRangeException; any extra entries are ignored.
            for (int i = 0; i < names.Length; i++)
            {
                tests.Add(new BistDataTest(names[i], results[i], datas[i]));
            }
            Tests = tests.ToArray();
        }

        public BistDataTest[] Tests { get; private set; }
    }

    public class BistDataTest
    {
        public string StepName { get; private set; }
        public string Result { get; private set; }
        public string Data { get; private set; }

        public BistDataTest(string stepName, string result, string data)
        {
            StepName = stepName;
            Result = result;
            Data = data;
        }
    }
}
