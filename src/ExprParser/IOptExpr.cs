using System;
using System.Collections.Generic;
namespace ExprParser
{
    /// <summary>
    /// Оптимизированное выражение
    /// </summary>
    public interface IOptExpr
    {
        IOptExpr Optimize();
        bool IsSame(IOptExpr oe);
        void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S);
        IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
        IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
        IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no);
        IOptExpr ReplaceVar(string vn, OptExprBase oe);
        void ClampLists();
        IEnumerable<Action> GetCalc();
    }

    public interface IOptFuncExpr : IOptExpr { }

    public interface IOptPlusExpr : IOptExpr
    {
        IEnumerable<OptExprBase> GetPositive();
    }

    public interface IOptMltExpr : IOptExpr
    {
        IEnumerable<OptExprBase> GetPositive();
        IEnumerable<OptExprBase> GetNegative();
    }

    public interface IOptPowExpr : IOptExpr
    {
        IEnumerable<OptExprBase> GetPositive();
    }

    public interface IOptLiteralExpr { }

    public interface IOptSimpleExpr { }

    public interface IOptVarExpr { }

    /// <summary>
    /// Вычисление всего выражения
    /// </summary>
    public delegate void CalcAction();
}
