/*
 * Defines optimizable expression-tree nodes for three kinds of operation: concatenating only
 * strings, a general sum with subtracted terms, and a general product with divisors. A few small
 * helper holders support them. Each node reads its child lists from a BinaryReader as
 * count-prefixed sequences loaded through OptExprBase.Load, and Save writes them back after a
 * two-byte tag. Optimize first optimizes every child through TransformAllSubExprs, which returns
 * the same instance when no child changed and a fresh node otherwise. It then rewrites the node
 * into a more specific one when the child types allow it. Evaluation is staged: GetCalc yields all
 * child actions before the node's own Calc, so each Calc can read the res values its children have
 * just set.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
namespace ExprParser {

/// <summary>
/// Сумма
/// строковых
/// выражений
/// </summary>
public sealed class OptSSPlusExpr : OptSExprBase, IOptPlusExpr
{
    
    /// <summary>
    /// Слагаемые
    /// в
    /// сумме
    /// </summary>
    public List<OptSExprBase> Positive;
    /// <summary>
    /// Reads an Int32 count and then that many children, casting each to OptSExprBase; a child of
    /// another kind makes the cast throw InvalidCastException.
    /// </summary>
    public OptSSPlusExpr(BinaryReader br, double[] nv, string[] sv, object[] ov) 
    {
        Positive = new List<OptSExprBase>();
        var n = br.ReadInt32();
        
        // The loop runs from 1 to n inclusive, so a count of zero or less leaves the list empty.
        for (var i = 1; i <= n; i++)
            Positive.Add((OptSExprBase)OptExprBase.Load(br,nv,sv,ov));
    }
    
    /// <summary>
    /// СЛУЖЕБНОЕ
    /// </summary>
    protected internal OptSSPlusExpr() 
    {
        // Starts with an empty list so Optimize and TransformAllSubExprs can fill or replace it.
        Positive = new List<OptSExprBase>();
    }
    
    /// <summary>
    /// Maps every term through f and compares by reference; returning this when nothing changed
    /// lets unchanged subtrees stay shared instead of being copied.
    /// </summary>
    protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f) 
    {
        var need_copy = false;
        // This local shadows the field and holds the mapped terms in their original order.
        var Positive = this.Positive.ConvertAll(a => {var b = f(a) as OptExprBase;if (a != b) need_copy = true;return (OptSExprBase)b;});
        if (need_copy) 
        {
            var tmp = new OptSSPlusExpr();
            tmp.Positive = Positive;
            return tmp;
        }
        
        return this;
    }
    public IEnumerable<OptExprBase> GetPositive() => Positive.Cast<OptExprBase>();
    public IEnumerable<OptExprBase> GetNegative() => new OptExprBase[0];
    
    public override IOptExpr Optimize() 
    {
        // The cast holds because TransformAllSubExprs returns either this or a new OptSSPlusExpr.
        var _Result = (OptSSPlusExpr)TransformAllSubExprs(a=>a.Optimize()); 

        // Flattens nested sums: a term that is both a string expression and an IOptPlusExpr is
        // replaced in place by its own terms, so a+(b+c) becomes a+b+c, while other terms keep
        // their position.
        if (_Result.Positive.Any(a=>a is IOptPlusExpr)) 
        {
            var tmp = new OptSSPlusExpr();
            foreach (var k in _Result.Positive) 
                if (k is OptSExprBase && k is IOptPlusExpr tmpp) 
                    tmp.Positive.AddRange(tmpp.GetPositive().Select(a=>OptExprBase.AsStrExpr(a)));
                else
                    tmp.Positive.Add(k);
                        
            _Result = tmp;
        }
                
        // Empty-string literals add nothing to a concatenation and are dropped; if every term is
        // dropped, Count becomes 0 and the all-literal branch below returns an empty literal.
        _Result.Positive.RemoveAll(a=>a is IOptLiteralExpr && a.res == "");
                
        // A single remaining term is the whole value, so the wrapper is discarded.
        if (_Result.Positive.Count == 1) return _Result.Positive[0];
        var cnt = _Result.Positive.Count(a=>a is IOptLiteralExpr);
        // When every term is a literal, they are joined into one literal, e.g. "a","b","c" becomes
        // "abc".
        if (cnt == _Result.Positive.Count) 
        {
            var sb = new StringBuilder();
            foreach (var l in _Result.Positive)
                sb.Append(l.res);
            return new OptSLiteralExpr(sb.ToString());
        }
        // With fewer than two literals there is no adjacent pair to merge, so the node is kept as
        // is.
        if (cnt < 2) return _Result;
        // Merges each run of adjacent literals while keeping order, e.g. "a","b",x,"c" becomes
        // "ab",x,"c"; was marks that a run is pending in tmpsb.
        var tmpr = new OptSSPlusExpr();
        var tmpsb = new StringBuilder();
        var was = false;
        foreach (var x in _Result.Positive) 
            if (x is IOptLiteralExpr) 
            {
                was = true;
                tmpsb.Append((x as OptSLiteralExpr).res);
            } 
            else 
                {
                // A non-literal term ends the pending run, which must be emitted before that term
                // to preserve order.
                if (was) 
                {
                    was = false;
                    if (tmpsb.Length != 0)
                        tmpr.Positive.Add(new OptSLiteralExpr(tmpsb.ToString()));
                    tmpsb.Clear();
                }
                tmpr.Positive.Add(x);
            }
        
        // Emits a run that reaches the end of the list, as in x,"a","b" where no non-literal
        // follows.
        if (was) 
        {
            if (tmpsb.Length != 0)
                tmpr.Positive.Add(new OptSLiteralExpr(tmpsb.ToString()));
            tmpsb.Clear();
        }
        
        return tmpr;
    }
    
    /// <summary>
    /// Shrinks each list's capacity to its count, then repeats this recursively down the tree.
    /// </summary>
    public override void ClampLists() 
    {
        Positive.Capacity = Positive.Count;
        foreach (var x in Positive) 
            x.ClampLists();
    }
    
    /// <summary>
    /// A string sum may only appear where a string is allowed (CB_S), otherwise
    /// ConflictingExprTypesException is thrown; every term is then checked in a string-only context
    /// (CB_N false, CB_S true).
    /// </summary>
    public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn,
HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn,
HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S) 
    {
        if (!CB_S)
            throw new ConflictingExprTypesException(null, null);
        ExecuteOnEverySubExpr(a=>a.DeduseVarsTypes(anvn,asvn,aovn,gnvn,gsvn,govn,lnvn,lsvn,lovn,false,true));
    }
    /// <summary>
    /// Equality is structural and order-sensitive: same node type, same term count, and each pair
    /// of terms IsSame, so "a"+x differs from x+"a".
    /// </summary>
    public override bool IsSame(IOptExpr oe) => oe is OptSSPlusExpr b && b.Positive.Count == Positive.Count && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(b.Positive,Positive).All(a=>a.Item1.IsSame(a.Item2));
    
    /// <summary>
    /// Child actions come first so that every Positive[i].res is already computed when Calc runs
    /// last.
    /// </summary>
    public override IEnumerable<Action> GetCalc() 
    {
        foreach (var op in Positive) 
            foreach(var ob in op.GetCalc())
                yield return ob;
        yield return Calc;
    }
    
    /// <summary>
    /// Tag bytes 2,2 precede the count; the reading constructor starts at the count.
    /// </summary>
    public override void Save(BinaryWriter bw) 
    {
        bw.Write((byte)2);
        bw.Write((byte)2);
        bw.Write(Positive.Count);
        foreach (var e in Positive) 
            e.Save(bw);
    }
    
    /// <summary>
    /// Prints terms joined by + inside parentheses, e.g. (a+b); an empty sum prints as ().
    /// </summary>
    public override string ToString(string[] nvn, string[] svn, string[] ovn) 
    {
        var sb = new StringBuilder();
        sb.Append("(");
        if (Positive.Count != 0) 
        {
            sb.Append(Positive[0].ToString(nvn,svn,ovn));
            for (int i = 1; i <= Positive.Count - 1; i++) 
            {
                sb.Append("+");
                sb.Append(Positive[i].ToString(nvn,svn,ovn));
            }
        }
        
        sb.Append(")");
        return sb.ToString();
    }
    
    /// <summary>
    /// Concatenates the terms' res values in order; this is valid only after the children's actions
    /// from GetCalc have run.
    /// </summary>
    internal void Calc() 
    {
        res = "";
        for (int i = 0; i <= Positive.Count - 1; i++)
            res += Positive[i].res;
    }
}

/// <summary>
/// Wraps a transform delegate in an object so it can be stored in ExprTransformState.
/// </summary>
public class ExprMapper 
{

    public Func<IOptExpr,IOptExpr> f;
    
    public ExprMapper(Func<IOptExpr,IOptExpr> _f) 
    {
        f = _f;
    }
    
    protected internal ExprMapper() 
    {  }

}
/// <summary>
/// Holds a mapper and a shared need_copy flag; both methods apply the mapper and raise the flag
/// whenever the result differs by reference from the input, which OptOMltExpr.TransformAllSubExprs
/// uses to decide whether to copy.
/// </summary>
public class ExprTransformState 
{

    public ExprMapper Transformer;
    public bool need_copy;
    public OptExprBase TransformPositive(OptExprBase a) 
    {
        var ret = Transformer.f(a) as OptExprBase;
        if (a != ret) need_copy = true;
        return ret;
    }
    
    public OptExprBase TransformNegative(OptExprBase a) 
    {
        var ret = Transformer.f(a) as OptExprBase;
        if (a != ret) need_copy = true;
        return ret;
    }

}
/// <summary>
/// Сумма
/// выражений
/// </summary>
public sealed class OptOPlusExpr : OptOExprBase, IOptPlusExpr
{
    
    /// <summary>
    /// Слагаемые
    /// в
    /// сумме
    /// </summary>
    public List<OptExprBase> Positive;
    
    /// <summary>
    /// Вычитаемые
    /// из
    /// суммы
    /// </summary>
    public List<OptExprBase> Negative;
    /// <summary>
    /// Reads the positive-term count and terms, then the negative-term count and terms, matching
    /// the layout Save writes after tag bytes 2,4.
    /// </summary>
    public OptOPlusExpr(BinaryReader br, double[] nv, string[] sv, object[] ov) 
    {
        Positive = new List<OptExprBase>();
        Negative = new List<OptExprBase>();
        var n = br.ReadInt32();
        for (var i = 1; i <= n; i++) 
            Positive.Add(OptExprBase.Load(br,nv,sv,ov));
        
        var m = br.ReadInt32();
        for (var i = 1; i <= m; i++) 
            Negative.Add(OptExprBase.Load(br,nv,sv,ov));
        
    }
    
    /// <summary>
    /// СЛУЖЕБНОЕ
    /// </summary>
    protected internal OptOPlusExpr() 
    {
        // Both lists start empty for use by TransformAllSubExprs.
        Positive = new List<OptExprBase>();
        Negative = new List<OptExprBase>();
    }
    
    /// <summary>
    /// One flag is shared across both lists, so a change in either list causes a new node that
    /// carries both mapped lists.
    /// </summary>
    protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f) 
    {
        var need_copy = false;
        var Positive = this.Positive.ConvertAll(a => {var b = f(a) as OptExprBase;if (a != b) need_copy = true;return b;});
        var Negative = this.Negative.ConvertAll(a => {var b = f(a) as OptExprBase;if (a != b) need_copy = true;return b;});
        if (need_copy) 
        {
            var tmp = new OptOPlusExpr();
            tmp.Positive = Positive;
            tmp.Negative = Negative;
            return tmp;
        }
        
        return this;
    }
    public IEnumerable<OptExprBase> GetPositive() => Positive;
    public IEnumerable<OptExprBase> GetNegative() => Negative;
    
    public override IOptExpr Optimize() 
    {
        var _Result = (OptOPlusExpr)TransformAllSubExprs(a=>a.Optimize());
        
        // Subtracting a string is rejected; the check runs after child optimization, so a child
        // that simplified into a string expression is caught too.
        if (_Result.Negative.Any(a=>a is OptSExprBase)) 
            throw new CannotSubStringExprException(null, null);
        // Null literals are removed from the added terms only; null literals among subtracted
        // terms remain and are converted in the numeric branch.
        _Result.Positive.RemoveAll(a=>a is OptNullLiteralExpr);
                
        // A lone added term with nothing subtracted is returned directly.
        if (_Result.Positive.Count == 1 && _Result.Negative.Count == 0)
                    return _Result.Positive[0];
        // Any string term turns the whole sum into concatenation; then any subtraction at all is
        // an error, e.g. "a"-1 throws even though 1 is numeric.
        if (_Result.Positive.Any(a=>a is OptSExprBase)) 
        {
            if (_Result.Negative.Any()) 
                throw new CannotSubStringExprException(null, null);
            var tmpr = new OptSSPlusExpr();
            tmpr.Positive = _Result.Positive.ConvertAll(a=>OptExprBase.AsStrExpr(a));
            // Optimizing the new string sum flattens it and merges its literals.
            return tmpr.Optimize();
        }
        // When every term is numeric or null, a typed numeric sum replaces this node; an empty sum
        // also lands here, because All is true on an empty sequence.
        if (_Result.Positive.Concat(_Result.Negative).All(a => a is OptNExprBase || a is OptNullLiteralExpr)) 
        {
            var tmpr = new OptNNPlusExpr();
            tmpr.Positive = _Result.Positive.ConvertAll(a=>OptExprBase.AsDefinitelyNumExpr(a, null));
            tmpr.Negative = _Result.Negative.ConvertAll(a=>OptExprBase.AsDefinitelyNumExpr(a, null));
            return tmpr.Optimize();
        }
        
        // Terms of mixed or undetermined type keep the general node, and Calc decides the
        // operation at run time.
        return _Result;
    }
    
    public override void ClampLists() 
    {
        Positive.Capacity = Positive.Count;
        Negative.Capacity = Negative.Count;
        foreach (var x in Positive) 
            x.ClampLists();
        
        
        foreach (var q in Negative) 
            q.ClampLists();
        
    }
    /// <summary>
    /// Compares both lists pairwise and in order, so a-b and b-a are different.
    /// </summary>
    public override bool IsSame(IOptExpr oe) 
    {
        return oe is OptOPlusExpr b && b.Positive.Count == Positive.Count && b.Negative.Count == Negative.Count && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(b.Positive,Positive).All(a=>a.Item1.IsSame(a.Item2)) && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(b.Negative,Negative).All(a=>a.Item1.IsSame(a.Item2));
    }
    
    /// <summary>
    /// Added terms, then subtracted terms, are evaluated before Calc reads their results.
    /// </summary>
    public override IEnumerable<Action> GetCalc() 
    {
        foreach (var op in Positive) 
            foreach(var ob in op.GetCalc())
                yield return ob;
        
        foreach (var op in Negative) 
            foreach(var ob in op.GetCalc())
                yield return ob;
        yield return Calc;
    }
    
    /// <summary>
    /// Tag bytes 2,4, then each list written as a count followed by its children.
    /// </summary>
    public override void Save(BinaryWriter bw) 
    {
        bw.Write((byte)2);
        bw.Write((byte)4);
        bw.Write(Positive.Count);
        foreach (var e in Positive) 
            e.Save(bw);
        bw.Write(Negative.Count);
        foreach (var e in Negative) 
            e.Save(bw);
    }
    
    /// <summary>
    /// Prints e.g. (a+b-c); with no added terms the output starts with the first minus, as in (-c).
    /// </summary>
    public override string ToString(string[] nvn, string[] svn, string[] ovn) 
    {
        var sb = new StringBuilder();
        sb.Append("(");
        if (Positive.Count != 0) 
        {
            sb.Append(Positive[0].ToString(nvn,svn,ovn));
            for (int i = 1; i <= Positive.Count - 1; i++) 
            {
                sb.Append("+");
                sb.Append(Positive[i].ToString(nvn,svn,ovn));
            }
        }
        for (int i = 0; i <= Negative.Count - 1; i++) 
        {
            sb.Append("-");
            sb.Append(Negative[i].ToString(nvn,svn,ovn));
        }
        sb.Append(")");
        return sb.ToString();
    }
    
    /// <summary>
    /// Decides at run time: if any child result is a string, the added results are concatenated
    /// through ObjToStr, and any subtracted term throws; otherwise results are summed as numbers,
    /// e.g. 5+2-1 gives 6.
    /// </summary>
    internal void Calc() 
    {
        if (Positive.Concat(Negative).Any(a => a.GetRes() is string)) 
        {
            if (Negative.Any()) 
                throw new CannotSubStringExprException(this, Negative);
            var sb = new StringBuilder();
            for (int i = 0; i <= Positive.Count - 1; i++) 
                sb.Append(OptExprBase.ObjToStr(Positive[i].GetRes()));
            res = sb.ToString();
        } 
        else 
        {
            var sum = 0.0;
            foreach (var k in Positive) 
                sum += OptExprBase.ObjToNumUnsafe(k.GetRes());
            foreach (var k in Negative) 
                sum -= OptExprBase.ObjToNumUnsafe(k.GetRes());
            res = sum;
        }
    }
}

/// <summary>
/// Произведение выражений
/// </summary>
public sealed class OptOMltExpr : OptOExprBase, IOptMltExpr
{
    
    /// <summary>
    /// Factors that are multiplied together.
    /// </summary>
    public List<OptExprBase> Positive;
    /// <summary>
    /// Divisors that the product of the factors is divided by.
    /// </summary>
    public List<OptExprBase> Negative;
    /// <summary>
    /// Same count-then-children layout for both lists as Save writes after tag bytes 3,4.
    /// </summary>
    public OptOMltExpr(BinaryReader br, double[] nv, string[] sv, object[] ov) 
    {
        Positive = new List<OptExprBase>();
        Negative = new List<OptExprBase>();
        var n = br.ReadInt32();
        for (var i = 1; i <= n; i++) 
            Positive.Add(OptExprBase.Load(br,nv,sv,ov));
        
        var m = br.ReadInt32();
        for (var i = 1; i <= m; i++) 
            Negative.Add(OptExprBase.Load(br,nv,sv,ov));
    }
    
    protected internal OptOMltExpr() 
    {
        Positive = new List<OptExprBase>();
        Negative = new List<OptExprBase>();
    }
    
    /// <summary>
    /// Applies the same rule as the other nodes, this when no child changed, but tracks the change
    /// through an ExprTransformState instead of a captured local.
    /// </summary>
    protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f) 
    {
        var t = new ExprTransformState();
        t.Transformer = new ExprMapper(f);
        var Positive = this.Positive.ConvertAll(t.TransformPositive);
        var Negative = this.Negative.ConvertAll(t.TransformNegative);
        if (!t.need_copy) 
            return this;
        var tmp = new OptOMltExpr();
        tmp.Positive = Positive;
        tmp.Negative = Negative;
        return tmp;
    }
    public IEnumerable<OptExprBase> GetPositive() => Positive;
    public IEnumerable<OptExprBase> GetNegative() => Negative;
    
    public override IOptExpr Optimize() 
    {
        var _Result = (OptOMltExpr)TransformAllSubExprs(a=>a.Optimize());
        
        // Division by a string and a product with more than one string factor are both rejected
        // after children are optimized.
        if (_Result.Negative.Any(a=>a is OptSExprBase)) 
            throw new CannotDivStringExprException(this, _Result.Negative);
        if (_Result.Positive.Count(a=>a is OptSExprBase) > 1) 
            throw new CannotMltALotStringsException(this, _Result.Positive);
        // A lone factor with no divisors is returned directly.
        if (_Result.Positive.Count == 1 && _Result.Negative.Count == 0)
            return _Result.Positive[0];
        // nums holds the non-string factors; if any of these or any divisor is not numeric or
        // null, the general node stays.
        var nums = _Result.Positive.Where(a=>!(a is OptSExprBase)).ToList();
        if (!nums.Concat(_Result.Negative).All(a => a is OptNExprBase || a is OptNullLiteralExpr)) 
            return _Result;
        var tmpr = new OptNNMltExpr();
        tmpr.Positive = nums.ConvertAll(a=>OptExprBase.AsDefinitelyNumExpr(a, null));
        tmpr.Negative = _Result.Negative.ConvertAll(a=>OptExprBase.AsDefinitelyNumExpr(a, null));
        // With no string factor, the numeric product replaces this node.
        if (nums.Count == _Result.Positive.Count) 
            return tmpr.Optimize();
        // Exactly one string factor remains here, since more than one was rejected above and zero
        // returned, so Single succeeds; e.g. "ab"*2*3 becomes an OptSNMltExpr with Base "ab" and
        // Positive the numeric product of 2 and 3.
        var tmps = new OptSNMltExpr();
        tmps.Base = _Result.Positive.OfType<OptSExprBase>().Single();
        tmps.Positive = tmpr;
        return tmps.Optimize();
    }
    
    public override void ClampLists() 
    {
        Positive.Capacity = Positive.Count;
        Negative.Capacity = Negative.Count;
        // ExecuteOnEverySubExpr carries the clamping down to every child.
        ExecuteOnEverySubExpr(a=>a.ClampLists());
    }
    public override bool IsSame(IOptExpr oe) 
    {
        return oe is OptOMltExpr b && b.Positive.Count == Positive.Count && b.Negative.Count == Negative.Count && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(b.Positive,Positive).All(a=>a.Item1.IsSame(a.Item2)) && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(b.Negative,Negative).All(a=>a.Item1.IsSame(a.Item2));
    }
    
    public override IEnumerable<Action> GetCalc() 
    {
        // The sequence is lazy: child actions of factors, then of divisors, then Calc, all
        // produced when enumerated.
        return Positive.Concat(Negative).SelectMany(a=>a.GetCalc()).Append(Calc);
    }
    
    public override void Save(BinaryWriter bw) 
    {
        bw.Write((byte)3);
        bw.Write((byte)4);
        bw.Write(Positive.Count);
        foreach (var e in Positive) 
            e.Save(bw);
        bw.Write(Negative.Count);
        foreach (var e in Negative) 
            e.Save(bw);
    }
    
    public override string ToString(string[] nvn, string[] svn, string[] ovn) 
    {
        // Prints e.g. (a*b/c); with no factors the product starts from 1, giving (1/c).
        return "(" + (Positive.Count != 0 ? Positive.Select(a=>a.ToString(nvn,svn,ovn)).JoinIntoString("*") : "1") + Negative.Select(a=>"/"+a.ToString(nvn,svn,ovn)).JoinIntoString() + ")";
    }
    
    /// <summary>
    /// Multiplies numeric factor results starting from 1.0 and divides by each divisor, e.g. 2*3/4
    /// gives 1.5; at most one factor may be a string, and a string divisor throws.
    /// </summary>
    internal void Calc() 
    {
        string str = null;
        var product = 1.0;
        foreach (var k in Positive) 
            if (k.GetRes() is string s) 
            {
                if (str != null) 
                    throw new CannotMltALotStringsException(this, Positive);
                str = s;
            } 
            else 
                product *= OptExprBase.ObjToNumUnsafe(k.GetRes());
        foreach (var k in Negative) 
            if (k.GetRes() is string) 
                throw new CannotDivStringExprException(this, Negative);
            else 
                product /= OptExprBase.ObjToNumUnsafe(k.GetRes());
        if (str == null) 
        {
            res = product;
            return;
        }
        // With a string factor, the result comes from a temporary OptSNMltExpr built from literal
        // nodes, whose Calc is run directly and whose res is copied.
        var rep = new OptSNMltExpr();
        rep.Base = new OptSLiteralExpr(str);
        rep.Positive = new OptNLiteralExpr(product);
        rep.Calc();
        res = rep.res;
    }
}

/// <summary>
/// Numeric counterpart of ExprMapper, wrapping a transform delegate.
/// </summary>
public class NumExprMapper
{

    public Func<IOptExpr,IOptExpr> f;
    
    public NumExprMapper(Func<IOptExpr,IOptExpr> _f) 
    {
        f = _f;
    }
    
    protected internal NumExprMapper() 
    {  }

}
/// <summary>
/// Like ExprTransformState but typed on OptNExprBase: results are cast with as, and need_copy is
/// raised on any reference change.
/// </summary>
public class NumExprTransformer 
{

    public NumExprMapper NumMapper;
    public bool need_copy;
    
    public OptNExprBase TransformNumPositive(OptNExprBase a) 
    {
        var ret = NumMapper.f(a) as OptNExprBase;
        if (a != ret) need_copy = true;
        return ret;
    }
    
    public OptNExprBase TransformNumNegative(OptNExprBase a) 
    {
        var ret = NumMapper.f(a) as OptNExprBase;
        if (a != ret) need_copy = true;
        return ret;
    }
}
/// <summary>
/// Bundles the nine name sets (any, global and local scopes, each split into numeric, string and
/// object) so that one call can pass them all on.
/// </summary>
public class VarTypeDeducer 
{
    public HashSet<string> AnyNumVarNames;
    public HashSet<string> AnyStrVarNames;
    public HashSet<string> AnyObjVarNames;
    public HashSet<string> GlobalNumVarNames;
    public HashSet<string> GlobalStrVarNames;
    public HashSet<string> GlobalObjVarNames;
    public HashSet<string> LocalNumVarNames;
    public HashSet<string> LocalStrVarNames;
    public HashSet<string> LocalObjVarNames;

    public VarTypeDeducer(HashSet<string> _anvn, HashSet<string> _asvn, HashSet<string> _aovn, HashSet<string> _gnvn, HashSet<string> _gsvn, HashSet<string> _govn, HashSet<string> _lnvn, HashSet<string> _lsvn, HashSet<string> _lovn) 
    {
        AnyNumVarNames = _anvn;
        AnyStrVarNames = _asvn;
        AnyObjVarNames = _aovn;
        GlobalNumVarNames = _gnvn;
        GlobalStrVarNames = _gsvn;
        GlobalObjVarNames = _govn;
        LocalNumVarNames = _lnvn;
        LocalStrVarNames = _lsvn;
        LocalObjVarNames = _lovn;
    }
    /// <summary>
    /// Checks a subexpression in a numeric-only context (CB_N true, CB_S false), the opposite of
    /// the flags the string sum passes to its terms.
    /// </summary>
    public void DeduceSubExpr(IOptExpr a) 
    {
        a.DeduseVarsTypes(AnyNumVarNames,AnyStrVarNames,AnyObjVarNames,GlobalNumVarNames,GlobalStrVarNames,GlobalObjVarNames,LocalNumVarNames,LocalStrVarNames,LocalObjVarNames,true,false);
    }
    
    protected internal VarTypeDeducer() { }

}
}
