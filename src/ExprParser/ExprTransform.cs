using System;
namespace ExprParser
{
	#region TransformAllSubExprs class
	public class ExprTransform
	{
		public Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ Transform;
		
		#region Constructors
		
		public ExprTransform(Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ _f)
		{
			Transform = _f;
		}
		
		protected internal ExprTransform() : base() { }
		
		#endregion Constructors
		
	}
	
	
	#endregion TransformAllSubExprs class
	
	#region TransformAllSubExprs class
	public class TransformRunner
	{
		public ExprTransform/*!*/ Transformer;
		public bool need_copy;
		
		#region Constructors
		
		public TransformRunner() : base() { }
		
		#endregion Constructors
		
		public OptExprBase/*!*/ TransformPositive(OptExprBase/*!*/ a)
		{
			var
			  expr = Transformer.Transform(a) as OptExprBase;
			if (a != expr)
			need_copy = true;
			return expr;
		}
		public OptExprBase/*!*/ TransformNegative(OptExprBase/*!*/ a)
		{
			var
			  expr = Transformer.Transform(a) as OptExprBase;
			if (a != expr)
			need_copy = true;
			return expr;
		}
	}
	
	
	#endregion TransformAllSubExprs class
	
}
