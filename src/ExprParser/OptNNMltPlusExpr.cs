/*
 * Defines expression nodes for numeric multiplication and division, numeric addition and
 * subtraction, and repetition of a string by a number. The numeric nodes keep separate Positive
 * and Negative operand lists: Positive operands are multiplied or added, and Negative operands are
 * divided or subtracted. Optimize first rewrites children through TransformAllSubExprs, which
 * returns the same node when no child reference changed, then flattens nested nodes of the same
 * kind and folds literal operands. GetCalc lists each child's evaluation actions before the node's
 * own Calc, so Calc reads children's res values already computed. Save writes two leading bytes
 * and then the operands, in the order the BinaryReader constructors read them back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace ExprParser
{
	#region Mlt
	#region OptNNMltExpr
	/// <summary>
	/// Stores a product as Positive factors divided by Negative factors; an empty Positive list
	/// stands for 1, as Calc and ToString show.
	/// </summary>
	public sealed class OptNNMltExpr : OptNExprBase, IOptMltExpr
	{
		public List<OptNExprBase/*!*/> Positive, Negative;
		
		
		#region Constructors
		
		/// <summary>
		/// Called by both constructors so the lists are never null after construction.
		/// </summary>
		public void InitLists()
		{
			Positive = new List<OptNExprBase>();
			Negative = new List<OptNExprBase>();
		}
		
		/// <summary>
		/// Reads Positive's count and that many children, then the same for Negative, matching the
		/// layout Save writes after its two leading bytes.
		/// </summary>
		public OptNNMltExpr(System.IO.BinaryReader br, double/*!*/[]/*!*/ nv, string/*!*/[]/*!*/ sv, object/*!*/[]/*!*/ ov)
		{
			InitLists();
			var
			  len_Positive = br.ReadInt32();
			for (int
			  i_Positive = 1;
			  i_Positive <= len_Positive;
			i_Positive++)
			Positive.Add((OptNExprBase)Load(br, nv, sv, ov));
			var
			  len_Negative = br.ReadInt32();
			for (int
			  i_Negative = 1;
			  i_Negative <= len_Negative;
			i_Negative++)
			Negative.Add((OptNExprBase)Load(br, nv, sv, ov));
		}
		
		protected internal OptNNMltExpr() : base()
		{
			InitLists();
		}
		
		#endregion Constructors
		
		#region TransformAllSubExprs
		/// <summary>
		/// Applies f to every factor and records whether any returned a different object; a new
		/// node is built only then, otherwise this exact instance comes back, so an unchanged
		/// subtree keeps its identity.
		/// </summary>
		protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ f)
		{
			var
			  need_copy = false;
			var
			  new_positive =
		
			Positive.ConvertAll((OptNExprBase/*!*/ e) =>
			{
				var
				  new_expr = ((OptExprBase)f(e));
				if (e != new_expr)
				need_copy = true;
				return (OptNExprBase)new_expr;
			});
			var
			  new_negative =
		
			Negative.ConvertAll((OptNExprBase/*!*/ e) =>
			{
				var
				  new_expr = ((OptExprBase)f(e));
				if (e != new_expr)
				need_copy = true;
				return (OptNExprBase)new_expr;
			});
			// Both converted lists are always built, but they are discarded when no factor
			// changed.
			if (need_copy)
			{
				var
				  res = new OptNNMltExpr();
				res.Positive = new_positive;
				res.Negative = new_negative;
				return res;
			}
			else return this;
		}
		#endregion TransformAllSubExprs
		
		public bool AnyNegative()
		{
			return Negative.Any();
		}
		
		#region GetPositive and GetNegative
		
		public IEnumerable<OptExprBase/*!*/>/*!*/ GetPositive()
		{
			return Positive.Select(a => (OptExprBase)a);
		}
		
		public IEnumerable<OptExprBase/*!*/>/*!*/ GetNegative()
		{
			return Negative.Select(a => (OptExprBase)a);
		}
		
		#endregion
		
		#region Optimize
		/// <summary>
		/// Optimizes children, then splices nested products into this one, drops literal 1 factors
		/// and folds the remaining literals.
		/// </summary>
		public override IOptExpr Optimize()
		{
			var
			  new_lists = TransformAllSubExprs(a => a.Optimize()) as OptNNMltExpr;
			var
			  new_oe = new OptNNMltExpr();
			// Factors of a nested product held under Negative swap sides, because a/(b/c) equals
			// a*c/b; for example, Negative holding (b/c) yields Positive c and Negative b.
			if (new_lists.Positive.Concat(new_lists.Negative).Any(a => a is IOptMltExpr))
			{
				new_oe = new OptNNMltExpr();
				foreach (var
				  item in
				  new_lists.Positive)
				{
					if (item is IOptMltExpr mlt)
					{
						// Spliced factors are converted with AsDefinitelyNumExpr and optimized
						// again before they join the flat lists.
						new_oe.Positive.AddRange(mlt.GetPositive().Select(sub =>
						OptExprBase.AsDefinitelyNumExpr(sub, null).Optimize() as OptNExprBase));
						new_oe.Negative.AddRange(mlt.GetNegative().Select(sub =>
						OptExprBase.AsDefinitelyNumExpr(sub, null).Optimize() as OptNExprBase));
						continue;
					}
					new_oe.Positive.Add(item);
				}
				foreach (var
				  item in
				  new_lists.Negative)
				{
					if (item is IOptMltExpr mlt)
					{
						new_oe.Negative.AddRange(mlt.GetPositive().Select(sub =>
						OptExprBase.AsDefinitelyNumExpr(sub, null).Optimize() as OptNExprBase));
						new_oe.Positive.AddRange(mlt.GetNegative().Select(sub =>
						OptExprBase.AsDefinitelyNumExpr(sub, null).Optimize() as OptNExprBase));
						continue;
					}
					new_oe.Negative.Add(item);
				}
			}
			else
			new_oe = new_lists;
			// Literal 1 factors change nothing in a product, so they are removed from both sides
			// before any counting.
			new_oe.Positive.RemoveAll(a => ((a is IOptLiteralExpr) && a.res == 1.0));
			new_oe.Negative.RemoveAll(a => ((a is IOptLiteralExpr) && a.res == 1.0));
			// A lone positive factor with no divisors is returned unwrapped.
			if (new_oe.Positive.Count == 1 && new_oe.Negative.Count == 0)
			return new_oe.Positive[0];
			else
			{
				var
				  PositiveNumberOfLiterals = new_oe.Positive.Count(a => a is IOptLiteralExpr);
				var
				  NegativeNumberOfLiterals = new_oe.Negative.Count(a => a is IOptLiteralExpr);
				// When every remaining factor is a literal, the whole product folds to one
				// literal, e.g. 2*3/4 gives 1.5; if both lists are empty, the counts match at zero
				// and the result is literal 1.
				if (PositiveNumberOfLiterals == new_oe.Positive.Count && NegativeNumberOfLiterals == new_oe.Negative.Count)
				{
					var
					  res = new OptNLiteralExpr(1);
					foreach (var
					  t in
					  new_oe.Positive
					  )
					{
						res.res *= t.res;
					}
					foreach (var
					  t in
					  new_oe.Negative
					  )
					{
						res.res /= t.res;
					}
					return res;
				}
				else
				if (PositiveNumberOfLiterals < 2 && NegativeNumberOfLiterals == 0)
				return new_oe;
				else
				{
					// Reached when there are two or more positive literals or any divisor literal;
					// fewer than two positive literals and no divisor literals return the node
					// unchanged. Non-literal factors are kept and the literals collapse into one
					// trailing factor, e.g. x*2*3/4 becomes x*1.5; a folded value of exactly 1
					// adds no factor.
					var
					  res = new OptNNMltExpr();
					var
					  literals = 1.0;
					
					foreach (var
					  t in
					  new_oe.Positive)
					{
						if (t is IOptLiteralExpr) literals *= t.res; else
						res.Positive.Add(t);
					}
					foreach (var
					  t in
					  new_oe.Negative)
					{
						if (t is IOptLiteralExpr) literals /= t.res; else
						res.Negative.Add(t);
					}
					if (literals != 1.0)
					res.Positive.Add(new OptNLiteralExpr(literals));
					return res;
				}
			}
		}
		#endregion
		
		#region ClampLists
		/// <summary>
		/// Trims each list's capacity to its count, then recurses into every factor.
		/// </summary>
		public override void ClampLists()
		{
			Positive.Capacity = Positive.Count;
			Negative.Capacity = Negative.Count;
			foreach (var
			  e in
			  Positive)
			e.ClampLists();
			foreach (var
			  e in
			  Negative)
			e.ClampLists();
		}
		#endregion ClampLists
		
		#region DeduseVarsTypes
		
		/// <summary>
		/// A product is numeric, so a caller that disallows numbers gets
		/// ConflictingExprTypesException; every factor is then deduced in numeric context.
		/// </summary>
		public override void DeduseVarsTypes(HashSet<string>/*!*/ anvn, HashSet<string>/*!*/ asvn, HashSet<string>/*!*/ aovn, HashSet<string>/*!*/ gnvn, HashSet<string>/*!*/ gsvn, HashSet<string>/*!*/ govn, HashSet<string>/*!*/ lnvn, HashSet<string>/*!*/ lsvn, HashSet<string>/*!*/ lovn, bool CB_N, bool CB_S/*!*/
		)
		{
			if (CB_N == false)
			throw new ConflictingExprTypesException(null, null);
			ExecuteOnEverySubExpr(oe => oe.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false));
		}
		
		#endregion
		
		#region IsSame
		/// <summary>
		/// Compares factors pairwise in list order, so a*b is not the same as b*a.
		/// </summary>
		public override bool IsSame(IOptExpr oe)
		{
			var
			  result = false;
			if (oe is OptNNMltExpr other)
			{
				
				if (other.Positive.Count == Positive.Count)
				if (other.Negative.Count == Negative.Count)
				result = other.Positive.Zip(Positive, (x, y) => Tuple.Create(x, y)).All(pair => pair.Item1.IsSame(pair.Item2)) && other.Negative.Zip(Negative, (x, y) => Tuple.Create(x, y)).All(pair => pair.Item1.IsSame(pair.Item2));
			}
			return result;
		}
		#endregion IsSame
		
		#region Calc
		
		/// <summary>
		/// Yields every factor's actions first and this node's Calc last, so Calc reads results
		/// already computed in the same run.
		/// </summary>
		public override IEnumerable<Action> GetCalc()
		{
			foreach (var op in Positive.Concat(Negative))
				foreach (var ob in op.GetCalc())
					yield return ob;
			yield return Calc;
		}
		
		/// <summary>
		/// Starts from 1, multiplies by each positive result and divides by each negative one; with
		/// no factors at all, res stays 1.
		/// </summary>
		internal void Calc()
		{
			res = 1.0;
			for (int i = 0; i < Positive.Count; i++)
				res *= Positive[i].res;
			for (int i = 0; i < Negative.Count; i++)
				res /= Negative[i].res;
		}
		#endregion Calc
		#region Save
		
		public override void Save(System.IO.BinaryWriter bw)
		{
			// These two leading bytes precede the counts and children that the BinaryReader
			// constructor reads.
			bw.Write((byte)3);
			bw.Write((byte)1);
			bw.Write(Positive.Count);
			foreach (var
			  item in
			  Positive)
			item.Save(bw);
			bw.Write(Negative.Count);
			foreach (var
			  item in
			  Negative)
			item.Save(bw);
		}
		#endregion Save
		
		/// <summary>
		/// Renders as "(a*b/c)"; with no positive factors the text starts with 1, e.g. "(1/c)".
		/// </summary>
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var
			  res = "";
			var
			  sb = new System.Text.StringBuilder();
			sb.Append("(");
			if (Positive.Count > 0)
			{
				sb.Append(Positive[0].ToString(nvn, svn, ovn));
				for (int i = (1), _to = ((Positive.Count) - 1); i <= _to; i++)
				{
					sb.Append("*");
					sb.Append(Positive[i].ToString(nvn, svn, ovn));
				}
			}
			else
			sb.Append("1");
			for (int i = 0, _to = ((Negative.Count) - 1); i <= _to; i++)
			{
				sb.Append("/");
				sb.Append(Negative[i].ToString(nvn, svn, ovn));
			}
			sb.Append(")");
			res = sb.ToString();
			return res;
		}
	}
	#endregion OptNNMltExpr
	#region OptSNMltExpr
	/// <summary>
	/// Repeats the string result of Base as many times as the rounded numeric result of Positive;
	/// it has no divisors, so AnyNegative is false and GetNegative is empty.
	/// </summary>
	public sealed class OptSNMltExpr : OptSExprBase, IOptMltExpr
	{
		public OptSExprBase Base;
		public OptNExprBase Positive;
		
		#region Constructors
		
		public OptSNMltExpr(System.IO.BinaryReader br, double/*!*/[]/*!*/ nv, string/*!*/[]/*!*/ sv, object/*!*/[]/*!*/ ov) : base()
		{
			Base = (OptSExprBase)Load(br, nv, sv, ov);
			Positive = (OptNExprBase)Load(br, nv, sv, ov);
		}
		
		protected internal OptSNMltExpr() : base() { }
		
		#endregion Constructors
		
		#region TransformAllSubExprs
		/// <summary>
		/// Builds a new node only when f changed Base or Positive by reference; otherwise it
		/// returns this.
		/// </summary>
		protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ f)
		{
			var
			  new_base = f(Base) as OptSExprBase;
			var
			  new_positive = f(Positive) as OptNExprBase;
			if ((Base == new_base) && (Positive == new_positive))
			return this;
			else
			{
				var
				  res = new OptSNMltExpr();
				res.Base = new_base;
				res.Positive = new_positive;
				return res;
			}
		}
		#endregion TransformAllSubExprs
		
		public bool AnyNegative()
		{
			return false;
		}
		
		#region GetPositive and GetNegative
		
		public IEnumerable<OptExprBase/*!*/>/*!*/ GetPositive()
		{
			return new OptExprBase[]{Base, Positive};
		}
		
		public IEnumerable<OptExprBase/*!*/>/*!*/ GetNegative()
		{
			return new OptExprBase[0];
		}
		
		#endregion
		
		#region Optimize
		public override IOptExpr Optimize()
		{
			var
			  new_lists = TransformAllSubExprs(a => a.Optimize()) as OptSNMltExpr;
			var
			  new_oe = new OptSNMltExpr();
			// When Base is itself a product, its single string operand becomes the new base and
			// its numeric operands join a fresh numeric product together with Positive; a second
			// string operand raises CannotMltALotStringsException.
			if (new_lists.Base is IOptMltExpr base_mlt)
			{
				new_oe = new OptSNMltExpr();
				var
				  new_positive = new OptNNMltExpr();
				foreach (var
				  item in
				  base_mlt.GetPositive())
				{
					if (item is OptSExprBase)
					{
						if (new_oe.Base == null)
						new_oe.Base = item as OptSExprBase; else throw new CannotMltALotStringsException(null, new object[2]);
					}
					else
					new_positive.Positive.Add(OptExprBase.AsDefinitelyNumExpr(item, () => throw new CannotMltALotStringsException(null, new object[2])
					));
				}
				// A numeric product count is spliced factor by factor, keeping its divisors as
				// divisors; any other count becomes one more positive factor.
				if (new_lists.Positive is OptNNMltExpr positive_mlt)
				{
					new_positive.Positive.AddRange(positive_mlt.Positive);
					new_positive.Negative.AddRange(positive_mlt.Negative);
				}
				else
				new_positive.Positive.Add(new_lists.Positive);
				new_oe.Positive = new_positive;
			}
			else
			new_oe = new_lists;
			// With both a literal string and a literal count, the repetition is done now and a
			// string literal is returned; otherwise a literal count of 1 returns the base alone,
			// since repeating once leaves it unchanged.
			if (new_oe.Base is IOptLiteralExpr && new_oe.Positive is IOptLiteralExpr)
			{
				var
				  b = new_oe.Base.res;
				var
				  p = new_oe.Positive.res;
				if (double.IsNaN(p) || double.IsInfinity(p)) throw new CannotConvertToIntException(this, p);
				// Rounds by adding 0.5 and truncating through BigInteger, e.g. 2.6 becomes 3 and
				// 2.4 becomes 2; counts above -1.5, such as -0.7, truncate to 0 and give an empty
				// string instead of an error.
				var
				  c = new System.Numerics.BigInteger(p + 0.5);
				if (c < 0)
				throw new CanNotMltNegStringException(this, c);
				// The result length is checked as a BigInteger before the int cast, e.g. "ab"
				// times 3 needs 6 characters.
				var
				  strlen = c * b.Length;
				if (strlen > int.MaxValue)
				throw new TooBigStringException(this, strlen);
				var
				  sb = new System.Text.StringBuilder((int)strlen);
				// When the length is zero, from an empty string or a zero count, the loop runs no
				// times.
				for (int
				  i = (1),
				  _to = strlen == 0 ? 0 : (int)c;
				  i <= _to;
				 i += 1)
				sb.Append(b);
				return new OptSLiteralExpr(sb.ToString());
			}
			else
			if (new_oe.Positive is IOptLiteralExpr && new_oe.Positive.res == 1)
			return new_oe.Base;
			else
			return new_oe;
		}
		#endregion Optimize
		
		#region ClampLists
		public override void ClampLists()
		{
			Base.ClampLists();
			Positive.ClampLists();
		}
		#endregion ClampLists
		
		#region DeduseVarsTypes
		
		public override void DeduseVarsTypes(HashSet<string>/*!*/ anvn, HashSet<string>/*!*/ asvn, HashSet<string>/*!*/ aovn, HashSet<string>/*!*/ gnvn, HashSet<string>/*!*/ gsvn, HashSet<string>/*!*/ govn, HashSet<string>/*!*/ lnvn, HashSet<string>/*!*/ lsvn, HashSet<string>/*!*/ lovn, bool CB_N, bool CB_S/*!*/
		)
		{
			// The node yields a string, so the caller must allow string context; Base is then
			// deduced as a string and Positive as a number.
			if (CB_S == false)
			throw new ConflictingExprTypesException(null, null);
			Base.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, false, true);
			Positive.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false);
		}
		
		#endregion
		
		#region IsSame
		public override bool IsSame(IOptExpr oe)
		{
			var
			  result = false;
			
			if (oe is OptSNMltExpr other)
			
				result = other.Base.IsSame(Base) && other.Positive.IsSame(Positive);
			return result;
		}
		#endregion IsSame
		
		#region Calc
		
		/// <summary>
		/// Base and Positive are evaluated before this node's Calc.
		/// </summary>
		public override IEnumerable<Action> GetCalc()
		{
			foreach (var op in new OptExprBase[]{Base, Positive})
				foreach (var ob in op.GetCalc())
					yield return ob;
			yield return Calc;
		}
		
		/// <summary>
		/// Applies at run time the same checks and rounding as the literal case in Optimize: NaN or
		/// infinite counts, negative rounded counts and results longer than int.MaxValue each
		/// throw.
		/// </summary>
		internal void Calc()
		{
			var
			  str = Base.res;
			var
			  count = Positive.res;
			if (double.IsNaN(count) || double.IsInfinity(count)) throw new CannotConvertToIntException(this, count);
			var
			  num = new System.Numerics.BigInteger(count + 0.5);
			if (num < 0)
			throw new CanNotMltNegStringException(this, num);
			var
			  strlen = num * str.Length;
			if (strlen > int.MaxValue)
			throw new TooBigStringException(this, strlen);
			var
			  sb = new System.Text.StringBuilder((int)strlen);
			for (int i = 1, _to = strlen == 0 ? 0 : (int)num; i <= _to; i++)
				sb.Append(str);
			res = sb.ToString();
		}
		#endregion Calc
		#region Save
		
		public override void Save(System.IO.BinaryWriter bw)
		{
			// Uses the same first byte as the numeric product but a different second byte,
			// followed by Base and then Positive.
			bw.Write((byte)3);
			bw.Write((byte)2);
			Base.Save(bw);
			Positive.Save(bw);
		}
		#endregion Save
		
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var
			  res = "";
			var
			  sb = new System.Text.StringBuilder();
			sb.Append("(");
			sb.Append(Base.ToString(nvn, svn, ovn));
			sb.Append("*");
			sb.Append(Positive.ToString(nvn, svn, ovn));
			sb.Append(")");
			res = sb.ToString();
			return res;
		}
	}
	#endregion OptSNMltExpr
	#endregion Mlt
	
	#region Plus
	#region OptNNPlusExpr
	/// <summary>
	/// Stores a sum as Positive terms minus Negative terms; Calc starts from 0.
	/// </summary>
	public sealed class OptNNPlusExpr : OptNExprBase, IOptPlusExpr
	{
		public List<OptNExprBase/*!*/> Positive, Negative;
		
		#region Constructors
		
		public void InitLists()
		{
			Positive = new List<OptNExprBase>();
			Negative = new List<OptNExprBase>();
		}
		
		public OptNNPlusExpr(System.IO.BinaryReader br, double/*!*/[]/*!*/ nv, string/*!*/[]/*!*/ sv, object/*!*/[]/*!*/ ov)
		{
			InitLists();
			var len_Positive = br.ReadInt32();
			for (int i = 1; i <= len_Positive; i++)
				Positive.Add((OptNExprBase)Load(br, nv, sv, ov));
			var len_Negative = br.ReadInt32();
			for (int i = 1; i <= len_Negative; i++)
				Negative.Add((OptNExprBase)Load(br, nv, sv, ov));
		}
		
		protected internal OptNNPlusExpr() : base()
		{
			InitLists();
		}
		
		#endregion Constructors
		
		/// <summary>
		/// Maps each term through a NumExprTransformer wrapping f and returns this when its
		/// need_copy flag is false, otherwise a new node with the converted lists.
		/// </summary>
		protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ f)
		{
			var t = new NumExprTransformer();
			t.NumMapper = new NumExprMapper(f);
			var new_positive = Positive.ConvertAll(t.TransformNumPositive);
			var new_negative = Negative.ConvertAll(t.TransformNumNegative);
			if (!t.need_copy)
				return this;
			var res = new OptNNPlusExpr();
			res.Positive = new_positive;
			res.Negative = new_negative;
			return res;
		}
		
		public IEnumerable<OptExprBase/*!*/>/*!*/ GetPositive()
		{
			return Positive;
		}
		
		/// <summary>
		/// Optimizes children, splices nested sums into this one and folds all literal terms into
		/// at most one.
		/// </summary>
		public override IOptExpr Optimize()
		{
			var new_lists = TransformAllSubExprs(a => a.Optimize()) as OptNNPlusExpr;
			var new_oe = new OptNNPlusExpr();
			foreach (var item in new_lists.Positive)
				if (item is OptNNPlusExpr plus)
				{
					new_oe.Positive.AddRange(plus.Positive);
					new_oe.Negative.AddRange(plus.Negative);
				}
				else
					new_oe.Positive.Add(item);
			// A nested sum held under Negative swaps sides, since a-(b-c) equals a-b+c.
			foreach (var item in new_lists.Negative)
				if (item is OptNNPlusExpr plus)
				{
					new_oe.Negative.AddRange(plus.Positive);
					new_oe.Positive.AddRange(plus.Negative);
				}
				else
					new_oe.Negative.Add(item);
			// Literal terms are summed with their signs, e.g. x+2-5 gives -3, which is added back
			// below as the negative term 3 so the result reads x-3.
			var literals = new_oe.Positive.Where(a => a is IOptLiteralExpr).Sum(a => a.res) - new_oe.Negative.Where(a => a is IOptLiteralExpr).Sum(a => a.res);
			new_oe.Positive.RemoveAll(a => a is IOptLiteralExpr);
			new_oe.Negative.RemoveAll(a => a is IOptLiteralExpr);
			// A sum made only of literals becomes one literal, which is 0 when no terms were left.
			if (new_oe.Positive.Count == 0 && new_oe.Negative.Count == 0)
				return new OptNLiteralExpr(literals);
			// A folded total of exactly zero adds no term.
			if (literals < 0.0)
				new_oe.Negative.Add(new OptNLiteralExpr(-literals));
			else if (literals != 0.0)
				new_oe.Positive.Add(new OptNLiteralExpr(literals));
			if (new_oe.Positive.Count == 1 && new_oe.Negative.Count == 0)
				return new_oe.Positive[0];
			return new_oe;
		}
		
		public override void ClampLists()
		{
			Positive.Capacity = Positive.Count;
			Negative.Capacity = Negative.Count;
			ExecuteOnEverySubExpr(a => a.ClampLists());
		}
		
		public override void DeduseVarsTypes(HashSet<string>/*!*/ anvn, HashSet<string>/*!*/ asvn, HashSet<string>/*!*/ aovn, HashSet<string>/*!*/ gnvn, HashSet<string>/*!*/ gsvn, HashSet<string>/*!*/ govn, HashSet<string>/*!*/ lnvn, HashSet<string>/*!*/ lsvn, HashSet<string>/*!*/ lovn, bool CB_N, bool CB_S/*!*/
		)
		{
			if (CB_N == false)
			throw new ConflictingExprTypesException(null, null);
			// Terms are handed to a VarTypeDeducer built from the nine name sets, after the CB_N
			// check above rejects a context that disallows numbers.
			ExecuteOnEverySubExpr(new VarTypeDeducer(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn).DeduceSubExpr);
		}
		
		public override bool IsSame(IOptExpr oe)
		{
			// Term lists must match in length and pairwise in order.
			return oe is OptNNPlusExpr other && other.Positive.Count == Positive.Count && other.Negative.Count == Negative.Count
				&& other.Positive.Zip(Positive, (x, y) => x.IsSame(y)).All(a => a) && other.Negative.Zip(Negative, (x, y) => x.IsSame(y)).All(a => a);
		}
		
		public override IEnumerable<Action> GetCalc()
		{
			foreach (var op in Positive.Concat(Negative))
				foreach (var ob in op.GetCalc())
					yield return ob;
			yield return Calc;
		}
		
		internal void Calc()
		{
			res = 0.0;
			for (int i = 0; i < Positive.Count; i++)
				res += Positive[i].res;
			for (int i = 0; i < Negative.Count; i++)
				res -= Negative[i].res;
		}
		
		public override void Save(System.IO.BinaryWriter bw)
		{
			bw.Write((byte)2);
			bw.Write((byte)1);
			bw.Write(Positive.Count);
			foreach (var item in Positive)
				item.Save(bw);
			bw.Write(Negative.Count);
			foreach (var item in Negative)
				item.Save(bw);
		}
		
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			// Renders the positives joined by "+", followed by each negative with a "-" prefix,
			// e.g. "(a+b-c)"; with no positives the text starts with "-".
			return "(" + string.Join("+", Positive.Select(a => a.ToString(nvn, svn, ovn))) + string.Concat(Negative.Select(a => "-" + a.ToString(nvn, svn, ovn))) + ")";
		}
	}
	#endregion OptNNPlusExpr
	#endregion Plus
	
}
