/*
 * Turns a parsed expression tree into an optimisable tree and wraps it for execution. GetOptExpr
 * dispatches on each node's type and recurses through sum, product and power operands and function
 * arguments, while variable nodes append their names to var_names as they are met.
 * GetOptExprWrapper runs that conversion, applies an optional transform, binds variables into slot
 * arrays and chains the tree's calc actions into one entry point. Only the constructor and
 * ResetVarNames clear var_names, so a converter reused for several wrappers keeps names from
 * earlier conversions.
 */
namespace ExprParser_implementation______
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ExprParser;
  
  public sealed class OptConverter
  {
    /// <summary>
    /// Keys must be lower case, because GetOptFuncExpr lowercases the called name before lookup; an
    /// entry such as "Len" could never match.
    /// </summary>
    internal static Dictionary<string, Func<OptExprBase[], IOptFuncExpr>> FuncTypes = new Dictionary<string, Func<OptExprBase[], IOptFuncExpr>>()
    {
      { "length", CreateLengthFunc },
      { "num", CreateNumFunc },
      { "keycode", CreateKeyCodeFunc },
      { "deflynum", CreateDeflyNumFunc },
      { "str", CreateStrFunc },
      { "cutstr", CreateCutStrFunc },
    };

    /// <summary>
    /// Alias of FuncTypes, like FunctionTypeTable; assigning either replaces the single static
    /// table for every converter.
    /// </summary>
    public static Dictionary<string, Func<OptExprBase[], IOptFuncExpr>> FunctionTypes
    {
      get => FuncTypes;
      set => FuncTypes = value;
    }

    public static Dictionary<string, Func<OptExprBase[], IOptFuncExpr>> FunctionTypeTable
    {
      get => FuncTypes;
      set => FuncTypes = value;
    }

    public static IOptFuncExpr CreateLengthFunc(OptExprBase[] a) => new OptFunc_Length(a);
    public static IOptFuncExpr CreateNumFunc(OptExprBase[] a) => new OptFunc_Num(a);
    public static IOptFuncExpr CreateKeyCodeFunc(OptExprBase[] a) => new OptFunc_KeyCode(a);
    public static IOptFuncExpr CreateDeflyNumFunc(OptExprBase[] a) => new OptFunc_DeflyNum(a, null);
    public static IOptFuncExpr CreateStrFunc(OptExprBase[] a) => new OptFunc_Str(a);
    public static IOptFuncExpr CreateCutStrFunc(OptExprBase[] a) => new OptFunc_CutStr(a);

    /// <summary>
    /// Holds variable names in the order they were met, duplicates included; GetOptExprWrapper
    /// turns it into the object-variable names and slots.
    /// </summary>
    internal List<string> var_names;
    public void ResetVarNames() => var_names = new List<string>();
    public OptConverter() => ResetVarNames();

    internal OptNLiteralExpr GetOptLiteralExpr(NLiteralExpr e)
    {
      return new OptNLiteralExpr(e.val);
    }

    internal OptSLiteralExpr GetOptLiteralExpr(SLiteralExpr e)
    {
      return new OptSLiteralExpr(e.val);
    }

    public OptExprBase ConvertPlusPositive(Expr a) => GetOptExpr(a) as OptExprBase;
    public OptExprBase ConvertPlusNegative(Expr a) => GetOptExpr(a) as OptExprBase;

    internal IOptPlusExpr GetOptPlusExpr(PlusExpr e)
    {
      return new OptOPlusExpr()
      {
        Positive = e.Positive.ConvertAll<OptExprBase>(ConvertPlusPositive),
        Negative = e.Negative.ConvertAll<OptExprBase>(ConvertPlusNegative),
      };
    }

    public OptExprBase ConvertMltPositive(Expr a) => GetOptExpr(a) as OptExprBase;
    public OptExprBase ConvertMltNegative(Expr a) => GetOptExpr(a) as OptExprBase;

    internal IOptMltExpr GetOptMltExpr(MltExpr e)
    {
      return new OptOMltExpr()
      {
        Positive = e.Positive.ConvertAll<OptExprBase>(ConvertMltPositive),
        Negative = e.Negative.ConvertAll<OptExprBase>(ConvertMltNegative),
      };
    }

    public void ThrowCannotPow()
    {
      throw new CannotPowStringException(null);
    }

    /// <summary>
    /// ThrowCannotPow is handed over as the action to use when an operand cannot be numeric, so
    /// such an operand raises CannotPowStringException.
    /// </summary>
    public OptNExprBase ToNumExpr(Expr a) => OptExprBase.AsDefinitelyNumExpr(GetOptExpr(a) as OptExprBase, ThrowCannotPow);

    internal IOptPowExpr GetOptPowExpr(PowExpr e)
    {
      // Any negative part in a power chain is rejected before conversion.
      if (e.Negative.Any())
        throw new UnexpectedNegativePow(e);

      return new OptNPowExpr()
      {
        Positive = e.Positive.ConvertAll<OptNExprBase>(ToNumExpr),
      };
    }

    public OptExprBase ConvertFuncArg(Expr a) => GetOptExpr(a) as OptExprBase;

    internal IOptFuncExpr GetOptFuncExpr(FuncExpr e)
    {
      // "LENGTH(s)" and "length(s)" both hit the "length" entry, while the error keeps the name as
      // written.
      var name = e.name.ToLower();

      if (FuncTypes.ContainsKey(name))
      {
        return FuncTypes[name](e.Parameters.Select(ConvertFuncArg).ToArray());
      }
      else
        throw new UnknownFunctionNameException(e, e.name);
    }

    internal IOptExpr GetOptVarExpr(VarExpr e)
    {
      IOptExpr res;

      // The reserved names null, nan and inf, in any case, become constants and are not recorded
      // in var_names.
      if (e.name.ToLower() == "null")
        res = new OptNullLiteralExpr();
      else if (e.name.ToLower() == "nan")
        res = new OptNLiteralExpr(double.NaN);
      else if (e.name.ToLower() == "inf")
        res = new OptNLiteralExpr(double.PositiveInfinity);
      else
      {
        var var_expr = new UnOptVarExpr(e.name);
        res = var_expr;

        // The loop body runs once and ends at break, so only the first '[' is examined.
        if (e.name.Contains("["))
          for (var start = e.name.FindNext(1, '['); ;)
          {
            var end = e.name.FindNext(start + 1, ']');

            // Indexing is accepted only when the search for the closing bracket lands on the end
            // of the name.
            if (end != e.name.Length)
              throw new InvalidVarException(e.name, "Invalid use of indexing");

            var indx = e.name.Substring(start, end - start - 1);

            // Only a range index containing ".." becomes a string cut; other index text leaves the
            // variable with its full bracketed name.
            if (indx.Contains(".."))
            {
              var bounds = indx.SmartSplit("..", -1);

              if (bounds.Length != 2)
                throw new InvalidVarException(e.name, "Invalid use of string cuting");

              // The bracket part is cut off the variable's name, and the variable becomes the
              // first argument of a cutstr call whose two bounds are parsed and converted as full
              // expressions, so variables in the bounds are recorded too.
              var_expr.name = var_expr.name.Remove(start - 1);
              res = new OptFunc_CutStr(new OptExprBase[] { var_expr, GetOptExpr(Expr.FromString(bounds[0])) as OptExprBase, GetOptExpr(Expr.FromString(bounds[1])) as OptExprBase });
            }

            break;
          }

        // Checked after the bracket part is removed, so a cut with nothing before the bracket
        // fails here.
        if (var_expr.name.Length == 0)
          throw new InvalidVarException(e.name, "Var name can't be empty");

        // No duplicate check: a variable used twice gets two entries and therefore two object
        // slots.
        var_names.Add(var_expr.name);
      }

      return res;
    }

    internal IOptExpr GetOptExpr(Expr e)
    {
      switch (e)
      {
        case NLiteralExpr val:
          return GetOptLiteralExpr(val);
        case SLiteralExpr val:
          return GetOptLiteralExpr(val);

        case PlusExpr val:
          return GetOptPlusExpr(val);
        case MltExpr val:
          return GetOptMltExpr(val);
        case PowExpr val:
          return GetOptPowExpr(val);
        case FuncExpr val:
          return GetOptFuncExpr(val);
        case VarExpr val:
          return GetOptVarExpr(val);

        default:
          throw new UnexpectedExprTypeException(e, e?.GetType());
      }
    }

    internal OptExprWrapper GetOptExprWrapper(Expr e, Func<OptExprBase, OptExprBase> conv)
    {
      OptExprWrapper res;
      var res_e = GetOptExpr(e);

      if (conv != null)
        res_e = conv(res_e as OptExprBase);

      // Only object slots are allocated: the numeric and string arrays start empty, and o_vars
      // gets one slot per recorded name, e.g. three names give three slots.
      var n_vars_names = new string[0];
      var s_vars_names = new string[0];
      var o_vars_names = var_names.ToArray();
      var n_vars = new double[0];
      var s_vars = new string[0];
      var o_vars = new object[var_names.Count];

      // FixVarExprs may return a new root, and the wrapper kind is chosen from that root: numeric,
      // string, or otherwise object.
      res_e = res_e.FixVarExprs(n_vars, s_vars, o_vars, n_vars_names, s_vars_names, o_vars_names);
      if (res_e is OptNExprBase)
        res = new OptNExprWrapper(res_e as OptNExprBase);
      else if (res_e is OptSExprBase)
        res = new OptSExprWrapper(res_e as OptSExprBase);
      else
        res = new OptOExprWrapper(res_e as OptOExprBase);

      res.n_vars = n_vars;
      res.s_vars = s_vars;
      res.o_vars = o_vars;
      res.n_vars_names = n_vars_names;
      res.s_vars_names = s_vars_names;
      res.o_vars_names = o_vars_names;

      // An empty list of calc actions combines to null, which fails the Action pattern and leaves
      // MainCalcProc null.
      res.MainCalcProc = Delegate.Combine(res_e.GetCalc().Cast<Delegate>().ToArray()) as Action is Action proc ? new CalcAction(proc) : null;

      return res;
    }

  }

}
