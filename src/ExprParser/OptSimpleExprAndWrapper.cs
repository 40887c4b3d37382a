/*
 * Holds the variable and literal leaves of an expression tree, and the wrappers that own a
 * compiled tree. Variables start as name-only UnOptVarExpr nodes. The wrapper's Optimize,
 * FinalOptimize and ReplaceVar turn the tree back into names, call DeduseVarsTypes to sort each
 * name into numeric, string or object sets, and bind each name to a slot in fresh value arrays
 * through FixVarExprs or FinalFixVarExprs. Each bound leaf's Calc copies its slot into res, and
 * the wrapper joins all Calc actions into MainCalcProc. StartCalc fills the shared arrays from
 * name-keyed dictionaries and then runs MainCalcProc, so the root's res holds the answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PABCSystem;

namespace ExprParser {
  /// <summary>
  /// A variable known only by its name and not yet bound to a slot. It is object-typed and defines
  /// no Calc here, so FixVarExprs or FinalFixVarExprs replaces it with a slot-bound node.
  /// </summary>
  public sealed class UnOptVarExpr : OptOExprBase, IOptVarExpr, IOptSimpleExpr, IOptExpr {
    public string name;
    
    /// <summary>
    /// Replaces a null name with the empty string, so later equality and Contains checks compare
    /// strings.
    /// </summary>
    public void NormalizeName() {
      if (string.IsNullOrEmpty(name)) {
        name = "";
      }
    }
    
    public UnOptVarExpr(string name) : base() {
      NormalizeName();
      this.name = name;
    }
    
    protected internal UnOptVarExpr() : base() {
      NormalizeName();
    }
    
    /// <summary>
    /// Имена переменных нефиксированного выражения
    /// </summary>
    public static List<string> VarNames(IOptExpr e) {
      // Collects names depth first: a variable leaf adds its own name, and any other node recurses
      // into each direct subexpression. The list keeps duplicates, so x+x gives ["x","x"]; callers
      // that turn it into a set drop them.
      var res = new List<string>();
      if (e is UnOptVarExpr v) {
        res.Add(v.name);
      } else {
        (e as OptExprBase).ExecuteOnEverySubExpr(a => res.AddRange(VarNames(a)));
      }
      return res;
    }
    
    /// <summary>
    /// Binds the name to its index in the first name list that holds it, checking numeric names
    /// first and then string names; any other name becomes an object slot. The new node keeps a
    /// reference to the passed value array, and Calc reads whatever is later written there.
    /// Example: with n=[a] and s=[b], name b gives an OptSVarExpr with id 0 that reads s_vars[0].
    /// </summary>
    public override IOptExpr FixVarExprs(double[] n_vars, string[] s_vars, object[] o_vars, string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      if (n_vars_names.Contains(name)) {
        return new OptNVarExpr{
          source = n_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(n_vars_names, name)
        };
      } else if (s_vars_names.Contains(name)) {
        return new OptSVarExpr{
          source = s_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(s_vars_names, name)
        };
      } else {
        return new OptOVarExpr{
          source = o_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(o_vars_names, name)
        };
      }
    }
    
    /// <summary>
    /// Uses the same lookup order as FixVarExprs, but a name found in none of the three lists
    /// becomes a null literal instead of an object slot.
    /// </summary>
    public override IOptExpr FinalFixVarExprs(double[] n_vars, string[] s_vars, object[] o_vars, string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      if (n_vars_names.Contains(name)) {
        return new OptNVarExpr{
          source = n_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(n_vars_names, name)
        };
      } else if (s_vars_names.Contains(name)) {
        return new OptSVarExpr{
          source = s_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(s_vars_names, name)
        };
      } else if (o_vars_names.Contains(name)) {
        return new OptOVarExpr{
          source = o_vars,
          id = PABCSystem_implementation______.PABCSystem_implementation______.IndexOf<string>(o_vars_names, name)
        };
      } else {
        return new OptNullLiteralExpr();
      }
    }
    
    /// <summary>
    /// Substitutes oe when the names match. The same oe instance is returned for every match, not a
    /// copy.
    /// </summary>
    public override IOptExpr ReplaceVar(string vn, OptExprBase oe) {
      if (vn == name) {
        return oe;
      }
      return this;
    }
    
    /// <summary>
    /// Records the type this name must have. The first three sets hold names already typed in the
    /// current context, the middle three are sets where an object-typed entry can be promoted, and
    /// the last three collect the result. CB_N and CB_S say whether a number or a string is allowed
    /// at this position. Because &amp;&amp; binds tighter than ||, the first test reads
    /// anvn.Contains(name) || (aovn.Contains(name) &amp;&amp; !CB_S).
    /// </summary>
    public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S) {
      // Numeric case: the name is numeric already, or it is object-typed where a string is not
      // allowed. If a number is not allowed either, the types conflict. Example: name in aovn with
      // CB_N true and CB_S false moves from lovn to lnvn.
      if (anvn.Contains(name) || aovn.Contains(name) && !CB_S) {
        if (!CB_N) {
          throw new ConflictingExprTypesException(null, null);
        }
        lovn.Remove(name);
        lnvn.Add(name);
        // When a string is not allowed, the name is definitely numeric. Any string typing of it
        // elsewhere conflicts, and an object entry in govn is promoted to gnvn.
        if (!CB_S) {
          if (asvn.Contains(name) || gsvn.Contains(name) || lsvn.Contains(name)) {
            throw new ConflictingExprTypesException(null, null);
          }
          if (govn.Remove(name)) {
            gnvn.Add(name);
          }
        }
      } else if (asvn.Contains(name) || aovn.Contains(name) && !CB_N) {
        if (!CB_S) {
          throw new ConflictingExprTypesException(null, null);
        }
        lovn.Remove(name);
        lsvn.Add(name);
        if (!CB_N) {
          if (anvn.Contains(name) || gnvn.Contains(name) || lnvn.Contains(name)) {
            throw new ConflictingExprTypesException(null, null);
          }
          if (govn.Remove(name)) {
            gsvn.Add(name);
          }
        }
      } else if (aovn.Contains(name)) {
        lovn.Add(name);
      }
    }
    
    /// <summary>
    /// Two unbound variables are the same when their names match.
    /// </summary>
    public override bool IsSame(IOptExpr oe) {
      if (oe is UnOptVarExpr) {
        var other = oe as UnOptVarExpr;
        return other.name == this.name;
      }
      return false;
    }
    
    /// <summary>
    /// Renders as (%UnFixed+name). The name arrays are not used, because the name is stored in this
    /// node.
    /// </summary>
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      
      var res = "";
      var sb = new System.Text.StringBuilder();
      sb.Append("(%UnFixed+");
      sb.Append(name);
      sb.Append(')');
      res = sb.ToString();
      return res;
    }
  }
  /// <summary>
  /// Numeric variable bound to slot id of the array source, which it shares with its wrapper. The
  /// wrapper writes the inputs into that array before the Calc actions run.
  /// </summary>
  public sealed class OptNVarExpr : OptNExprBase, IOptVarExpr, IOptSimpleExpr, IOptExpr {
    public double[] source;
    
    public int id;
    
    /// <summary>
    /// Used while loading: the slot index comes from the stream, and the array comes from the
    /// caller that owns the values.
    /// </summary>
    public OptNVarExpr(System.IO.BinaryReader br, double[] nv) : base() {
      source = nv;
      id = br.ReadInt32();
    }
    
    protected internal OptNVarExpr() : base() {
    }
    
    /// <summary>
    /// Looks up the name of slot id and wraps the name-only leaf with AsDefinitelyNumExpr. This
    /// only works if id indexes the same name array the node was bound with.
    /// </summary>
    public override IOptExpr UnFixVarExprs(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      return OptExprBase.AsDefinitelyNumExpr(new UnOptVarExpr(n_vars_names[id]), null);
    }
    
    /// <summary>
    /// Compares slot indexes only, not the arrays they point into.
    /// </summary>
    public override bool IsSame(IOptExpr oe) {
      if (oe is OptNVarExpr) {
        var other = oe as OptNVarExpr;
        return other.id == this.id;
      }
      return false;
    }
    
    /// <summary>
    /// Copies the current slot value into res; it runs as one step of the wrapper's combined
    /// MainCalcProc.
    /// </summary>
    public void Calc() {
      res = source[id];
    }
    
    public override IEnumerable<Action> GetCalc() {
      return new Action[] { Calc };
    }
    
    /// <summary>
    /// Writes a two-byte tag followed by the 4-byte slot index. The string and object variable
    /// classes differ only in the second byte, and the loader must read the same layout.
    /// </summary>
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)6);
      bw.Write((byte)1);
      bw.Write(id);
    }
    
    /// <summary>
    /// Renders as (name+%Num), using the name of slot id.
    /// </summary>
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      
      var res = "";
      var sb = new System.Text.StringBuilder();
      sb.Append('(');
      sb.Append(n_vars_names[id]);
      sb.Append("+%Num)");
      res = sb.ToString();
      return res;
    }
  }
  /// <summary>
  /// String counterpart of OptNVarExpr, reading from a string array.
  /// </summary>
  public sealed class OptSVarExpr : OptSExprBase, IOptVarExpr, IOptSimpleExpr, IOptExpr {
    public string[] source;
    
    public int id;
    
    public OptSVarExpr(System.IO.BinaryReader br, string[] sv) : base() {
      source = sv;
      id = br.ReadInt32();
    }
    
    protected internal OptSVarExpr() : base() {
    }
    
    /// <summary>
    /// Rebuilds the name-only leaf and wraps it with AsStrExpr.
    /// </summary>
    public override IOptExpr UnFixVarExprs(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      return OptExprBase.AsStrExpr(new UnOptVarExpr(s_vars_names[id]));
    }
    
    public override bool IsSame(IOptExpr oe) {
      if (oe is OptSVarExpr) {
        var other = oe as OptSVarExpr;
        return other.id == this.id;
      }
      return false;
    }
    
    public void Calc() {
      res = source[id];
    }
    
    public override IEnumerable<Action> GetCalc() {
      return new Action[] { Calc };
    }
    
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)6);
      bw.Write((byte)2);
      bw.Write(id);
    }
    
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      
      var res = "";
      var sb = new System.Text.StringBuilder();
      sb.Append('(');
      sb.Append(s_vars_names[id]);
      sb.Append("+%Str)");
      res = sb.ToString();
      return res;
    }
  }
  /// <summary>
  /// Object counterpart of OptNVarExpr. At evaluation its slot holds a boxed number, a string or
  /// null, as chosen by StartCalc.
  /// </summary>
  public sealed class OptOVarExpr : OptOExprBase, IOptVarExpr, IOptSimpleExpr, IOptExpr {
    public object[] source;
    
    public int id;
    
    public OptOVarExpr(System.IO.BinaryReader br, object[] ov) : base() {
      source = ov;
      id = br.ReadInt32();
    }
    
    protected internal OptOVarExpr() : base() {
    }
    
    public override IOptExpr UnFixVarExprs(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      // Returns the bare name-only leaf, which is already object-typed, so no wrapper is added.
      return new UnOptVarExpr(o_vars_names[id]);
    }
    
    public override bool IsSame(IOptExpr oe) {
      if (oe is OptOVarExpr) {
        var other = oe as OptOVarExpr;
        return other.id == this.id;
      }
      return false;
    }
    
    public void Calc() {
      res = source[id];
    }
    
    public override IEnumerable<Action> GetCalc() {
      return new Action[] { Calc };
    }
    
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)6);
      bw.Write((byte)3);
      bw.Write(id);
    }
    
    /// <summary>
    /// Renders only the name, with no type suffix, unlike the numeric and string variables.
    /// </summary>
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      var res = "";
      res = o_vars_names[id];
      return res;
    }
  }
  /// <summary>
  /// Numeric constant stored in res.
  /// </summary>
  public sealed class OptNLiteralExpr : OptNExprBase, IOptLiteralExpr, IOptSimpleExpr {
    public OptNLiteralExpr(double res) : base() {
      this.res = res;
    }
    
    /// <summary>
    /// double.Equals treats NaN as equal to NaN, which == does not, so two NaN literals count as
    /// the same.
    /// </summary>
    public override bool IsSame(IOptExpr oe) {
      return oe is OptNLiteralExpr other && other.res.Equals(this.res);
    }
    
    /// <summary>
    /// Writes the tag pair, then the 8-byte double.
    /// </summary>
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)1);
      bw.Write((byte)1);
      bw.Write(res);
    }
    
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      return res.ToString(NumberFormat);
    }
  }
  public sealed class OptSLiteralExpr : OptSExprBase, IOptLiteralExpr, IOptSimpleExpr {
    public OptSLiteralExpr(string res) : base() {
      this.res = res;
    }
    
    public override bool IsSame(IOptExpr oe) {
      return oe is OptSLiteralExpr other && other.res == this.res;
    }
    
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)1);
      bw.Write((byte)2);
      // BinaryWriter writes the string with a length prefix, so any content round-trips.
      bw.Write(res);
    }
    
    /// <summary>
    /// Wraps the text in double quotes as it is.
    /// </summary>
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      return "\"" + res + "\"";
    }
  }
  /// <summary>
  /// The literal that FinalFixVarExprs puts in place of a name found in no scope.
  /// </summary>
  public sealed class OptNullLiteralExpr : OptOExprBase, IOptLiteralExpr, IOptSimpleExpr {
    public override bool IsSame(IOptExpr oe) {
      return oe is OptNullLiteralExpr;
    }
    
    /// <summary>
    /// Only the tag pair is written; there is no payload.
    /// </summary>
    public override void Save(System.IO.BinaryWriter bw) {
      bw.Write((byte)1);
      bw.Write((byte)3);
    }
    
    public override string ToString(string[] n_vars_names, string[] s_vars_names, string[] o_vars_names) {
      return "null";
    }
  }
  /// <summary>
  /// Owns a compiled tree together with the arrays its variable leaves read. For each kind, the
  /// value array runs parallel to the name array: n_vars[i] is the value of n_vars_names[i], and a
  /// leaf with id i reads that slot.
  /// </summary>
  public abstract class OptExprWrapper {
    public string[] n_vars_names;
    
    public string[] s_vars_names;
    
    public string[] o_vars_names;
    
    public double[] n_vars;
    
    public string[] s_vars;
    
    public object[] o_vars;
    
    
    /// <summary>
    /// Holds every Calc action of the tree combined into one multicast delegate, invoked in the
    /// order GetCalc yields them. It is null when the tree yields none.
    /// </summary>
    public CalcAction MainCalcProc;
    
    public abstract object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars);
    
    public abstract OptExprBase GetMain();
    
    public abstract void SetMain(OptExprBase Main);
    
    public OptExprWrapper() : base() {
    }
    
    /// <summary>
    /// Re-types and re-binds the tree against a scope of known numeric and string names. It unbinds
    /// the leaves to names, rejects names whose kind clashes with the scope, deduces types, binds
    /// to fresh arrays, optimizes and rebuilds the calc chain.
    /// </summary>
    public OptExprWrapper Optimize(HashSet<string> nvn, HashSet<string> svn) {
      OptExprWrapper res;
      var scope = new ExprParser_implementation______.ScopeLookup(svn, nvn);
      var t = this.GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
      // A name this wrapper holds as numeric that the scope lists as a string is a conflict, and
      // so is the reverse.
      if (n_vars_names.Any(scope.ContainsStringVar)) {
        throw new ConflictingExprTypesException(typeof(double), typeof(string));
      }
      if (s_vars_names.Any(scope.ContainsNumVar)) {
        throw new ConflictingExprTypesException(typeof(string), typeof(double));
      }
      var temp_n_vars_names = new HashSet<string>();
      var temp_s_vars_names = new HashSet<string>();
      var temp_o_vars_names = new HashSet<string>();
      // The current name arrays serve as the already-typed sets, and the scope's sets take the
      // promotable role. An empty object set is passed there, so no promotion from object happens
      // here. Both flags are true, so the root may take any type.
      t.DeduseVarsTypes(PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(n_vars_names), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(s_vars_names), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(o_vars_names), scope.NumVarNames, scope.StringVarNames, new HashSet<string>{
      },
      temp_n_vars_names, temp_s_vars_names, temp_o_vars_names, true, true);
      // Fresh slots start at 0, the empty string and null; StartCalc overwrites them before each
      // run.
      var temp_n_vars = PABCSystem.PABCSystem.ArrFill<double>(temp_n_vars_names.Count, 0);
      var temp_s_vars = PABCSystem.PABCSystem.ArrFill<string>(temp_s_vars_names.Count, "");
      var temp_o_vars = PABCSystem.PABCSystem.ArrFill<object>(temp_o_vars_names.Count, null);
      // The array order fixed here is the slot order, because FixVarExprs looks up each id in
      // these same arrays.
      var temp_n_vars_names_arr = temp_n_vars_names.ToArray<string>();
      var temp_s_vars_names_arr = temp_s_vars_names.ToArray<string>();
      var temp_o_vars_names_arr = temp_o_vars_names.ToArray<string>();
      t = t.FixVarExprs(temp_n_vars, temp_s_vars, temp_o_vars, temp_n_vars_names_arr, temp_s_vars_names_arr, temp_o_vars_names_arr);
      t = t.Optimize();
      // When optimization yields a tree equal to the old root, this wrapper is reused and changed
      // in place. Otherwise a new wrapper is made whose kind matches the result's class.
      if (t.IsSame(this.GetMain())) {
        res = this;
        res.SetMain(t as OptExprBase);
      } else if (t is OptNExprBase) {
        res = new OptNExprWrapper(t as OptNExprBase);
      } else if (t is OptSExprBase) {
        res = new OptSExprWrapper(t as OptSExprBase);
      } else {
        res = new OptOExprWrapper(t as OptOExprBase);
      }
      // Whichever wrapper is returned gets the new arrays, which are the ones the bound leaves
      // reference.
      res.n_vars_names = temp_n_vars_names_arr;
      res.s_vars_names = temp_s_vars_names_arr;
      res.o_vars_names = temp_o_vars_names_arr;
      res.n_vars = temp_n_vars;
      res.s_vars = temp_s_vars;
      res.o_vars = temp_o_vars;
      t.ClampLists();
      // Delegate.Combine on an empty array returns null. A tree with no Calc actions therefore
      // leaves MainCalcProc null, and StartCalc skips it.
      res.MainCalcProc = Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>()) == null ? null : new CalcAction(((Action)Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>())).Invoke);
      return res;
    }
    
    /// <summary>
    /// Works like Optimize but also has object names in scope. Names found in no scope become null
    /// literals, so the result has no unbound leaves.
    /// </summary>
    public OptExprWrapper FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn) {
      OptExprWrapper res;
      var scope = new ExprParser_implementation______.FullScopeLookup(svn, ovn, nvn);
      var t = this.GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
      if (n_vars_names.Any(scope.ContainsStringVar)) {
        throw new ConflictingExprTypesException(typeof(double), typeof(string));
      }
      if (n_vars_names.Any(scope.ContainsObjVar)) {
        throw new ConflictingExprTypesException(typeof(double), typeof(object));
      }
      if (s_vars_names.Any(scope.ContainsNumVar)) {
        throw new ConflictingExprTypesException(typeof(string), typeof(double));
      }
      if (s_vars_names.Any(scope.ContainsObjVar)) {
        throw new ConflictingExprTypesException(typeof(string), typeof(object));
      }
      var temp_n_vars_names = new HashSet<string>();
      var temp_s_vars_names = new HashSet<string>();
      var temp_o_vars_names = new HashSet<string>();
      // All three typed sets are copies of the scope's sets, while the scope's own sets are passed
      // in the promotable role, so DeduseVarsTypes can move names between them.
      t.DeduseVarsTypes(PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(scope.NumVarNames), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(scope.StringVarNames), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(scope.ObjVarNames), scope.NumVarNames, scope.StringVarNames, scope.ObjVarNames, temp_n_vars_names, temp_s_vars_names, temp_o_vars_names, true, true);
      var temp_n_vars = PABCSystem.PABCSystem.ArrFill<double>(temp_n_vars_names.Count, 0);
      var temp_s_vars = PABCSystem.PABCSystem.ArrFill<string>(temp_s_vars_names.Count, "");
      var temp_o_vars = PABCSystem.PABCSystem.ArrFill<object>(temp_o_vars_names.Count, null);
      var temp_n_vars_names_arr = temp_n_vars_names.ToArray<string>();
      var temp_s_vars_names_arr = temp_s_vars_names.ToArray<string>();
      var temp_o_vars_names_arr = temp_o_vars_names.ToArray<string>();
      t = t.FinalFixVarExprs(temp_n_vars, temp_s_vars, temp_o_vars, temp_n_vars_names_arr, temp_s_vars_names_arr, temp_o_vars_names_arr);
      t = t.Optimize();
      if (t.IsSame(this.GetMain())) {
        res = this;
        res.SetMain(t as OptExprBase);
      } else if (t is OptNExprBase) {
        res = new OptNExprWrapper(t as OptNExprBase);
      } else if (t is OptSExprBase) {
        res = new OptSExprWrapper(t as OptSExprBase);
      } else {
        res = new OptOExprWrapper(t as OptOExprBase);
      }
      res.n_vars_names = temp_n_vars_names_arr;
      res.s_vars_names = temp_s_vars_names_arr;
      res.o_vars_names = temp_o_vars_names_arr;
      res.n_vars = temp_n_vars;
      res.s_vars = temp_s_vars;
      res.o_vars = temp_o_vars;
      res.MainCalcProc = Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>()) == null ? null : new CalcAction(((Action)Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>())).Invoke);
      return res;
    }
    
    /// <summary>
    /// True if the name is bound in any of the three kinds.
    /// </summary>
    public bool DoesUseVar(string vn) {
      return n_vars_names.Contains(vn) || s_vars_names.Contains(vn) || o_vars_names.Contains(vn);
    }
    
    /// <summary>
    /// Layout: each name list is written as a count followed by its strings, numeric first, then
    /// string, then object, and then the tree. Load reads the same order.
    /// </summary>
    public void Save(System.IO.BinaryWriter bw) {
      bw.Write(n_vars_names.Length);
      foreach (string n_name in n_vars_names) {
        bw.Write(n_name);
      }
      bw.Write(s_vars_names.Length);
      foreach (string s_name in s_vars_names) {
        bw.Write(s_name);
      }
      bw.Write(o_vars_names.Length);
      foreach (string o_name in o_vars_names) {
        bw.Write(o_name);
      }
      this.GetMain().Save(bw);
    }
    
    /// <summary>
    /// Rebuilds a wrapper from Save's layout. The tree's leaves are bound to value arrays created
    /// here, and the wrapper kind follows the class of the loaded root.
    /// </summary>
    public static OptExprWrapper Load(System.IO.BinaryReader br) {
      OptExprWrapper res;
      var n_count = br.ReadInt32();
      var n_vars_names = new string[n_count];
      for (var i = 0; i < n_vars_names.Length; i++) {
        n_vars_names[i] = br.ReadString();
      }
      var s_count = br.ReadInt32();
      var s_vars_names = new string[s_count];
      for (var i = 0; i < s_vars_names.Length; i++) {
        s_vars_names[i] = br.ReadString();
      }
      var o_count = br.ReadInt32();
      var o_vars_names = new string[o_count];
      for (var i = 0; i < o_vars_names.Length; i++) {
        o_vars_names[i] = br.ReadString();
      }
      var n_vars = PABCSystem.PABCSystem.ArrFill<double>(n_vars_names.Length, 0);
      var s_vars = PABCSystem.PABCSystem.ArrFill<string>(s_vars_names.Length, "");
      var o_vars = PABCSystem.PABCSystem.ArrFill<object>(o_vars_names.Length, null);
      var main = OptExprBase.Load(br, n_vars, s_vars, o_vars);
      if (main is OptNExprBase) {
        res = new OptNExprWrapper(main as OptNExprBase);
      } else if (main is OptSExprBase) {
        res = new OptSExprWrapper(main as OptSExprBase);
      } else {
        res = new OptOExprWrapper(main as OptOExprBase);
      }
      res.n_vars_names = n_vars_names;
      res.s_vars_names = s_vars_names;
      res.o_vars_names = o_vars_names;
      res.n_vars = n_vars;
      res.s_vars = s_vars;
      res.o_vars = o_vars;
      res.MainCalcProc = Delegate.Combine(main.GetCalc().Cast<Delegate>().ToArray<Delegate>()) == null ? null : new CalcAction(((Action)Delegate.Combine(main.GetCalc().Cast<Delegate>().ToArray<Delegate>())).Invoke);
      return res;
    }
    
    /// <summary>
    /// Loads the inputs by name into the slot arrays, then runs the calc chain so that every node's
    /// res is current. The parameters shadow the fields, hence this. on the fields; o_vars has no
    /// parameter of that name and always means the field.
    /// </summary>
    protected internal void StartCalc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars) {
      for (var i = 0; i < n_vars_names.Length; i++) {
        var k = n_vars_names[i];
        // Missing numeric inputs become 0, and missing strings become the empty string.
        if (n_vars.ContainsKey(k)) {
          this.n_vars[i] = n_vars[k];
        } else {
          this.n_vars[i] = 0;
        }
      }
      for (var i = 0; i < s_vars_names.Length; i++) {
        var k = s_vars_names[i];
        if (s_vars.ContainsKey(k)) {
          this.s_vars[i] = s_vars[k];
        } else {
          this.s_vars[i] = "";
        }
      }
      // An object slot takes the numeric input of that name if there is one, otherwise the string
      // input, otherwise null. Example: for name a with n_vars {a:2} and s_vars {a:"x"}, the slot
      // gets a boxed 2.0.
      for (var i = 0; i < o_vars_names.Length; i++) {
        var k = o_vars_names[i];
        if (n_vars.ContainsKey(k)) {
          o_vars[i] = n_vars[k];
        } else if (s_vars.ContainsKey(k)) {
          o_vars[i] = s_vars[k];
        } else {
          o_vars[i] = null;
        }
      }
      if (this.MainCalcProc != null) {
        this.MainCalcProc();
      }
    }
    /// <summary>
    /// Leaves the conversion of a parsed Expr to OptConverter and passes conv through.
    /// </summary>
    public static OptExprWrapper FromExpr(Expr e, Func<OptExprBase, OptExprBase> conv) {
      return new ExprParser_implementation______.OptConverter().GetOptExprWrapper(e, conv);
    }
    
    public override string ToString() {
      var res = "";
      res = this.GetMain().ToString(n_vars_names, s_vars_names, o_vars_names);
      return res;
    }
    
    /// <summary>
    /// Substitutes oe for every leaf named vn and re-binds the tree. The names in oe are added to
    /// the object set so that their use can type them, and the promotable sets are empty. This
    /// wrapper is always reused, and SetMain casts the new root to this wrapper's kind.
    /// </summary>
    public OptExprWrapper ReplaceVar(string vn, OptExprBase oe) {
      OptExprWrapper res;
      var t = this.GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
      t = t.ReplaceVar(vn, oe);
      var new_n_vars = new HashSet<string>();
      var new_s_vars = new HashSet<string>();
      var new_o_vars = new HashSet<string>();
      t.DeduseVarsTypes(PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(n_vars_names), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(s_vars_names), PABCSystem_implementation______.PABCSystem_implementation______.ToHashSet<string>(o_vars_names.Concat(UnOptVarExpr.VarNames(oe))), new HashSet<string>{
      },
      new HashSet<string>{
      },
      new HashSet<string>{
      },
      new_n_vars, new_s_vars, new_o_vars, true, true);
      var new_n_vars_arr = PABCSystem.PABCSystem.ArrFill<double>(new_n_vars.Count, 0);
      var new_s_vars_arr = PABCSystem.PABCSystem.ArrFill<string>(new_s_vars.Count, "");
      var new_o_vars_arr = PABCSystem.PABCSystem.ArrFill<object>(new_o_vars.Count, null);
      var new_n_vars_names = new_n_vars.ToArray<string>();
      var new_s_vars_names = new_s_vars.ToArray<string>();
      var new_o_vars_names = new_o_vars.ToArray<string>();
      t = t.FixVarExprs(new_n_vars_arr, new_s_vars_arr, new_o_vars_arr, new_n_vars_names, new_s_vars_names, new_o_vars_names);
      t = t.Optimize();
      res = this;
      res.SetMain(t as OptExprBase);
      res.n_vars_names = new_n_vars_names;
      res.s_vars_names = new_s_vars_names;
      res.o_vars_names = new_o_vars_names;
      res.n_vars = new_n_vars_arr;
      res.s_vars = new_s_vars_arr;
      res.o_vars = new_o_vars_arr;
      t.ClampLists();
      res.MainCalcProc = Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>()) == null ? null : new CalcAction(((Action)Delegate.Combine(t.GetCalc().Cast<Delegate>().ToArray<Delegate>())).Invoke);
      return res;
    }
    
    /// <summary>
    /// Gives the same text as ToString, as a property.
    /// </summary>
    public string DebugStr {
      get {
        return this.ToString();
      }
      
    }
  }
  /// <summary>
  /// Numeric wrapper: after StartCalc the root's res holds a double.
  /// </summary>
  public sealed class OptNExprWrapper : OptExprWrapper {
    public OptNExprBase Main;
    
    public OptNExprWrapper(OptNExprBase Main) : base() {
      this.Main = Main;
    }
    
    protected internal OptNExprWrapper() : base() {
    }
    
    /// <summary>
    /// Runs StartCalc, which fills the slots and runs the chain, then reads the root's result.
    /// </summary>
    public double CalcN(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars) {
      
      var res = (double)0;
      this.StartCalc(n_vars, s_vars);
      res = Main.res;
      return res;
    }
    
    public override OptExprBase GetMain() {
      return Main;
    }
    
    public override void SetMain(OptExprBase Main) {
      this.Main = (OptNExprBase)Main;
    }
    
    /// <summary>
    /// Boxes the numeric result for callers that use the untyped wrapper.
    /// </summary>
    public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars) {
      
      return this.CalcN(n_vars, s_vars);
    }
  }
  /// <summary>
  /// String counterpart of OptNExprWrapper.
  /// </summary>
  public sealed class OptSExprWrapper : OptExprWrapper {
    public OptSExprBase Main;
    
    public OptSExprWrapper(OptSExprBase Main) : base() {
      this.Main = Main;
    }
    
    protected internal OptSExprWrapper() : base() {
    }
    
    public string CalcS(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars) {
      
      var res = "";
      this.StartCalc(n_vars, s_vars);
      res = Main.res;
      return res;
    }
    
    public override OptExprBase GetMain() {
      return Main;
    }
    
    public override void SetMain(OptExprBase Main) {
      this.Main = (OptSExprBase)Main;
    }
    
    /// <summary>
    /// Returns the string result as an object.
    /// </summary>
    public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars) {
      
      return this.CalcS(n_vars, s_vars);
    }
  }
}
