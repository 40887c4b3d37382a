/*
 * Represents a function call with a numeric result as a node holding a name and an ordered
 * parameter array, with concrete subclasses supplying the parameter types, copying and checks. The
 * loading constructor reads a parameter count and then each parameter through OptExprBase.Load,
 * matching the order Save writes them. Optimize first optimizes every parameter, then checks the
 * result. If all parameters ended up literal, it runs the calculation actions and folds the node
 * into a numeric literal. DeduseVarsTypes passes each declared parameter type down to its
 * sub-expression as the pair of allowed-type flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace ExprParser
{
	
	
	public abstract class OptNFuncExpr : OptNExprBase, IOptFuncExpr
	{
		
		public string name;
		
		public OptExprBase[] par;
		
		public abstract IOptFuncExpr Copy(OptExprBase[] par);
		
		public abstract Type[] GetTps();
		
		public abstract void CheckParams();
		
		public void EnsureName()
		{
			if (string.IsNullOrEmpty(name)) name = "";
		}
		
		public OptNFuncExpr(System.IO.BinaryReader br, string name, double[] nv, string[] sv, object[] ov)
		{
			EnsureName();
			this.name = name;
			this.par = new OptExprBase[br.ReadInt32()];
			for (var i = 0; i <= this.par.Length - 1; ++i)
			{
				this.par[i] = OptExprBase.Load(br, nv, sv, ov);
			} //for
		}
		
		protected internal OptNFuncExpr()
		{
			EnsureName();
		}
		
		protected internal override IOptExpr TransformAllSubExprs(System.Func<IOptExpr, IOptExpr> f)
		{
			var need_copy = false;
			// The lambda flips need_copy as soon as any parameter comes back as a different
			// object, so an unchanged subtree keeps this same node instead of allocating a copy.
			var new_par = Array.ConvertAll(this.par, a=>{var b=f(a) as OptExprBase;if(!ReferenceEquals(a,b))need_copy=true;return b;});
			return need_copy ? this.Copy(new_par) : this;
		}
		
		protected internal IOptExpr OptimizeParam(IOptExpr a)
		{
			return a.Optimize();
		}
		
		protected internal bool IsLiteralParam(OptExprBase a)
		{
			return a is IOptLiteralExpr;
		}
		
		protected internal System.Collections.Generic.IEnumerable<System.Action> GetSubCalcs(OptExprBase a)
		{
			return a.GetCalc();
		}
		
		public override System.Collections.Generic.IEnumerable<System.Action> GetCalc()
		{
			return this.par.SelectMany(GetSubCalcs);
		}
		
		public override IOptExpr Optimize()
		{
			// Parameters are optimized before CheckParams, so the type checks see the simplified
			// parameters rather than the parsed ones.
			var this_fun = this.TransformAllSubExprs(OptimizeParam) as OptNFuncExpr;
			this_fun.CheckParams();
			// Example: a call whose two parameters optimized to the literals 2 and 3 runs every
			// action from GetCalc and is replaced by a literal holding the resulting res.
			if (this_fun.par.All(IsLiteralParam))
			{
				foreach (var a in this_fun.GetCalc())
				{
					a();
				} //foreach
				return new OptNLiteralExpr(this_fun.res);
			} //if
			return this_fun;
		}
		
		public override void ClampLists()
		{
			foreach (var e in this.par)
			e.ClampLists();
		}
		
		public override void DeduseVarsTypes(System.Collections.Generic.HashSet<string> anvn, System.Collections.Generic.HashSet<string> asvn, System.Collections.Generic.HashSet<string> aovn, System.Collections.Generic.HashSet<string> gnvn, System.Collections.Generic.HashSet<string> gsvn, System.Collections.Generic.HashSet<string> govn, System.Collections.Generic.HashSet<string> lnvn, System.Collections.Generic.HashSet<string> lsvn, System.Collections.Generic.HashSet<string> lovn, bool CB_N, bool CB_S)
		{
			// This node yields a number, so a context that does not accept numbers is a type
			// conflict.
			if (!CB_N)
			throw new ConflictingExprTypesException(null, null);
			var tps = this.GetTps();
			for (var i = 0; i <= tps.Length - 1; ++i)
			{
				// Each parameter gets flags from its declared type. A double parameter receives
				// (true, false), a string parameter (false, true), and an object parameter (true,
				// true).
				this.par[i].DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, tps[i]!=typeof(string), tps[i]!=typeof(double));
			} //for
		}
		
		protected internal bool IsSameParam(Tuple<OptExprBase, OptExprBase> a)
		{
			return a.Item1.IsSame(a.Item2);
		}
		
		public override bool IsSame(IOptExpr oe)
		{
			bool res;
			var e = oe as OptNFuncExpr;
			// The exact runtime type must match, so two different function subclasses never
			// compare equal even with identical parameters; the name is not compared.
			if (e == null || e.GetType() != this.GetType())
			res = false;
			else if (e.par.Length == this.par.Length)
			res = e.par.Zip(this.par, Tuple.Create).All(IsSameParam);
			else res = false;
			return res;
		}
		
		public override void Save(System.IO.BinaryWriter bw)
		{
			// Only the count and the parameters are written; the name is not, and the loading
			// constructor receives it as an argument.
			bw.Write(this.par.Count());
			foreach (var e in this.par)
			e.Save(bw);
		}
		
		public override string ToString(string[] nvn, string[] svn, string[] ovn)
		{
			var ret = "";
			
			var sb = new StringBuilder();
			sb.Append(this.name);
			sb.Append("(");
			sb.Append(this.par[0].ToString(nvn, svn, ovn));
			for (var i = 1; i <= this.par.Length - 1; ++i)
			{
				sb.Append(",");
				sb.Append(this.par[i].ToString(nvn, svn, ovn));
			} //for
			sb.Append(")");
			ret = sb.ToString();
			
			return ret;
		}
		
		protected internal void CheckParamsBase()
		{
			var tps = this.GetTps();
			// The count must equal the number of declared types before the per-index type check
			// runs.
			if (this.par.Length != tps.Length)
			throw new InvalidFuncParamCountException(this, this.name, tps.Length, this.par.Length);
			for (var i = 0; i <= tps.Length - 1; ++i)
			if (this.par[i].GetResType() != tps[i] && this.par[i].GetResType() != typeof(object))
			throw new InvalidFuncParamTypesException(this, this.name, i, tps[i], this.par[i].GetResType());
		}
	}
}
