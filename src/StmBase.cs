/*
 * Base for script statements: building them from text, loading them by a leading type byte,
 * exposing per-statement calc actions, and optimisation hooks that by default return the statement
 * unchanged. Static helpers convert values to strings, numbers and range-checked ints.
 */
namespace StmParser
{
  using ExprParser;
  using StmParser;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;

  public abstract partial class StmBase
  {
    internal static NumberFormatInfo NumFormat = new NumberFormatInfo();
    internal static List<Type> SupportedTypes = new List<Type>();
    public StmBlock Block;
    public Script ParentScript;
    #region Calc
    public abstract IEnumerable<Action<ExecutingContext>> GetCalc();
    #endregion

    #region Save/Load
    public abstract void Save(BinaryWriter bw);

    public static StmBase Load(BinaryReader br, StmBlock[] sbs)
    {
      // 0 is an expression statement, 1 an operator and 2 a directive; any other byte throws.
      byte tp = br.ReadByte();
      switch (tp)
      {
        case 0:
          return ExprStm.Load(br, sbs);
        case 1:
          return OperStmBase.Load(br, sbs);
        case 2:
          return DrctStmBase.Load(br, sbs);

        default:
          throw new InvalidStmTException(tp);
      }
    }
    #endregion

    public void Initialize()
    {
    }

    public StmBase() => Initialize();

    #region Optimize
    public virtual StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
    {
      return this;
    }

    public virtual StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
      return this.Optimize(nvn, svn);
    }
    #endregion
    #region Vars
    public virtual OptExprWrapper[] FindVarUsages(string vn) => new OptExprWrapper[0];
    #endregion

    public static StmBase FromString(StmBlock sb, string s, string[] par)
    {
      StmBase res;
      // A leading '!' marks a directive; otherwise an '=' in the first part selects an expression
      // statement. par must be non-empty unless the text starts with '!'.
      if (s.StartsWith("!"))
        res = DrctStmBase.FromString(sb, s);
      else if (par[0].Contains("="))
        res = new ExprStm(sb, s);
      else
        res = OperStmBase.FromString(sb, par);

      // The factories may return null, so ownership is set only on a real statement.
      if (res != null)
      {
        res.Block = sb;
        res.ParentScript = sb.ParentScript;
      }

      return res;
    }

    public static string ObjToStr(object o) => OptExprBase.ObjToStr(o);
    public static double ObjToNum(object o) => OptExprBase.ObjToNum(o);
    
    public static int NumToInt(object context, double n)
    {
      if (double.IsNaN(n) || double.IsInfinity(n))
        throw new CannotConvertToIntException(context, n);
      // BigInteger truncates toward zero, so 2.9 gives 2 and -2.9 gives -2, while 3e9 is finite
      // but exceeds int.MaxValue and throws.
      var big = new System.Numerics.BigInteger(n);
      if ((big < int.MinValue) || (big > int.MaxValue))
        throw new CannotConvertToIntException(context, big);
      return (int)big;
    }
  }

}
