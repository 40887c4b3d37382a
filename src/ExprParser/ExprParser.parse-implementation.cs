namespace ExprParser_implementation______
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using ExprParser;

  public enum ArithOp { none, plus, minus, mlt, divide, pow }

  public delegate void FallbackHandler();

  public static class ExprParser_implementation______
  {
    /// <summary>
    /// Позиция (с 1) следующего символа c, начиная с from, в обход вложенных (), [] и "…" (внутри "…" - без вложенности); за концом строки, если его нет
    /// </summary>
    public static int FindNext(this string s, int from, char c)
    {
      for (var i = from; i <= s.Length; i++)
      {
        var ch = s[i - 1];
        if (ch == c)
          return i;
        if (c == '"')
          continue;
        if (ch == '(')
          i = s.FindNext(i + 1, ')');
        else if (ch == '[')
          i = s.FindNext(i + 1, ']');
        else if (ch == '"')
          i = s.FindNext(i + 1, '"');
      }
      return s.Length + 1;
    }

    /// <summary>
    /// Делит строку по delim вне "…", () и []; не больше count частей, -1 - без ограничения
    /// </summary>
    public static string[] SmartSplit(this string s, string delim, int count)
    {
      var res = new List<string>();
      var start = 0;
      for (var i = s.FindNext(1, delim[0]); i <= s.Length && res.Count + 1 != count; i = s.FindNext(i + 1, delim[0]))
        if (string.CompareOrdinal(s, i - 1, delim, 0, delim.Length) == 0)
        {
          res.Add(s.Substring(start, i - 1 - start));
          start = i - 1 + delim.Length;
          i = start;
        }
      res.Add(s.Substring(start));
      return res.ToArray();
    }

    /// <summary>
    /// Операнд text[c.Start..c.End]: число, "строка", (выражение), функция(параметры) или переменная
    /// </summary>
    public static Expr GetSimpleExpr(string text, ExprCoord c)
    {
      if (c.Start > c.End)
        throw new EmptyExprException(text, c.Start);
      var s = text.Substring(c.Start - 1, c.End - c.Start + 1);
      if (s[0] == '"')
      {
        if (text.FindNext(c.Start + 1, '"') != c.End)
          throw new CanNotParseException(text, c.Start);
        return new SLiteralExpr(s.Substring(1, s.Length - 2));
      }
      var bracket = s.IndexOfAny(new[] { '(', '[' });
      if (bracket != -1 && s[bracket] == '(')
      {
        if (text.FindNext(c.Start + bracket + 1, ')') != c.End)
          throw new CanNotParseException(text, c.Start);
        if (bracket == 0)
          return Expr.FromString(text, c.Start + 1, c.End - 1);
        return new FuncExpr(s.Remove(bracket), s.Substring(bracket + 1, s.Length - bracket - 2).SmartSplit(",", -1));
      }
      if (PABCSystem_implementation______.PABCSystem_implementation______.IsDigit(s[0]))
      {
        double val;
        if (!double.TryParse(s, System.Globalization.NumberStyles.Float, Expr.NumberFormat, out val))
          throw new CanNotParseException(text, c.Start);
        return new NLiteralExpr(val);
      }
      return new VarExpr(s);
    }

    /// <summary>
    /// Дерево выражения по приоритету: ^ выше * /, * / выше + -
    /// </summary>
    public static Expr ParseOrderedOps(string text, List<ExprCoord> coords)
    {
      var operands = coords.ConvertAll(new OperandSource(text).GetOperand);
      var plus = new PlusExpr();
      MltExpr mlt = null;
      PowExpr pow = null;
      foreach (var op in operands)
      {
        if (op.Item1 == ArithOp.pow)
        {
          pow.Positive.Add(op.Item2);
          continue;
        }
        pow = new PowExpr();
        pow.Positive.Add(op.Item2);
        if (op.Item1 == ArithOp.mlt || op.Item1 == ArithOp.divide)
        {
          (op.Item1 == ArithOp.mlt ? mlt.Positive : mlt.Negative).Add(pow);
          continue;
        }
        mlt = new MltExpr();
        mlt.Positive.Add(pow);
        (op.Item1 == ArithOp.minus ? plus.Negative : plus.Positive).Add(mlt);
      }
      return Simplify(plus);
    }

    /// <summary>
    /// Убирает из дерева суммы, произведения и степени из одного операнда
    /// </summary>
    internal static Expr Simplify(Expr e)
    {
      var ce = e as ComplexExpr;
      if (ce == null)
        return e;
      ce.Positive = ce.Positive.ConvertAll(Simplify);
      ce.Negative = ce.Negative.ConvertAll(Simplify);
      return ce.Positive.Count == 1 && ce.Negative.Count == 0 ? ce.Positive[0] : ce;
    }

    public static IOptFuncExpr LoadFunc(BinaryReader br, byte sub_t, double[] nv, string[] sv, object[] ov)
    {
      switch (sub_t)
      {
        case 1: return new OptFunc_Length(br, nv, sv, ov);
        case 2: return new OptFunc_Num(br, nv, sv, ov);
        case 3: return new OptFunc_KeyCode(br, nv, sv, ov);
        case 4: return new OptFunc_DeflyNum(br, nv, sv, ov);
        case 5: return new OptFunc_Str(br, nv, sv, ov);
        case 6: return new OptFunc_CutStr(br, nv, sv, ov);
        default: throw new InvalidFuncTException(sub_t);
      }
    }
  }

  /// <summary>
  /// Вычисления параметров функции, затем её собственное
  /// </summary>
  public abstract class CalcEnumeratorBase : IEnumerable<Action>
  {
    protected abstract IEnumerable<Action> Steps();
    public IEnumerator<Action> GetEnumerator() => Steps().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class LengthCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_Length func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }

  public sealed class NumCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_Num func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }

  public sealed class KeyCodeCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_KeyCode func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }

  public sealed class DeflyNumCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_DeflyNum func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }

  public sealed class StrCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_Str func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }

  public sealed class CutStrCalcEnumerator : CalcEnumeratorBase
  {
    public OptFunc_CutStr func;
    protected override IEnumerable<Action> Steps() => func.GetParamCalcs().Append(func.Calc);
  }
}

namespace ExprParser
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Вычисления оснований и показателей степени, затем её собственное
  /// </summary>
  public sealed class CalcSequence : ExprParser_implementation______.CalcEnumeratorBase
  {
    public OptNPowExpr pow;
    protected override IEnumerable<Action> Steps() => pow.Positive.SelectMany(a => a.GetCalc()).Append(pow.Calc);
  }
}
