/*
 * Represents a left-associative power chain: Positive[0] is the base, and each later element is
 * applied as an exponent in turn, so (a^b^c) means (a^b)^c. Optimize rewrites the chain using
 * (a^b)^c = a^(b*c). It flattens a power chain in the base position, drops literal-1 exponents,
 * and folds all-literal chains to one value. It also folds literal exponents into a literal base,
 * or else multiplies them into a single exponent. Calc evaluates the chain left to right into res.
 */
using System.Linq;

namespace ExprParser
{
	
	public sealed class OptNPowExpr : OptNExprBase, IOptPowExpr
	{
		
		public System.Collections.Generic.List<OptNExprBase> Positive;
		
		public void ResetPositive() => Positive = new System.Collections.Generic.List<OptNExprBase>();
		
		public OptNPowExpr(System.IO.BinaryReader br, double[] nv, string[] sv, object[] ov)
		{
			ResetPositive();
			int i;
			int count = br.ReadInt32();
			for (i = 1; i <= count; ++i)
			{
				Positive.Add((OptNExprBase)OptExprBase.Load(br, nv, sv, ov));
			} //for
		}
		
		protected internal OptNPowExpr()
		{
			ResetPositive();
		}
		
		protected internal override IOptExpr TransformAllSubExprs(System.Func<IOptExpr, IOptExpr> f)
		{
			var need_copy = false;
			// A new node is built only when some element changed identity; otherwise the same
			// instance is returned.
			var new_positive = this.Positive.ConvertAll(a=>{var b=(OptNExprBase)f(a);if(!ReferenceEquals(a,b))need_copy=true;return b;});
			if (need_copy)
			
			return new OptNPowExpr
			{
				Positive = new_positive
			};
			else
			return this;
		}
		
		protected internal OptExprBase AsOptExpr(OptNExprBase a)
		{
			return a;
		}
		
		public System.Collections.Generic.IEnumerable<OptExprBase> GetPositive()
		{
			return this.Positive.Select(AsOptExpr);
		}
		
		protected internal IOptExpr OptimizeSub(IOptExpr a)
		{
			return a.Optimize();
		}
		
		protected internal bool IsRedundantUnit(OptNExprBase a)
		{
			return a != Positive[0] && a is OptNLiteralExpr && a.res == 1.0;
		}
		
		protected internal bool IsLiteral(OptNExprBase a)
		{
			return a is IOptLiteralExpr;
		}
		
		public override IOptExpr Optimize()
		{
			var this_pow = this.TransformAllSubExprs(OptimizeSub) as OptNPowExpr;
			OptNPowExpr pow;
			// A chain in the base position is flattened. For ((a^b)^c), the inner elements a and b
			// are taken, each converted to a numeric expression and optimized again, and then the
			// outer exponent c is appended, giving a^b^c.
			if (this_pow.Positive[0] is IOptPowExpr inner_pow)
			{
				pow = new OptNPowExpr();
				foreach (var e in inner_pow.GetPositive())
				{
					pow.Positive.Add(OptExprBase.AsDefinitelyNumExpr(e, null).Optimize() as OptNExprBase);
				} //foreach
				pow.Positive.AddRange(this_pow.Positive.Skip(1));
			}
			else
			pow = this_pow;
			var basis = pow.Positive[0];
			// An exponent that is a literal 1 leaves the value unchanged, so it is removed; the
			// base itself is kept.
			pow.Positive.RemoveAll(oe => oe != basis && IsRedundantUnit(oe));
			if (pow.Positive.Count == 1)
			return pow.Positive[0];
			var literal_count = pow.Positive.Count(IsLiteral);
			if (literal_count == pow.Positive.Count)
			{
				var literal_value = pow.Positive[0].res;
				foreach (var a in pow.Positive.Skip(1))
				{
					literal_value = System.Math.Pow(literal_value, a.res);
				} //foreach
				return new OptNLiteralExpr(literal_value);
			} //if
			// With fewer than two literals there is nothing to combine.
			if (literal_count < 2)
			return pow;
			if (pow.Positive[0] is OptNLiteralExpr literal_base)
			{
				// The literal base is copied before its res is raised, so the node held by the
				// original chain is not changed.
				literal_base = new OptNLiteralExpr(literal_base.res);
				var ret = new OptNPowExpr();
				ret.Positive.Add(literal_base);
				// Literal exponents are folded into the base, and non-literal ones stay in order.
				// For 2^x^3, the base becomes 2^3 = 8 and the result is 8^x, equal to 2^(3x).
				foreach (var a in pow.Positive.Skip(1))
				{
					if (a is IOptLiteralExpr)
					{
						literal_base.res = System.Math.Pow(literal_base.res, a.res);
					} //if
					else
					ret.Positive.Add(a);
				} //foreach
				return ret;
			} //if
			var merged = new OptNPowExpr();
			var literal = 1.0;
			merged.Positive.Add(pow.Positive[0]);
			foreach (var a in pow.Positive.Skip(1))
			{
				// Finite literal exponents are multiplied together, so x^2^3 becomes x^6. Infinite
				// ones stay separate, because a product with a zero exponent would give NaN.
				if (a is IOptLiteralExpr && !double.IsInfinity(a.res))
				{
					literal *= a.res;
				} //if
				else
				merged.Positive.Add(a);
			} //foreach
			// A product of 1 contributes nothing, so no exponent is added.
			if (literal != 1.0)
			merged.Positive.Add(new OptNLiteralExpr(literal));
			if (merged.Positive.Count == 1)
			return merged.Positive[0];
			return merged;
		}
		
		public override void ClampLists()
		{
			// Trims the list's spare capacity to its element count before recursing.
			this.Positive.Capacity = this.Positive.Count;
			foreach (var oe in this.Positive)
			oe.ClampLists();
		}
		
		public override void DeduseVarsTypes(System.Collections.Generic.HashSet<string> anvn, System.Collections.Generic.HashSet<string> asvn, System.Collections.Generic.HashSet<string> aovn, System.Collections.Generic.HashSet<string> gnvn, System.Collections.Generic.HashSet<string> gsvn, System.Collections.Generic.HashSet<string> govn, System.Collections.Generic.HashSet<string> lnvn, System.Collections.Generic.HashSet<string> lsvn, System.Collections.Generic.HashSet<string> lovn, bool CB_N, bool CB_S)
		{
			if (!CB_N)
			throw new ConflictingExprTypesException(null, null);
			// Every element, base and exponents alike, must be numeric, so each gets (true,
			// false).
			this.ExecuteOnEverySubExpr(a=>a.DeduseVarsTypes(anvn,asvn,aovn,gnvn,gsvn,govn,lnvn,lsvn,lovn,true,false));
		}
		
		protected internal bool IsSameElement(System.Tuple<OptNExprBase, OptNExprBase> a)
		{
			return a.Item1.IsSame(a.Item2);
		}
		
		public override bool IsSame(IOptExpr oe)
		{
			bool res;
			var e = oe as OptNPowExpr;
			// Elements are compared pairwise in order, so x^2^3 and x^3^2 are not the same even
			// though they are equal in value.
			if (e == null)
			res = false;
			else if (e.Positive.Count == this.Positive.Count)
			res = e.Positive.Zip(this.Positive, System.Tuple.Create).All(IsSameElement);
			else res = false;
			return res;
		}
		
		public override System.Collections.Generic.IEnumerable<System.Action> GetCalc()
		{
			var calc = new CalcSequence();
			calc.pow = this;
			return calc;
		}
		
		public override void Save(System.IO.BinaryWriter bw)
		{
			// Two fixed bytes precede the count; the loading constructor reads only the count and
			// the elements.
			bw.Write((byte)4);
			bw.Write((byte)1);
			bw.Write(this.Positive.Count);
			foreach (var e in this.Positive)
			e.Save(bw);
		}
		
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var ret = "";
			
			var sb = new System.Text.StringBuilder();
			sb.Append("(");
			sb.Append(this.Positive[0].ToString(nvn, svn, ovn));
			for (var i = 1; i <= this.Positive.Count - 1; ++i)
			{
				sb.Append("^");
				sb.Append(this.Positive[i].ToString(nvn, svn, ovn));
			} //for
			sb.Append(")");
			ret = sb.ToString();
			
			return ret;
		}
		
		/// <summary>
		/// Example: elements 2, 3, 2 give (2^3)^2 = 64.
		/// </summary>
		internal void Calc()
		{
			res = Positive[0].res;
			for (var i = 1; i <= this.Positive.Count - 1; ++i)
			{
				res = System.Math.Pow(res, Positive[i].res);
			} //for
		}
	}
}
