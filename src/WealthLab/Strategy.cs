using System;
using System.Collections.Generic;
using System.IO;

namespace WealthLab
{
    public enum StrategyType
    {
        CSharp, Rule, ChartScript, Compiled, Backtest, Advice, Custom, Pattern,
        Rules = Rule,
        Combination = ChartScript
    }

    public class Strategy
    {
        public Strategy()
        {
            Name = ""; Code = ""; References = ""; DataSetName = ""; Symbol = ""; FileName = ""; Folder = ""; ID = ""; Description = "";
            DataScale = new BarDataScale(BarScale.Daily, 0);
            PositionSize = new PositionSize(PosSizeMode.Dollar, 10000);
            DataRange = new DataRange(0);
        }

        public StrategyType StrategyType { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string References { get; set; }
        public BarDataScale DataScale { get; set; }
        public PositionSize PositionSize { get; set; }
        public DataRange DataRange { get; set; }
        public string DataSetName { get; set; }
        public string Symbol { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }

        public static Strategy FromFile(string fileName)
        {
            throw new FileNotFoundException(fileName);
        }
    }

    public class StrategyManager
    {
        public StrategyManager(string folder)
        {
            Strategies = new List<Strategy>();
        }

        public List<Strategy> Strategies { get; private set; }
        public bool LoadStrategyParameters(Strategy s, WealthScript ws) { return false; }
        public void SaveParameterValues(Strategy s, WealthScript ws) { }
    }

    public class StrategyParameter
    {
        public void Reset() { }
    }

    public abstract class WealthScript
    {
        public const string TemplateCode = "";
        public readonly List<StrategyParameter> Parameters = new List<StrategyParameter>();
    }

    public class StrategyExecutor
    {
        public StrategyExecutor()
        {
            PosSize = new PositionSize(PosSizeMode.Dollar, 10000);
        }

        public PositionSize PosSize { get; set; }
    }

    public class Optimization
    {
        public void UpdateRunsRequired() { }
    }
}
